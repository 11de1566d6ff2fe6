/*
 * Request carrying MeasureSettings to write; null is rejected by the constructor, and the private
 * setter keeps the payload fixed after construction.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Fdt.Dtm;
using Shared.ParametersViewModels;

namespace Meldevio.Device.Dtm.Messages
{
    [DataContract]
    public class WriteMeasureSettingsRequestMessage : DtmRequestMessage //Запрос записи настроек измерения
    {
        [DataMember]
        public MeasureSettings MeasureSettings { get; private set; }

        public WriteMeasureSettingsRequestMessage(MeasureSettings measureSettings) : base()
        {
            // DataContractSerializer bypasses constructors, so this guard covers locally built
            // messages only.
            this.MeasureSettings = measureSettings ?? throw new ArgumentNullException(nameof(measureSettings));
        }
    }
}
