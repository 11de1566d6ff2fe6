using System.Runtime.Serialization;
using Fdt.Dtm;

namespace Meldevio.Device.Dtm.Messages
{
    /// <summary>
    /// Response message when measurements adjustment is complete.
    /// </summary>
    [DataContract]
    public class AdjustMeasurementResponseMessage : DtmResponseMessageWithSuccessStatus
    {
        /// <summary>
        /// Reports only whether the adjustment succeeded.
        /// </summary>
        public AdjustMeasurementResponseMessage(bool isSuccessful)
            : base(isSuccessful)
        {
        }
    }
}
