namespace Shared.Enums
{
    /// <summary>
    /// The ПИ-001 models as the device reports them in HART command 0: for HART 5 the device type
    /// byte (manufacturer 0xFD), for HART 7 the manufacturer byte shifted left by 8 plus the device
    /// type byte.
    /// </summary>
    public enum DeviceId
    {
        /// <summary>
        /// ПИ-001-ПС/УПС HART 5.
        /// </summary>
        PhE01 = 0x01,

        /// <summary>
        /// ПИ-001-ПЕ/УПЕ HART 5.
        /// </summary>
        PhE02 = 0x02,

        /// <summary>
        /// ПИ-001-ПС/УПС HART 7.
        /// </summary>
        PhE03 = 0xE003,

        /// <summary>
        /// ПИ-001-ПЕ/УПЕ HART 7.
        /// </summary>
        PhE04 = 0xE004,

        /// <summary>
        /// ПИ-001-УП.
        /// </summary>
        Pi002 = 0xE005
    }
}
