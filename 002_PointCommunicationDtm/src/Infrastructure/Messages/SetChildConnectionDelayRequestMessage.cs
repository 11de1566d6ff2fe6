/*
 * A request that carries the delay as an int in DelaySeconds, stored unchanged by the constructor;
 * only whole values can be expressed, and zero or negative values are kept as given.
 */
using System.Runtime.Serialization;

using Fdt.Dtm;

namespace PointCommunication.Dtm.Infrastructure.Messages
{
    [DataContract]
    public sealed class SetChildConnectionDelayRequestMessage: DtmRequestMessage
    {
        public SetChildConnectionDelayRequestMessage(int delaySeconds)
        {
            DelaySeconds = delaySeconds;
        }

        [DataMember]
        public int DelaySeconds { get; private set; }
    }
}
