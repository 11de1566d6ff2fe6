/*
 * Reply to a measure settings write; NewMeasureSettings is public and settable, left at default
 * unless the sender assigns it.
 */
using System.Runtime.Serialization;
using Shared.Messages;
using Shared.ParametersViewModels;

namespace Meldevio.Device.Dtm.Messages
{
    [DataContract]
    public class WriteMeasureSettingsResponseMessage : DtmResponseMessageWithSuccessStatus //Ответ записи настроек измерения
    {
        [DataMember]
        public MeasureSettings NewMeasureSettings { get; set; }

        public WriteMeasureSettingsResponseMessage(bool isSuccessful) : base(isSuccessful)
        {
        }
    }
}
