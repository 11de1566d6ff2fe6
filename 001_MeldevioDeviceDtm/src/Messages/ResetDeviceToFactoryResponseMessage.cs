using System.Runtime.Serialization;

using Fdt.Dtm;

namespace Meldevio.Device.Dtm.Messages
{
    /// <summary>
    /// Response message when the device has been reset to factory settings.
    /// </summary>
    [DataContract]
    public class ResetDeviceToFactoryResponseMessage : DtmResponseMessageWithSuccessStatus
    {
        /// <summary>
        /// Reports only whether the reset succeeded.
        /// </summary>
        public ResetDeviceToFactoryResponseMessage(bool isSuccessful)
            : base(isSuccessful)
        {
        }
    }
}
