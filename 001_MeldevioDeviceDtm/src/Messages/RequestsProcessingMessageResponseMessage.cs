using System.Runtime.Serialization;

using Fdt.Dtm;

namespace Meldevio.Device.Dtm.Messages
{
    /// <summary>
    /// Response message when the device has finished processing requests.
    /// </summary>
    [DataContract]
    public class RequestsProcessingMessageResponseMessage : DtmResponseMessage
    {
        /// <summary>
        /// Carries no data. Its arrival means processing has finished.
        /// </summary>
        public RequestsProcessingMessageResponseMessage()
            : base()
        {
        }
    }
}
