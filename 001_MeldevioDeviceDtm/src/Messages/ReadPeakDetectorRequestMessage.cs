/*
 * Adds no members; sending an instance is itself the request to read the peak detector status.
 */
using System.Runtime.Serialization;
using System.Security.Permissions;
using Fdt.Dtm;

namespace Meldevio.Device.Dtm.Messages
{
    [DataContract]
    public class ReadPeakDetectorRequestMessage : DtmRequestMessage //Запрос пикового детектора
    {
        public ReadPeakDetectorRequestMessage() : base()
        {
        }
    }
}
