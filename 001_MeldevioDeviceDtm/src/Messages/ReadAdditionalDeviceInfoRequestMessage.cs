/*
 * Parameterless request that carries no data and only asks for the additional device information.
 */
using System.Runtime.Serialization;
using Fdt.Dtm;

namespace Meldevio.Device.Dtm.Messages
{
    /// <summary>
    /// Read Additional Device Information
    /// </summary>
    [DataContract]
    public class ReadAdditionalDeviceInfoRequestMessage : DtmRequestMessage
    {
        public ReadAdditionalDeviceInfoRequestMessage()
        {
        }
    }
}
