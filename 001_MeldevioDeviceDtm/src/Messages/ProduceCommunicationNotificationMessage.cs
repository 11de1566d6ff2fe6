/*
 * Event message carrying a text notification from a communication-producing run, with one flag for
 * a communication error and one for the end of the run.
 */
using System.Runtime.Serialization;

using Fdt.Dtm;

namespace Meldevio.Device.Dtm.Messages
{
    /// <summary>
    /// Event message that is sent continuously when the DTM is simulating to produce communication requests for the device.
    /// </summary>
    [DataContract]
    public sealed class ProduceCommunicationNotificationMessage : DtmEventMessage
    {
        /// <summary>
        /// Both flags default to false, so a call with only the text reports an ordinary progress
        /// notice.
        /// </summary>
        public ProduceCommunicationNotificationMessage(string notificationMessage, bool communicationErrorOccurred = false, bool finishProduceCommunication = false)
        {
            NotificationMessage = notificationMessage;
            CommunicationErrorOccurred = communicationErrorOccurred;
            FinishProduceCommunication = finishProduceCommunication;
        }

        [DataMember]
        public string NotificationMessage
        {
            get;
            private set;
        }

        [DataMember]
        public bool CommunicationErrorOccurred
        {
            get;
            private set;
        }

        [DataMember]
        public bool FinishProduceCommunication
        {
            get;
            private set;
        }
    }
}
