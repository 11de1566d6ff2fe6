namespace Meldevio.Device.Dtm
{
    /// <summary>
    /// Возвращает статус ТЭ.
    /// </summary>
    public class DeviceStatus
    {
        /// <summary>
        /// Возвращает признак неисправности ТЭ.
        /// </summary>
        public bool DeviceFaulty { get; set; }

        /// <summary>
        /// Возвращает признак изменения конфигурации ТЭ.
        /// </summary>
        public bool ConfigurationChanged { get; set; }

        /// <summary>
        /// Возвращает признак перезагрузки ТЭ после последнего запроса основной переменной.
        /// </summary>
        public bool ColdStart { get; set; }

        /// <summary>
        /// Возвращает признак, указывает, что пользователю могут быть доступны дополнительные
        /// команды с 48 по 255. Связанная информация находится в Additional Device Status.
        /// </summary>
        public bool AdditionalDeviceStatusAvailable { get; set; }

        /// <summary>
        /// Возвращает признак фиксированного или «постоянного» значения аналогового выхода (4—20 мА).
        /// Когда формат связи, отличной от HART, установлен на дискретный режим,
        /// выходной ток 4—20 мА зафиксирован на фиксированном токе 4 мА,
        /// Напряжение между полюсами составляет примерно 4 В.
        /// </summary>
        public bool AnalogOutputFixed { get; set; }

        /// <summary>
        /// Возвращает признак того, что целевой аналоговый уровень ТЭ не соответствует
        /// текущему состоянию аналоговых переменных, т.к. они находятся в состоянии насыщения,
        /// что означает, что ТЭ не может обеспечить более высокий выход
        /// </summary>
        public bool AnalogOutputInSaturation { get; set; }

        /// <summary>
        /// Возвращает признак, указывает, что вторичная переменная находится вне рекомендуемого рабочего диапазона.
        /// </summary>
        public bool SecondaryVariableOutOfRange { get; set; }

        /// <summary>
        /// Возвращает признак, указывает, что основная переменная находится вне рекомендуемого рабочего диапазона.
        /// </summary>
        public bool PrimaryVariableOutOfRange { get; set; }
    }
}
