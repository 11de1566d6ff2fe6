/*
 * Carries no data; the message type alone tells the receiver to report whether the cold junction
 * is enabled.
 */
using System.Runtime.Serialization;
using System.Security.Permissions;
using Fdt.Dtm;

namespace Meldevio.Device.Dtm.Messages
{
    [DataContract]
    public class ReadColdJunctionStateRequestMessage : DtmRequestMessage //Запрос состояния холодного спая
    {
        public ReadColdJunctionStateRequestMessage() : base()
        {
        }
    }
}
