/*
 * Reply to an alarm settings write; NewAlarmLevelSettings is a separate public settable property
 * that the sender fills, left at default until then.
 */
using System.Runtime.Serialization;
using Shared.Messages;

namespace Meldevio.Device.Dtm.Messages
{
    [DataContract]
    public class WriteAlarmLevelSettingsResponseMessage : DtmResponseMessageWithSuccessStatus //Ответ записи уставок аварии
    {
        [DataMember]
        public AlarmLevelSettings NewAlarmLevelSettings { get; set; }

        public WriteAlarmLevelSettingsResponseMessage(bool isSuccessful) : base(isSuccessful)
        {
        }
    }
}
