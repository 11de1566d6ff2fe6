/*
 * Request message for a measurement adjustment of a given type, carrying a raw value and an etalon
 * value. All three are serialized data members and can be set only through the constructor.
 */
using System.Runtime.Serialization;
using Fdt.Dtm;

namespace Meldevio.Device.Dtm.Messages
{
    /// <summary>
    /// Adjusts the measurements.
    /// </summary>
    [DataContract]
    public class AdjustMeasurementRequestMessage : DtmRequestMessage
    {
        [DataMember]
        public MeasurementsAdjustmentType AdjustmentType { get; private set; }
        [DataMember]
        public float Raw { get; private set; }
        [DataMember]
        public float Etalon { get; private set; }

        public AdjustMeasurementRequestMessage(MeasurementsAdjustmentType adjustmentType, float raw, float etalon)
        {
            AdjustmentType = adjustmentType;
            Raw = raw;
            Etalon = etalon;
        }
    }
}
