/*
 * Byte enum, codes 0 to 4, selecting how two channel values combine: maximum, minimum, difference,
 * average, or channel reservation.
 */
using System.ComponentModel;

namespace Meldevio.Device.Dtm
{
    public enum SensorMathType : byte
    {
        [Description("Максимальное значение из 2-х")] Max = 0,
        [Description("Минимальное значение из 2-х")] Min = 1,
        [Description("Разница между 2-мя")] Diff = 2,
        [Description("Среднее значение от 2-х")] Avg = 3,
        [Description("Резервирование канала")] Reserv = 4
    }
}
