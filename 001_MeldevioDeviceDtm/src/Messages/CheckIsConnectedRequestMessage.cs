using System.Runtime.Serialization;

using Fdt.Dtm;

namespace Meldevio.Device.Dtm.Messages
{
    /// <summary>
    /// Checks if the channel ist connected.
    /// </summary>
    [DataContract]
    public class CheckIsConnectedRequestMessage : DtmRequestMessage
    {
        /// <summary>
        /// Carries no data. The response reports whether the channel is connected.
        /// </summary>
        public CheckIsConnectedRequestMessage() : base()
        {
        }
    }
}
