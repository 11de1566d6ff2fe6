using System.Runtime.Serialization;
using Fdt.Dtm;

namespace Shared.Messages
{
    /// <summary>
    /// Base class for DTM response message with boolean success status.
    /// </summary>
    [DataContract]
    public abstract class DtmResponseMessageWithSuccessStatus : DtmResponseMessage
    {
        /// <summary>
        /// Fixed at construction and serialized with the message.
        /// </summary>
        [DataMember]
        public bool IsSuccessful { get; private set; }

        protected DtmResponseMessageWithSuccessStatus(bool isSuccessful)
            : base()
        {
            IsSuccessful = isSuccessful;
        }
    }
}
