/*
 * Holds a flat set of sixteen independent status flags for a device, covering sensing-element
 * circuit faults, temperature and environment range conditions, damaged settings sectors, CRC and
 * memory errors, a watchdog flag and write protection. Nothing here sets the flags or raises
 * change events; every flag starts false and stays that way until a caller assigns it.
 */
namespace Meldevio.Device.Dtm
{
    public class AdditionalDeviceStatus
    {
        #region Public Functions

        /// <summary>
        /// The primary and secondary sensitive elements each get a separate short-circuit flag and
        /// open-circuit flag, so the two faults are reported independently.
        /// </summary>
        public bool PrimarySensitiveElementInShortCurcuit
        {
            get;
            set;
        }

        public bool PrimarySensitiveElementInOpenCurcuit
        {
            get;
            set;
        }

        public bool SecondarySensitiveElementInShortCurcuit
        {
            get;
            set;
        }

        public bool SecondarySensitiveElementInOpenCurcuit
        {
            get;
            set;
        }

        public bool ThermopairColdJunctionDisabled
        {
            get;
            set;
        }

        public bool CoreTemperatureOutOfRange
        {
            get;
            set;
        }

        /// <summary>
        /// Device, reserve device and factory settings sectors are flagged separately, so damage to
        /// one sector does not imply damage to the others.
        /// </summary>
        public bool DeviceSettingsSectorDamaged
        {
            get;
            set;
        }

        public bool ReserveDeviceSettingsSectorDamaged
        {
            get;
            set;
        }

        public bool FactorySettingsSectorDamaged
        {
            get;
            set;
        }

        public bool SoftwareCrcError
        {
            get;
            set;
        }

        public bool MetrologicSoftwareCrcError
        {
            get;
            set;
        }

        public bool RomDamaged
        {
            get;
            set;
        }

        public bool RamDamaged
        {
            get;
            set;
        }

        public bool WatchdogWorked
        {
            get;
            set;
        }

        public bool EnvironmentParametersOutOfRange
        {
            get;
            set;
        }

        public bool WriteProtectionEnabled
        {
            get;
            set;
        }

        #endregion
    }
}
