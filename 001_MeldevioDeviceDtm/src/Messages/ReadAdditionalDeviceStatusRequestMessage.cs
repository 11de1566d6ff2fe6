/*
 * Parameterless request that carries no data and only asks for the additional device status.
 */
using System.Runtime.Serialization;
using Fdt.Dtm;

namespace Meldevio.Device.Dtm.Messages
{
    /// <summary>
    /// Read Additional Device Status
    /// </summary>
    [DataContract]
    public class ReadAdditionalDeviceStatusRequestMessage : DtmRequestMessage
    {
        public ReadAdditionalDeviceStatusRequestMessage()
        {
        }
    }
}
