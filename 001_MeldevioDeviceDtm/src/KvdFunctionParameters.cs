/*
 * Sensor calculation type plus three DoubleInput coefficients, each created with the object so
 * none starts null.
 */
namespace Meldevio.Device.Dtm
{
    public class KvdFunctionParameters
    {
        public SensorCalculationType SensorCalculationType { get; set; }
        public DoubleInput KvdCoefficientA { get; set; } = new DoubleInput();
        public DoubleInput KvdCoefficientB { get; set; } = new DoubleInput();
        public DoubleInput KvdCoefficientR0 { get; set; } = new DoubleInput();
    }
}
