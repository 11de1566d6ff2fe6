using System.Runtime.Serialization;
using Fdt.Dtm;

namespace Meldevio.Device.Dtm.Messages
{
    /// <summary>
    /// Read the raw primary variable
    /// </summary>
    [DataContract]
    public class ReadRawPvRequestMessage : DtmRequestMessage
    {
        /// <summary>
        /// Carries no data. The reply is ReadRawPvResponseMessage.
        /// </summary>
        public ReadRawPvRequestMessage()
        {
        }
    }
}
