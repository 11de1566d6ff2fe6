/*
 * Reply pairing a success flag with MeasureSettings, a type from Shared.ParametersViewModels; the
 * property stays at its default until the sender fills it.
 */
using System.Runtime.Serialization;
using Shared.Messages;
using Shared.ParametersViewModels;

namespace Meldevio.Device.Dtm.Messages
{
    [DataContract]
    public class ReadMeasureSettingsResponseMessage : DtmResponseMessageWithSuccessStatus //Ответ чтения настроек измерения
    {
        [DataMember]
        public MeasureSettings MeasureSettings { get; set; }

        public ReadMeasureSettingsResponseMessage(bool isSuccessful) : base(isSuccessful)
        {
        }
    }
}
