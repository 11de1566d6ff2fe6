using Fdt.Dtm;
using System.Runtime.Serialization;

// This class is serialized with Newtonsoft.Json.
// However, Newtonsoft.Json does not support non-default constructors.
// Therefore at least one parameterless constructor is required.
namespace PointCommunication.Dtm.Infrastructure.Messages
{
    /// <summary>
    /// Has no payload; the type alone requests cancellation of a pending connect.
    /// </summary>
    [DataContract]
    public sealed class CancelConnectRequestMessage : DtmRequestMessage
    {
        public CancelConnectRequestMessage()
        {
        }
    }
}
