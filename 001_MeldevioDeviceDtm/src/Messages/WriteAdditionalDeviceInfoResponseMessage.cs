/*
 * Response message for writing additional device info: a success flag plus
 * NewAdditionalDeviceInfo, which the constructor leaves unset.
 */
namespace Meldevio.Device.Dtm.Messages;

using System.Runtime.Serialization;
using Fdt.Dtm;
using Infrastructure;

[DataContract]
public class WriteAdditionalDeviceInfoResponseMessage : DtmResponseMessageWithSuccessStatus
{
  public WriteAdditionalDeviceInfoResponseMessage(bool isSuccessful) : base(isSuccessful)
  {
  }

  [DataMember]
  public AdditionalDeviceInfo NewAdditionalDeviceInfo { get; set; }
}
