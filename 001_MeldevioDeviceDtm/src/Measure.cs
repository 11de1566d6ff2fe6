/*
 * Carries one reading: the primary value, its percent of range, a source value, the sensor limits
 * and the unit code, with no behavior of its own.
 */
using Fdt.Dtm;
using Fdt.Communication;
using Fdt.Dtm.Network;
using Fdt.Exceptions;
using Fdt.Dtm.Network.Hart.Commands.Common;
using Fdt.Dtm.Network.Hart;
using Meldevio.Device.Dtm;


namespace Meldevio.Device.Dtm
{
    // описывает измерение и единицы измерения
    public class Measure
    {
        public UnitCode UnitCode { get; set; }
        public float PVValue { get; set; }
        public float Percent { get; set; }
        public float SourceValue { get; set; }
        public float SensorMin { get; set; }
        public float SensorMax { get; set; }
    }
}
