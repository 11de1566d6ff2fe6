/*
 * Byte enum of sensor connection schemes with fixed codes 0 to 7; Nothing is 0, TC members have ТП
 * captions, and TR members have ТС captions.
 */
using System.ComponentModel;

namespace Meldevio.Device.Dtm
{
    public enum SensorConnectionScheme : byte
    {
        [Description("Ничего")] Nothing = 0,
        [Description("Одна ТП")] TC = 1,
        [Description("Одна ТП с внешней компенсацией ХС")] TC_Ext = 2,
        [Description("Две ТП")] TC2 = 3,
        [Description("Одно ТС X4")] TR4 = 4,
        [Description("Одно ТС X3")] TR3 = 5,
        [Description("Одно ТС X2")] TR2 = 6,
        [Description("Два ТС")] TR22 = 7
    }
}
