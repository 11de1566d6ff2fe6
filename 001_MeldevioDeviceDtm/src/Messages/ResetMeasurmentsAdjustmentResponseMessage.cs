using System.Runtime.Serialization;
using Fdt.Dtm;

namespace Meldevio.Device.Dtm.Messages
{
    /// <summary>
    /// Response message when measurements adjustment is complete.
    /// </summary>
    [DataContract]
    public class ResetMeasurmentsAdjustmentResponseMessage : DtmResponseMessageWithSuccessStatus
    {
        /// <summary>
        /// Reports only whether the adjustment reset succeeded.
        /// </summary>
        public ResetMeasurmentsAdjustmentResponseMessage(bool isSuccessful)
            : base(isSuccessful)
        {
        }
    }
}
