/*
 * A request that carries one flag, UseSequentialCommunication, for outgoing communication only;
 * incoming uses a separate request type, and ReadCommunicationSettingsResponseMessage holds both
 * flags together.
 */
using System.Runtime.Serialization;

using Fdt.Dtm;

namespace PointCommunication.Dtm.Infrastructure.Messages
{
    [DataContract]
    public sealed class WriteOutgoingCommunicationSettingsRequestMessage: DtmRequestMessage
    {
        public WriteOutgoingCommunicationSettingsRequestMessage(bool useSequentialCommunication)
        {
            UseSequentialCommunication = useSequentialCommunication;
        }

        [DataMember]
        public bool UseSequentialCommunication { get; private set; }
    }
}
