/*
 * A data-contract request message that adds no members to DtmRequestMessage.
 */
using System.Runtime.Serialization;
using Fdt.Dtm;

namespace Meldevio.Device.Dtm.Infrastructure
{
  [DataContract]
  public sealed class GoOnlineRequestMessage : DtmRequestMessage
  {
    public GoOnlineRequestMessage()
    { }
  }
}
