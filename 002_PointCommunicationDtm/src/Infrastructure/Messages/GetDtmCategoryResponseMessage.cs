/*
 * A response message deriving from DtmResponseMessage that returns one DtmCategory, fixed by the
 * constructor and serialized as its only own data member.
 */
using System.Runtime.Serialization;
using Fdt.Dtm;

namespace PointCommunication.Dtm.Infrastructure.Messages
{
    [DataContract]
    public sealed class GetDtmCategoryResponseMessage: DtmResponseMessage
    {
        public GetDtmCategoryResponseMessage(DtmCategory dtmCategory)
        {
            DtmCategory = dtmCategory;
        }

        [DataMember]
        public DtmCategory DtmCategory { get; private set; }
    }
}
