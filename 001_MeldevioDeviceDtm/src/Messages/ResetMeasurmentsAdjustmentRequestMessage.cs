using System.Runtime.Serialization;
using Fdt.Dtm;

namespace Meldevio.Device.Dtm.Messages
{
    /// <summary>
    /// Resets the measurements adjustment to factory values.
    /// </summary>
    [DataContract]
    public class ResetMeasurmentsAdjustmentRequestMessage : DtmRequestMessage
    {
        /// <summary>
        /// Carries no data. The reply reports only success.
        /// </summary>
        public ResetMeasurmentsAdjustmentRequestMessage() { }
    }
}
