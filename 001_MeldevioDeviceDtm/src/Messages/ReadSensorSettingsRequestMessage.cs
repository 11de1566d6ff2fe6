/*
 * Empty request type; its class identity alone asks the receiver for the sensor settings.
 */
using System.Runtime.Serialization;
using Fdt.Dtm;

namespace Meldevio.Device.Dtm.Messages
{
    [DataContract]
    public class ReadSensorSettingsRequestMessage : DtmRequestMessage //Запрос чтения настроек датчика
    {
        public ReadSensorSettingsRequestMessage() : base()
        {
        }
    }
}
