/*
 * Request carrying SensorSettings to write; the constructor throws on null and the private setter
 * fixes the payload.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Fdt.Dtm;

namespace Meldevio.Device.Dtm.Messages
{
    [DataContract]
    public class WriteSensorSettingsRequestMessage : DtmRequestMessage //Запрос записи настроек датчика
    {
        [DataMember]
        public SensorSettings SensorSettings { get; private set; }

        public WriteSensorSettingsRequestMessage(SensorSettings sensorSettings) : base()
        {
            // Deserialization skips this constructor, so received messages are not null-checked.
            this.SensorSettings = sensorSettings ?? throw new ArgumentNullException(nameof(sensorSettings));
        }
    }
}
