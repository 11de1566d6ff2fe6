using Fdt.Dtm;
using System.Runtime.Serialization;

// This class is not serialized with Newtonsoft.Json.
// Because this message instance is just an placeholder.
// Therefore, it makes no difference it has non-default constructor or not.
namespace PointCommunication.Dtm.Infrastructure.Messages
{
    /// <summary>
    /// Carries no data, so the answer is conveyed by the type alone.
    /// </summary>
    [DataContract]
    public sealed class GetChildNodesResponseMessage : DtmResponseMessage
    {
        public GetChildNodesResponseMessage()
        {
        }
    }
}
