/*
 * An event message with three serialized members (IsAllowed, ErrorMessage and
 * IsCommunicationAllowed); which of the two constructors is used decides the defaults.
 */
using System.Runtime.Serialization;

using Fdt.Dtm;

namespace PointCommunication.Dtm.Infrastructure.Messages
{
    [DataContract]
    public sealed class UseOfOnlineFunctionAllowedMessage: DtmEventMessage
    {
        /// <summary>
        /// Leaves IsCommunicationAllowed at false and sets ErrorMessage to empty instead of null.
        /// For example, passing true gives IsAllowed true and IsCommunicationAllowed false.
        /// </summary>
        public UseOfOnlineFunctionAllowedMessage(bool isAllowed)
        {
            IsAllowed = isAllowed;
            ErrorMessage = string.Empty;
        }

        /// <summary>
        /// The parameter order puts the communication flag first and IsAllowed second.
        /// </summary>
        public UseOfOnlineFunctionAllowedMessage(bool isCommunicationAllowed, bool isAllowed, string errorMessage)
        {
            IsAllowed = isAllowed;
            ErrorMessage = errorMessage;
            IsCommunicationAllowed = isCommunicationAllowed;
        }

        [DataMember]
        public bool IsAllowed { get; private set; }

        [DataMember]
        public string ErrorMessage { get; private set; }

        [DataMember]
        public bool IsCommunicationAllowed { get; private set; }
    }
}
