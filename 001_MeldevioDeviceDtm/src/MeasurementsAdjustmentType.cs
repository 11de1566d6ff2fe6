using System.ComponentModel;

namespace Meldevio.Device.Dtm
{
    /// <summary>
    /// What an adjustment sets: the zero (HART command 202) or the scale (203).
    /// </summary>
    public enum MeasurementsAdjustmentType
    {
        [Description("Ноль")] Zero,
        [Description("Шкала")] Scale
    }
}
