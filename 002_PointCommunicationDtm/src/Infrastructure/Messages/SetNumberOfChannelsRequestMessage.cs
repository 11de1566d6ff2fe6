/*
 * A request that carries a channel count; the constructor stores NewNumberOfChannels as given,
 * without bounds, and its private setter keeps the count unchanged from outside the class.
 */
using System.Runtime.Serialization;

using Fdt.Dtm;

namespace PointCommunication.Dtm.Infrastructure.Messages
{
    [DataContract]
    public sealed class SetNumberOfChannelsRequestMessage: DtmRequestMessage
    {
        public SetNumberOfChannelsRequestMessage(int newNumberOfChannels)
        {
            NewNumberOfChannels = newNumberOfChannels;
        }

        [DataMember]
        public int NewNumberOfChannels { get; private set; }
    }
}
