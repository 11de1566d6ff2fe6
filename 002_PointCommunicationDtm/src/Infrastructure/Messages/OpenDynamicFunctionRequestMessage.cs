/*
 * An unsealed request whose FunctionId is assigned after construction through its public setter;
 * if it is never set, it stays zero.
 */
using System.Runtime.Serialization;

using Fdt.Dtm;

namespace PointCommunication.Dtm.Infrastructure.Messages
{
    [DataContract]
    public class OpenDynamicFunctionRequestMessage : DtmRequestMessage
    {

        [DataMember]
        public int FunctionId { get; set; }
    }
}
