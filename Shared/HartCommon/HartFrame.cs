namespace Shared.HartCommon
{
    /// <summary>
    /// Helpers for HART frames that the device DTMs build and the communication DTM sends.
    /// </summary>
    public static class HartFrame
    {
        // Подсчет CRC-кода.
        public static byte GetCrc(byte[] bytes)
        {
            // This is an XOR of all bytes, so a byte appearing twice cancels out: 02 ^ 80 ^ 00 ^
            // 00 = 82.
            byte crc = 0;
            foreach(byte b in bytes)
            { crc ^= b; }
            return crc;
        }
    }
}
