/*
 * Reply to a polling address write; NewPollingAddress is a byte that reads 0 unless the sender
 * sets it.
 */
using System.Runtime.Serialization;
using Shared.Messages;

namespace Meldevio.Device.Dtm.Messages
{
    [DataContract]
    public class WritePollingAddressResponseMessage : DtmResponseMessageWithSuccessStatus//Ответ записи адреса опроса устройства
    {
        [DataMember]
        public byte NewPollingAddress { get; set; }

        public WritePollingAddressResponseMessage(bool isSuccessful) : base(isSuccessful)
        {
        }
    }
}
