/*
 * A request that carries one flag, UseSequentialCommunication, for incoming communication only;
 * outgoing uses a separate request type, and ReadCommunicationSettingsResponseMessage holds both
 * flags together.
 */
using System.Runtime.Serialization;

using Fdt.Dtm;

namespace PointCommunication.Dtm.Infrastructure.Messages
{
    [DataContract]
    public sealed class WriteIncomingCommunicationSettingsRequestMessage: DtmRequestMessage
    {
        public WriteIncomingCommunicationSettingsRequestMessage(bool useSequentialCommunication)
        {
            UseSequentialCommunication = useSequentialCommunication;
        }

        [DataMember]
        public bool UseSequentialCommunication { get; private set; }
    }
}
