using System.ComponentModel;

namespace Shared.Enums
{
    /// <summary>
    /// Alarm level setting of the transmitter, as HART commands 15 and 100 carry it in one byte.
    /// </summary>
    public enum AlarmLevel : byte
    {
        [Description("Выключен")] Disabled = 0,
        [Description("Включен")] Enabled = 1
    }
}
