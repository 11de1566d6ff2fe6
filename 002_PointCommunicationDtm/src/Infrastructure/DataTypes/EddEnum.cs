/*
 * A serializable pairing of an integer enumeration value with its description strings; Value has a
 * public setter, while Descriptions can only be replaced inside the class.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PointCommunication.Dtm.Infrastructure.DataTypes
{
    [DataContract]
    public class EddEnum
    {
        public EddEnum(int value, List<string> descriptions)
        {
            Value = value;
            Descriptions = descriptions;
        }

        [DataMember]
        public int Value { get; set; }

        [DataMember]
        public List<string> Descriptions { get; private set; }
    }
}
