/*
 * Answers a connection-status query with the controller's IsConnected value at the moment
 * DeviceModel handles the request.
 */
namespace PointCommunication.Dtm.Messages
{
    using Fdt.Dtm;
    using System.Runtime.Serialization;

    [DataContract]
    public class CheckConnectionStatusResponseMessage  : DtmResponseMessage
    {
        [DataMember]
        public bool IsConnected { get; private set; }

        public CheckConnectionStatusResponseMessage(bool isConnected)
        {
            IsConnected = isConnected;
        }
    }
}
