using Fdt.Dtm;
using System.Runtime.Serialization;

// This class is not serialized with Newtonsoft.Json.
// Because this message instance is just an placeholder.
// Therefore, it makes no difference it has non-default constructor or not.
namespace PointCommunication.Dtm.Infrastructure.Messages
{
    /// <summary>
    /// Has no parameterless constructor, so the class cannot be deserialized by Newtonsoft.Json.
    /// </summary>
    [DataContract]
    public sealed class GetChildConnectionDelayResponseMessage : DtmResponseMessage
    {
        public GetChildConnectionDelayResponseMessage(int delaySeconds)
        {
            DelaySeconds = delaySeconds;
        }


        /// <summary>
        /// The value is in seconds, as the property name states, and is fixed once constructed.
        /// </summary>
        [DataMember]
        public int DelaySeconds { get; private set; }
    }
}
