using System.Runtime.Serialization;
using Fdt.Dtm;

namespace Meldevio.Device.Dtm.Messages
{
    /// <summary>
    /// Event message that  is sent when the pollingaddress is changed.
    /// </summary>
    [DataContract]
    public class PollingAddressChangedMessage : DtmEventMessage
    {
        /// <summary>
        /// Event with no payload. It does not carry the new address.
        /// </summary>
        public PollingAddressChangedMessage()
            : base()
        {
        }

    }
}
