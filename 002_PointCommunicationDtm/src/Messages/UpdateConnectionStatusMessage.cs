namespace PointCommunication.Dtm.Messages
{
    using Fdt.Dtm;
    using System.Runtime.Serialization;

    /// <summary>
    /// Event sent to the UI: true once the serial port has opened, false after disconnecting.
    /// </summary>
    [DataContract]
    public class UpdateConnectionStatusMessage : DtmEventMessage
    {
        [DataMember]
        public bool IsConnected { get; private set; }

        public UpdateConnectionStatusMessage(bool isConnected)
        {
            IsConnected = isConnected;
        }
    }
}
