/*
 * An event message that announces a channel count through NewNumberOfChannels, set by the
 * constructor; it has the same member as GetNumberOfChannelsResponseMessage but derives from
 * DtmEventMessage.
 */
using System.Runtime.Serialization;

using Fdt.Dtm;

namespace PointCommunication.Dtm.Infrastructure.Messages
{
    [DataContract]
    public sealed class NumberOfChannelsChangedEventMessage: DtmEventMessage
    {
        public NumberOfChannelsChangedEventMessage(int newNumberOfChannels)
        {
            NewNumberOfChannels = newNumberOfChannels;
        }

        [DataMember]
        public int NewNumberOfChannels { get; private set; }
    }
}
