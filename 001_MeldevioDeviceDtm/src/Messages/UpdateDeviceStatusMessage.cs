/*
 * Event message carrying a DeviceStatus; building it with a null status throws
 * ArgumentNullException.
 */
namespace Meldevio.Device.Dtm.Messages;

using System;
using System.Runtime.Serialization;
using Fdt.Dtm;

[DataContract]
public class UpdateDeviceStatusMessage(DeviceStatus deviceStatus) : DtmEventMessage
{
  [DataMember]
  public DeviceStatus DeviceStatus { get; private set; } = deviceStatus ?? throw new ArgumentNullException(nameof(deviceStatus));
}
