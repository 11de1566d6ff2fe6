using System.Runtime.Serialization;
using Fdt.Dtm;

namespace Meldevio.Device.Dtm.Messages
{
    /// <summary>
    /// Reads the device the device tag.
    /// </summary>
    [DataContract]
    public sealed class ReadTagRequestMessage : DtmRequestMessage
    {
        /// <summary>
        /// Carries no data. The reply is ReadTagResponseMessage.
        /// </summary>
        public ReadTagRequestMessage()
            : base()
        {

        }
    }
}
