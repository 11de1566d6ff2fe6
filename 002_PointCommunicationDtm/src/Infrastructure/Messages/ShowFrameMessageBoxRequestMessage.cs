/*
 * A request that carries display text in MessageText; the constructor stores the string exactly as
 * passed, so null or empty text is serialized unchanged.
 */
using System.Runtime.Serialization;

using Fdt.Dtm;

namespace PointCommunication.Dtm.Infrastructure.Messages
{
    [DataContract]
    public sealed class ShowFrameMessageBoxRequestMessage: DtmRequestMessage
    {
        public ShowFrameMessageBoxRequestMessage(string messageText)
        {
            MessageText = messageText;
        }

        [DataMember]
        public string MessageText { get; private set; }
    }
}
