/*
 * Request message carrying an unsigned password value to write, stored without checks.
 */
namespace Meldevio.Device.Dtm.Messages;

using System.Runtime.Serialization;
using Fdt.Dtm;

[DataContract]
public class WritePasswordRequestMessage(uint password) : DtmRequestMessage
{
  [DataMember]
  public uint Password { get; private set; } = password;
}
