/*
 * A response that returns two independent flags, one saying whether incoming communication is
 * sequential and one for outgoing; the constructor fixes both and both are serialized, mirroring
 * the single UseSequentialCommunication flag that each of the two write requests carries.
 */
using System.Runtime.Serialization;

using Fdt.Dtm;

namespace PointCommunication.Dtm.Infrastructure.Messages
{
    [DataContract]
    public sealed class ReadCommunicationSettingsResponseMessage: DtmResponseMessage
    {
        public ReadCommunicationSettingsResponseMessage(bool useSequentialIncomingCommunication, bool useSequentialOutgoingCommunication)
        {
            UseSequentialIncomingCommunication = useSequentialIncomingCommunication;
            UseSequentialOutgoingCommunication = useSequentialOutgoingCommunication;
        }

        [DataMember]
        public bool UseSequentialIncomingCommunication { get; private set; }

        [DataMember]
        public bool UseSequentialOutgoingCommunication { get; private set; }
    }
}
