/*
 * Empty request whose type alone asks for the measure settings; this class adds no serialized
 * members.
 */
using System.Runtime.Serialization;
using Fdt.Dtm;

namespace Meldevio.Device.Dtm.Messages
{
    [DataContract]
    public class ReadMeasureSettingsRequestMessage : DtmRequestMessage //Запрос чтения настроек измерения
    {
        public ReadMeasureSettingsRequestMessage() : base()
        {
        }
    }
}
