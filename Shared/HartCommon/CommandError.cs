using System.ComponentModel;

namespace Shared.HartCommon
{
    /// <summary>
    /// Response codes of a HART reply's first status byte (bit 7 clear) that mean the command
    /// failed. Codes not listed here are warnings and count as success.
    /// </summary>
    public enum CommandError : byte
    {
        [Description("Недопустимый выбор")] InvalidSelection = 2,
        [Description("Переданный параметр слишком велик")] PassedParameterTooLarge = 3,
        [Description("Переданный параметр слишком мал")] PassedParameterTooSmall = 4,
        [Description("Получено слишком мало байт данных")] TooFewDataBytesReceived = 5,
        [Description("Ошибка команды устройства")] DeviceSpecificCommandError = 6,
        [Description("Устройство в режиме защиты от записи")] InWriteProtectMode = 7,
        [Description("Доступ ограничен")] AccessRestricted = 16,
        [Description("Устройство занято")] DeviceBusy = 32,
        [Description("Команда не поддерживается")] CommandNotImplemented = 64
    }

    /// <summary>
    /// Communication errors a HART reply's first status byte reports when its bit 7 is set.
    /// </summary>
    public enum CommunicationError : byte
    {
        [Description("Переполнение буфера устройства")] BufferOverflow = 0x82,
        [Description("Ошибка контрольной суммы запроса")] LongitudinalParityError = 0x88,
        [Description("Ошибка кадра")] FramingError = 0x90,
        [Description("Ошибка переполнения")] OverrunError = 0xA0,
        [Description("Ошибка чётности")] VerticalParityError = 0xC0
    }
}
