/*
 * Event message that reports either a primary variable reading (value, loop current, percent of
 * range) or a communication error, depending on which constructor built it.
 */
using System.Runtime.Serialization;

using Fdt.Dtm;

namespace Meldevio.Device.Dtm.Messages
{
    /// <summary>
    /// Event message containing the actual primary variable and loop current.
    /// </summary>
    [DataContract]
    public sealed class PrimaryVariableUpdateMessage : DtmEventMessage
    {
        /// <summary>
        /// Error form: the three numeric properties stay at 0, so readers must check
        /// CommunicationErrorOccurred before trusting them.
        /// </summary>
        public PrimaryVariableUpdateMessage(string error)
        {
            CommunicationErrorOccurred = true;
            ErrorText = error;
        }

        /// <summary>
        /// Reading form: CommunicationErrorOccurred stays false and ErrorText stays null.
        /// </summary>
        public PrimaryVariableUpdateMessage(float value, float loopCurrent, float percentOfRange)
        {
            Value = value;
            LoopCurrent = loopCurrent;
            PercentOfRange = percentOfRange;
        }

        [DataMember]
        public float Value
        {
            get;
            private set;
        }

        [DataMember]
        public float LoopCurrent
        {
            get;
            private set;
        }

        [DataMember]
        public float PercentOfRange
        {
            get;
            private set;
        }

        [DataMember]
        public bool CommunicationErrorOccurred
        {
            get;
            private set;
        }

        [DataMember]
        public string ErrorText
        {
            get;
            private set;
        }
    }
}
