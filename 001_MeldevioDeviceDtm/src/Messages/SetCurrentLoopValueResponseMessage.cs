using System.Runtime.Serialization;

using Fdt.Dtm;

namespace Meldevio.Device.Dtm.Messages
{
    /// <summary>
    /// Response message when the current loop value has been set.
    /// </summary>
    [DataContract]
    public class SetCurrentLoopValueResponseMessage : DtmResponseMessageWithSuccessStatus
    {
        /// <summary>
        /// Zero unless it is set after construction.
        /// </summary>
        [DataMember]
        public float NewCurrentLoopValue
        {
            get;
            set;
        }

        public SetCurrentLoopValueResponseMessage(bool isSuccessful) :
            base(isSuccessful)
        {
        }
    }
}
