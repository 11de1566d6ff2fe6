/*
 * A request message deriving from DtmRequestMessage that declares no data members of its own.
 */
using System.Runtime.Serialization;
using Fdt.Dtm;

namespace PointCommunication.Dtm.Infrastructure.Messages
{
    [DataContract]
    public sealed class GetDtmCategoryRequestMessage: DtmRequestMessage
    {
    }
}
