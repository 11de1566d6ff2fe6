/*
 * A response message deriving from DtmResponseMessage that declares no data members of its own.
 */
using System.Runtime.Serialization;

using Fdt.Datatypes;
using Fdt.Dtm;

namespace PointCommunication.Dtm.Infrastructure.Messages
{
    [DataContract]
    public sealed class OpenDynamicFunctionResponseMessage: DtmResponseMessage
    {
    }
}
