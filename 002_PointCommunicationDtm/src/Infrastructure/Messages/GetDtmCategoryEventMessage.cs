/*
 * An event message, deriving from DtmEventMessage, that carries one DtmCategory value; the
 * constructor sets it, and it is serialized as a data member.
 */
using System.Runtime.Serialization;
using Fdt.Dtm;

namespace PointCommunication.Dtm.Infrastructure.Messages
{
    [DataContract]
    public sealed class GetDtmCategoryEventMessage: DtmEventMessage
    {
        public GetDtmCategoryEventMessage(DtmCategory dtmCategory)
        {
            DtmCategory = dtmCategory;
        }

        [DataMember]
        public DtmCategory DtmCategory { get; private set; }
    }
}
