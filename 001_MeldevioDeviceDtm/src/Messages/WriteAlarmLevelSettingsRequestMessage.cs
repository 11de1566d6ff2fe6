/*
 * Request carrying the alarm level settings to write; the constructor refuses null and the private
 * setter keeps the payload fixed afterwards.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Fdt.Dtm;

namespace Meldevio.Device.Dtm.Messages
{
    [DataContract]
    public class WriteAlarmLevelSettingsRequestMessage : DtmRequestMessage //Запрос записи уставок аварии
    {
        [DataMember]
        public AlarmLevelSettings AlarmLevelSettings { get; private set; }

        public WriteAlarmLevelSettingsRequestMessage(AlarmLevelSettings alarmLevelSettings) : base()
        {
            // Deserialized instances skip this check, since DataContractSerializer does not run
            // constructors.
            this.AlarmLevelSettings = alarmLevelSettings ?? throw new ArgumentNullException(nameof(alarmLevelSettings));
        }
    }
}
