/*
 * Response carrying the device tag string, set once in the constructor; it derives from the plain
 * response base, so it has no success flag.
 */
using System.Runtime.Serialization;

using Fdt.Dtm;

namespace Meldevio.Device.Dtm.Messages
{
    /// <summary>
    /// Read tage response message.
    /// </summary>
    [DataContract]
    public sealed class ReadTagResponseMessage : DtmResponseMessage
    {
        public ReadTagResponseMessage(string tag)
            : base()
        {
            Tag = tag;
        }

        [DataMember]
        public string Tag
        {
            get;
            private set;
        }
    }
}
