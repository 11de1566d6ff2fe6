/*
 * Response message carrying a tag string, stored unchecked from the constructor.
 */
namespace Meldevio.Device.Dtm.Messages;

using System.Runtime.Serialization;
using Fdt.Dtm;

[DataContract]
public sealed class WriteTagResponseMessage(string tag) : DtmResponseMessage
{
  [DataMember]
  public string Tag { get; private set; } = tag;
}
