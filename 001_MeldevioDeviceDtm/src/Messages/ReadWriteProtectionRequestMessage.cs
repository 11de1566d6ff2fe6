using System.Runtime.Serialization;
using Fdt.Dtm;

namespace Meldevio.Device.Dtm.Messages
{
    /// <summary>
    /// Request with no payload that asks for the hardware write protection state.
    /// </summary>
    [DataContract]
    public class ReadWriteProtectionRequestMessage : DtmRequestMessage //Запрос чтения состояния аппаратной защиты от записи
    {
        public ReadWriteProtectionRequestMessage() : base()
        {
        }
    }
}
