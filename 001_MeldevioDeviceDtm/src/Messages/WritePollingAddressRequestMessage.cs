/*
 * Request carrying a one-byte polling address; any value from 0 to 255 is accepted here, with no
 * range check.
 */
using System.Runtime.Serialization;
using System.Security.Permissions;
using Fdt.Dtm;

namespace Meldevio.Device.Dtm.Messages
{
    [DataContract]
    public class WritePollingAddressRequestMessage : DtmRequestMessage//Запрос записи адреса опроса устройства
    {
        [DataMember]
        public byte PollingAddress { get; private set; }

        public WritePollingAddressRequestMessage(byte pollingAddress) : base()
        {
            this.PollingAddress = pollingAddress;
        }
    }
}
