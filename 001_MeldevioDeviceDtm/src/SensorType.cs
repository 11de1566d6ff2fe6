/*
 * Byte enum of sensor types with fixed codes 0 to 28, where Nothing is 0; Resistance is 1, codes 2
 * to 14 cover the M, P, Pt and Ni families, 15 is millivolts, and 16 to 28 carry ТП captions.
 */
using System.ComponentModel;

namespace Meldevio.Device.Dtm
{
    public enum SensorType : byte
    {
        [Description("Ничего")] Nothing = 0,
        [Description("Сопротивление")] Resistance = 1,
        [Description("50М")] M50 = 2,
        [Description("100М")] M100 = 3,
        [Description("50П")] P50 = 4,
        [Description("100П")] P100 = 5,
        [Description("500П")] P500 = 6,
        [Description("1000П")] P1000 = 7,
        /// <summary>
        /// Pt codes 8 to 11 repeat the 50, 100, 500, 1000 steps of P codes 4 to 7 under a Latin
        /// prefix.
        /// </summary>
        [Description("Pt50")] Pt50 = 8,
        [Description("Pt100")] Pt100 = 9,
        [Description("Pt500")] Pt500 = 10,
        [Description("Pt1000")] Pt1000 = 11,
        [Description("Ni100")] Ni100 = 12,
        [Description("Ni500")] Ni500 = 13,
        [Description("Ni1000")] Ni1000 = 14,
        [Description("Милливольты")] MV = 15,
        /// <summary>
        /// Names from here on join the caption letters with the bracketed letter, as in XKL from ХК
        /// (L).
        /// </summary>
        [Description("ТП ХК (L)")] XKL = 16,
        [Description("ТП GК (J)")] GKG = 17,
        [Description("ТП HH (N)")] HHN = 18,
        [Description("ТП ХA (K)")] XAK = 19,
        [Description("ТП PP (S)")] PPS = 20,
        [Description("ТП PP (R)")] PPR = 21,
        [Description("ТП PR (B)")] PRB = 22,
        [Description("ТП A1")] A1 = 23,
        [Description("ТП A2")] A2 = 24,
        [Description("ТП A3")] A3 = 25,
        [Description("ТП MК (T)")] MKT = 26,
        [Description("ТП XК (E)")] XKE = 27,
        [Description("ТП MК (M)")] MKM = 28
    }
}
