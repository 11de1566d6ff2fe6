namespace Meldevio.Device.Dtm
{
    /// <summary>
    /// Возвращает общую информацию о ТЭ.
    /// </summary>
    public class DeviceInfo
    {

        /// <summary>
        /// Возвращает код идентификатора ТЭ.
        /// </summary>
        public DeviceId DeviceId { get; set; }

        /// <summary>
        /// Возвращает UID ТЭ.
        /// </summary>
        public int Uid { get; set; }

        /// <summary>
        /// Возвращает версию устройства.
        /// </summary>
        public byte DeviceRevision { get; set; }

        /// <summary>
        /// Возвращает версию программного обеспечения.
        /// </summary>
        public byte SoftwareVersion { get; set; }

        /// <summary>
        /// Возвращает версию прошивки из бинарного файла.
        /// </summary>
        public byte HardwareVersion { get; set; }

        /// <summary>
        /// Возвращает CRC прошивки из бинарного файла.
        /// </summary>
        public ushort SoftwareCrc { get; set; }

        /// <summary>
        /// Возвращает версию метрологически значимого ПО ТЭ.
        /// </summary>
        public string MetrologicSoftwareVersion { get; set; }

        /// <summary>
        /// Возвращает CRC метрологически значимого ПО ТЭ.
        /// </summary>
        public ushort MetrologicSoftwareCrc { get; set; }

        /// <summary>
        /// Возвращает версию протокола HART.
        /// </summary>
        public byte HartVersion { get; set; }

        /// <summary>
        /// Возвращает тип корпуса ТЭ.
        /// </summary>
        public BodyType BodyType { get; set; }

        /// <summary>
        /// Возвращает признак возможности замены чувствительного элемента.
        /// </summary>
        public bool CanChangeSensor { get; set; }
    }
}
