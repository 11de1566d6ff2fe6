/*
 * Holds the primary variable simulation state: an on/off flag that starts false and a simulated
 * value input that starts at 0.
 */
namespace Meldevio.Device.Dtm
{
    public class PvSimulation
    {
        public PvSimulation()
        {
            PvValueInput = new FloatInput();
            PvValueInput.Value = 0;
        }

        public bool SimulationActive
        {
            get;
            set;
        }

        public FloatInput PvValueInput
        {
            get;
            set;
        }
    }
}
