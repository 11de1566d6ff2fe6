using System.Runtime.Serialization;

using Fdt.Dtm;

namespace Shared.Messages
{
    /// <summary>
    /// Sent to the UI when the device DTM starts (true) and finishes (false) disconnecting.
    /// </summary>
    [DataContract]
    public class IsDisconnectionInProgressMessage : DtmEventMessage
    {
        [DataMember]
        public bool IsDisconnectionInProgress { get; private set; }

        public IsDisconnectionInProgressMessage(bool isDisconnectionInProgress)
            : base()
        {
            IsDisconnectionInProgress = isDisconnectionInProgress;
        }
    }
}
