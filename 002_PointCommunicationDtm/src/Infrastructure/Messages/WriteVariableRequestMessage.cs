/*
 * A request that carries a VariableContainer in VarialbleContainer, the same payload type as
 * VariableUpdateMessage; the constructor keeps whatever reference it is given, including null.
 */
using System.Runtime.Serialization;

using Fdt.Dtm;
using PointCommunication.Dtm.Infrastructure.DataTypes;

namespace PointCommunication.Dtm.Infrastructure.Messages
{
    [DataContract]
    public sealed class WriteVariableRequestMessage: DtmRequestMessage
    {
        public WriteVariableRequestMessage(VariableContainer container)
        {
            VarialbleContainer = container;
        }

        [DataMember]
        public VariableContainer VarialbleContainer { get; private set; }
    }
}
