/*
 * A response that reports one boolean outcome, held in the public serialized field Result and set
 * by the constructor.
 */
using System.Runtime.Serialization;

using Fdt.Dtm;

namespace PointCommunication.Dtm.Infrastructure.Messages
{
    [DataContract]
    public sealed class GoOnlineResponseMessage: DtmResponseMessage
    {
        [DataMember]
        public bool Result;

        public GoOnlineResponseMessage(bool result)
        {
            Result = result;
        }
    }
}
