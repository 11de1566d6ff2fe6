using System.Runtime.Serialization;

using Fdt.Dtm;

namespace Meldevio.Device.Dtm.Messages
{
    /// <summary>
    /// Reboot device request message.
    /// </summary>
    [DataContract]
    public class RebootDeviceRequestMessage : DtmRequestMessage
    {
    }
}
