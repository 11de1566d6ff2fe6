/*
 * A serializable bundle of three values (a string, an integer and an EddEnum), set by the
 * constructor through private setters; WriteVariableRequestMessage and VariableUpdateMessage carry
 * it as their payload.
 */
using System.Runtime.Serialization;

namespace PointCommunication.Dtm.Infrastructure.DataTypes
{
    [DataContract]
    public class VariableContainer
    {
        public VariableContainer(string variable1, int variable2, EddEnum variable3)
        {
            Variable1 = variable1;
            Variable2 = variable2;
            Variable3 = variable3;
        }

        [DataMember]
        public string Variable1 { get; private set; }

        [DataMember]
        public int Variable2 { get; private set; }

        [DataMember]
        public EddEnum Variable3 { get; private set; }
    }
}
