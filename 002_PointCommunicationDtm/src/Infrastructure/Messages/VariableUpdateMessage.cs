/*
 * An event message that carries a VariableContainer in VarialbleContainer, set by the constructor;
 * the reference is stored rather than copied, so later changes to that container object show
 * through.
 */
using System.Runtime.Serialization;

using Fdt.Dtm;
using PointCommunication.Dtm.Infrastructure;
using PointCommunication.Dtm.Infrastructure.DataTypes;

namespace PointCommunication.Dtm.Infrastructure.Messages
{
    [DataContract]
    public sealed class VariableUpdateMessage: DtmEventMessage
    {
        public VariableUpdateMessage(VariableContainer container)
        {
            VarialbleContainer = container;
        }

        [DataMember]
        public VariableContainer VarialbleContainer { get; private set; }
    }
}
