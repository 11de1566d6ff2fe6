/*
 * Holds the measurement configuration edited through inputs: transfer function, sensor unit, and
 * lower, upper and damping values for the primary variable, each wrapped in a FloatInput.
 */
using Fdt.Dtm.Network.Hart.Commands.Common;
using Fdt.Dtm.Network.Hart;

namespace Meldevio.Device.Dtm
{
    public class MeasureSettings
    {
        public MeasureSettings()
        {
            PvLowerValueInput = new FloatInput();
            PvUpperValueInput = new FloatInput();
            PvDempferInput = new FloatInput();
            // Damping starts at 1, while the two range limits keep FloatInput's own initial value.
            PvDempferInput.Value = 1f;
        }

        public TransferFunction TransferFunction
        {
            get;
            set;
        }

        public UnitCode SensorUnitCode
        {
            get;
            set;
        }

        public FloatInput PvLowerValueInput
        {
            get;
            set;
        }

        public FloatInput PvUpperValueInput
        {
            get;
            set;
        }

        public FloatInput PvDempferInput
        {
            get;
            set;
        }
    }
}
