/*
 * Reply carrying SensorSettings next to the success flag; the settings are assigned after
 * construction and stay at their default if never set.
 */
using System.Runtime.Serialization;
using Shared.Messages;

namespace Meldevio.Device.Dtm.Messages
{
    [DataContract]
    public class ReadSensorSettingsResponseMessage : DtmResponseMessageWithSuccessStatus //Ответ чтения настроек датчика
    {
        [DataMember]
        public SensorSettings SensorSettings { get; set; }

        public ReadSensorSettingsResponseMessage(bool isSuccessful) : base(isSuccessful)
        {
        }
    }
}
