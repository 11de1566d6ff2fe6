using System.ComponentModel;

namespace Meldevio.Device.Dtm.Enums
{
    /// <summary>
    /// Housing options stored as a byte; zero is a real housing type, not "none".
    /// </summary>
    public enum BodyType : byte
    {
        [Description("Корпус Е")] E = 0,
        [Description("Корпус Д")] D = 1,
        [Description("Корпус Дн")] Dn = 2,
        [Description("Корпус К")] K = 3,
        [Description("Корпус Кн")] Kn = 4,
        [Description("Корпус П (Пи)")] P_Pi = 5,
        [Description("Корпус Т (Ти)")] T_Ti = 6,
        /// <summary>
        /// The member names Air and Selreno do not match their captions, so go by the numeric
        /// values.
        /// </summary>
        [Description("Исполнение И")] Air = 7,
        [Description("Исполнение W")] Selreno = 8
    }
}
