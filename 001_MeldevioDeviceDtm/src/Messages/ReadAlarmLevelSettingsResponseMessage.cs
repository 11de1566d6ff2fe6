/*
 * Reply carrying alarm level settings; the constructor only records success, so AlarmLevelSettings
 * stays at its default until the sender assigns it.
 */
using System.Runtime.Serialization;
using Shared.Messages;

namespace Meldevio.Device.Dtm.Messages
{
    [DataContract]
    public class ReadAlarmLevelSettingsResponseMessage : DtmResponseMessageWithSuccessStatus //Ответ чтения уставок аварии
    {
        [DataMember]
        public AlarmLevelSettings AlarmLevelSettings { get; set; }

        public ReadAlarmLevelSettingsResponseMessage(bool isSuccessful) : base(isSuccessful)
        {
        }
    }
}
