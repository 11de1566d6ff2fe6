/*
 * Reply to a reset holding PeakDetectorStatus, the same payload type as
 * ReadPeakDetectorResponseMessage; the sender assigns it after passing success to the base.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Shared.Messages;

namespace Meldevio.Device.Dtm.Messages
{
    [DataContract]
    public class ResetPeakDetectorResponseMessage : DtmResponseMessageWithSuccessStatus //Ответ сброса пикового детектора
    {
        [DataMember]
        public PeakDetectorStatus PeakDetectorStatus { get; set; }

        public ResetPeakDetectorResponseMessage(Boolean isSuccessful) : base(isSuccessful)
        {
        }
    }
}
