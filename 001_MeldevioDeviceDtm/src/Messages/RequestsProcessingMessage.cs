using System.Runtime.Serialization;

using Fdt.Dtm;

namespace Meldevio.Device.Dtm.Messages
{
    /// <summary>
    /// Event that is being sent, when device is processing requests.
    /// </summary>
    [DataContract]
    public class RequestsProcessingMessage : DtmEventMessage
    {
        /// <summary>
        /// Event with no payload. Its arrival alone is the signal.
        /// </summary>
        public RequestsProcessingMessage()
            : base()
        {
        }
    }
}
