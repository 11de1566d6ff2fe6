/*
 * Event message wrapping one ProgressInfo, set in the constructor and exposed read-only as its
 * only serialized member.
 */
using Fdt;
using Fdt.Dtm;
using System.Runtime.Serialization;

namespace PointCommunication.Dtm.Infrastructure.Messages
{
    [DataContract]
    public sealed class ConnectionProgressEventMessage : DtmEventMessage
    {
        public ConnectionProgressEventMessage(ProgressInfo progressInfo)
        {
            ProgressInfo = progressInfo;
        }


        [DataMember]
        public ProgressInfo ProgressInfo { get; private set; }
    }
}
