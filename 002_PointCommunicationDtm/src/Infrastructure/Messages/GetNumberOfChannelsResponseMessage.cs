/*
 * A response that carries a channel count in NewNumberOfChannels; the constructor stores any int
 * as given, including zero or negative values.
 */
using System.Runtime.Serialization;

using Fdt.Dtm;

namespace PointCommunication.Dtm.Infrastructure.Messages
{
    [DataContract]
    public sealed class GetNumberOfChannelsResponseMessage: DtmResponseMessage
    {
        public GetNumberOfChannelsResponseMessage(int newNumberOfChannels)
        {
            NewNumberOfChannels = newNumberOfChannels;
        }

        [DataMember]
        public int NewNumberOfChannels { get; private set; }
    }
}
