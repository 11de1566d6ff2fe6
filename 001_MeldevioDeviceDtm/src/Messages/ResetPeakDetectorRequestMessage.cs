/*
 * Adds no fields; the message type alone tells the receiver to reset the peak detector.
 */
using System.Runtime.Serialization;
using System.Security.Permissions;
using Fdt.Dtm;

namespace Meldevio.Device.Dtm.Messages
{
    [DataContract]
    public class ResetPeakDetectorRequestMessage : DtmRequestMessage //Запрос сброса пикового детектора
    {
        public ResetPeakDetectorRequestMessage() : base()
        {
        }
    }
}
