/*
 * A response whose Cancelled flag is assigned after construction through its public setter; if it
 * is never assigned, it stays false.
 */
using System.Runtime.Serialization;

using Fdt.Dtm;

namespace PointCommunication.Dtm.Infrastructure.Messages
{
    [DataContract]
    public sealed class StartCustomTaskResponseMessage: DtmResponseMessage
    {
        [DataMember]
        public bool Cancelled { get; set; }
    }
}
