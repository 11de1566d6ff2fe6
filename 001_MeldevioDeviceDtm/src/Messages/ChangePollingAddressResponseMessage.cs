using System.Runtime.Serialization;

using Fdt.Dtm;

namespace Meldevio.Device.Dtm.Messages
{
    /// <summary>
    /// Response message when the pollingaddress is changed.
    /// </summary>
    [DataContract]
    public class ChangePollingAddressResponseMessage : DtmResponseMessage
    {
        /// <summary>
        /// Carries no data. Its arrival confirms the change.
        /// </summary>
        public ChangePollingAddressResponseMessage()
            : base()
        {
        }
    }
}
