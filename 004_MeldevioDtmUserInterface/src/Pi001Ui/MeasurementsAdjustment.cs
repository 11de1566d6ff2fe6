using Meldevio.Device.Dtm;

namespace Meldevio.Dtm.UserInterface.Pi001Ui
{
    /// <summary>
    /// An adjustment as entered: its type, the value the device measured and the reference value.
    /// </summary>
    public class MeasurementsAdjustment
    {
        public MeasurementsAdjustmentType MeasurementsAdjustmentType { get; set; }

        public FloatInput DeviceMeasurement { get; } = new FloatInput { Value = 0f };

        public FloatInput EtalonValue { get; } = new FloatInput { Value = 0f };
    }
}
