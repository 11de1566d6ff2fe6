/*
 * Serializable request carrying a new polling address as a single byte, so values outside 0 to 255
 * cannot be expressed.
 */
using System.Runtime.Serialization;

using Fdt.Dtm;

namespace Meldevio.Device.Dtm.Messages
{
    /// <summary>
    /// Changes the pollingaddress.
    /// </summary>
    [DataContract]
    public class ChangePollingAddressRequestMessage : DtmRequestMessage
    {
        [DataMember]
        public byte PollingAddress { get; private set; }

        public ChangePollingAddressRequestMessage(byte pollingAddress)
        {
            PollingAddress = pollingAddress;
        }
    }
}
