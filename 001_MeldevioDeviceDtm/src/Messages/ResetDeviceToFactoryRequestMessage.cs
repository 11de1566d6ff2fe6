using System.Runtime.Serialization;

using Fdt.Dtm;

namespace Meldevio.Device.Dtm.Messages
{
    /// <summary>
    /// Reset the device to factory defaults.
    /// </summary>
    [DataContract]
    public class ResetDeviceToFactoryRequestMessage : DtmRequestMessage
    {
    }
}
