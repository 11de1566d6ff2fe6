/*
 * Byte enum choosing polynomial or Callendar–Van Dusen calculation, with fixed codes 0 and 1.
 */
using System.ComponentModel;

namespace Meldevio.Device.Dtm
{
    public enum SensorCalculationType : byte
    {
        [Description("Полином")] Poly = 0,
        [Description("Каллендар – Ван Дюзен")] KVD = 1
    }
}
