/*
 * Reply to a sensor settings write; NewSensorSettings is filled by the sender after construction
 * and otherwise stays at default.
 */
using System.Runtime.Serialization;
using Shared.Messages;

namespace Meldevio.Device.Dtm.Messages
{
    [DataContract]
    public class WriteSensorSettingsResponseMessage : DtmResponseMessageWithSuccessStatus //Ответ записи настроек датчика
    {
        [DataMember]
        public SensorSettings NewSensorSettings { get; set; }

        public WriteSensorSettingsResponseMessage(bool isSuccessful) : base(isSuccessful)
        {
        }
    }
}
