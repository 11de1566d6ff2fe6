/*
 * Request message carrying the tag text to write; null is not checked.
 */
namespace Meldevio.Device.Dtm.Messages;

using System.Runtime.Serialization;
using Fdt.Dtm;

[DataContract]
public sealed class WriteTagRequestMessage(string tag) : DtmRequestMessage
{
  [DataMember]
  public string Tag { get; private set; } = tag;
}
