/*
 * Request carrying the loop current value to set, as a float serialized as a data member and fixed
 * at construction through a private setter.
 */
using System.Runtime.Serialization;

using Fdt.Dtm;

namespace Meldevio.Device.Dtm.Messages
{
    /// <summary>
    /// Sets the current loop value.
    /// </summary>
    [DataContract]
    public class SetCurrentLoopValueRequestMessage : DtmRequestMessage
    {
        [DataMember]
        public float CurrentLoopValue
        {
            get;
            private set;
        }


        public SetCurrentLoopValueRequestMessage(float currentLoopValue)
        {
            CurrentLoopValue = currentLoopValue;
        }
    }
}
