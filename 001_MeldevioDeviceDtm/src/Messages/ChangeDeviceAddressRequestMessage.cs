/*
 * Serializable request carrying the new device address as an int, fixed at construction through a
 * private setter.
 */
using System.Runtime.Serialization;
using Fdt.Dtm;

namespace Meldevio.Device.Dtm.Messages
{
    /// <summary>
    /// Changes the device Address.
    /// </summary>
    [DataContract]
    public class ChangeDeviceAddressRequestMessage : DtmRequestMessage
    {
        [DataMember]
        public int Address { get; private set; }

        public ChangeDeviceAddressRequestMessage(int address)
        {
            Address = address;
        }
    }
}
