/*
 * Reply with the peak detector status; ResetPeakDetectorResponseMessage carries the same
 * PeakDetectorStatus property, so changes to that type affect both replies.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Shared.Messages;

namespace Meldevio.Device.Dtm.Messages
{
    [DataContract]
    public class ReadPeakDetectorResponseMessage : DtmResponseMessageWithSuccessStatus //Ответ состояния пикового детектора
    {
        [DataMember]
        public PeakDetectorStatus PeakDetectorStatus { get; set; }

        public ReadPeakDetectorResponseMessage(Boolean isSuccessful) : base(isSuccessful)
        {
        }
    }
}
