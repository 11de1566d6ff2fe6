/*
 * Request with no data of its own; DataContract is repeated here because the attribute is not
 * inherited from the base class.
 */
using System.Runtime.Serialization;
using System.Security.Permissions;
using Fdt.Dtm;

namespace Meldevio.Device.Dtm.Messages
{
    [DataContract]
    public class ReadAlarmLevelSettingsRequestMessage : DtmRequestMessage //Запрос чтения уставок аварии
    {
        public ReadAlarmLevelSettingsRequestMessage() : base()
        {
        }
    }
}
