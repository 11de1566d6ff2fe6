/*
 * Plain holder for the sensor-change flag, sensor type, connection scheme and math type.
 */
using Shared.Enums;

namespace Meldevio.Device.Dtm
{
    public class SensorSettings
    {
        public bool CanChangeSensor { get; set; }
        public SensorType SensorType { get; set; }
        public SensorConnectionScheme SensorConnectionScheme { get; set; }
        public SensorMathType SensorMathType { get; set; }
    }
}
