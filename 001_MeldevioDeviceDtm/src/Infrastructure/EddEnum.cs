/*
 * Holds one integer value with its list of description strings; both are DataMembers, so data
 * contract serialization carries them.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Meldevio.Device.Dtm.Infrastructure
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
