/*
 * Request message to write additional device information; a null info throws ArgumentNullException
 * on construction.
 */
namespace Meldevio.Device.Dtm.Messages;

using System;
using System.Runtime.Serialization;
using Fdt.Dtm;
using Infrastructure;

[DataContract]
public class WriteAdditionalDeviceInfoRequestMessage(AdditionalDeviceInfo additionalDeviceInfo) : DtmRequestMessage
{
  [DataMember]
  public AdditionalDeviceInfo AdditionalDeviceInfo { get; private set; } = additionalDeviceInfo ?? throw new ArgumentNullException(nameof(additionalDeviceInfo));
}
