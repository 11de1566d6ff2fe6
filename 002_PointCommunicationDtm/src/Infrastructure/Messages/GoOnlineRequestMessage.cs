/*
 * A request message deriving from DtmRequestMessage that adds no data members of its own.
 */
using System.Runtime.Serialization;

using Fdt.Dtm;

namespace PointCommunication.Dtm.Infrastructure.Messages
{
    [DataContract]
    public sealed class GoOnlineRequestMessage: DtmRequestMessage
    {
    }
}
