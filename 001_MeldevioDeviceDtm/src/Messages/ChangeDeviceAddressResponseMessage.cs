using System.Runtime.Serialization;

using Fdt.Dtm;

namespace Meldevio.Device.Dtm.Messages
{
    /// <summary>
    /// Response message when device address is chagned.
    /// </summary>
    [DataContract]
    public class ChangeDeviceAddressResponseMessage : DtmResponseMessage
    {
        /// <summary>
        /// Carries no data, not even a success flag.
        /// </summary>
        public ChangeDeviceAddressResponseMessage() : base()
        {
        }
    }
}
