using System.Runtime.Serialization;
using Fdt.Dtm;

namespace Meldevio.Device.Dtm.Messages
{
    /// <summary>
    /// Response Message if the Channel is connected or not.
    /// </summary>
    [DataContract]
    public class CheckIsConnectedResponseMessage : DtmResponseMessage
    {
        /// <summary>
        /// Connection state of the channel at the time of the check.
        /// </summary>
        [DataMember]
        public bool IsConnected { get; private set; }

        public CheckIsConnectedResponseMessage(bool isConnected)
            : base()
        {
            IsConnected = isConnected;
        }
    }
}
