/*
 * Response that carries only the success flag passed to its constructor.
 */
using Fdt.Dtm;

namespace Meldevio.Device.Dtm.Messages
{
    /// <summary>
    /// Reboot device response message.
    /// </summary>
    public class RebootDeviceResponseMessage : DtmResponseMessageWithSuccessStatus
    {
        public RebootDeviceResponseMessage(bool isSuccessful)
            : base(isSuccessful)
        {
        }
    }
}
