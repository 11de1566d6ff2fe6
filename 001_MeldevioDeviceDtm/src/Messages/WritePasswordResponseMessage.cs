/*
 * Response message for a password write: a success flag plus a write-protection flag the
 * constructor leaves false.
 */
namespace Meldevio.Device.Dtm.Messages;

using System.Runtime.Serialization;
using Fdt.Dtm;

[DataContract]
public class WritePasswordResponseMessage : DtmResponseMessageWithSuccessStatus
{
  public WritePasswordResponseMessage(bool isSuccessful) : base(isSuccessful)
  {
  }

  [DataMember]
  public bool IsWriteProtectionEnabled { get; set; }
}
