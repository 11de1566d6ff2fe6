/*
 * Converts between byte arrays and a packed 6-bit text form in which every three bytes hold four
 * characters from a 64-entry table. GetString unpacks, GetBytes packs, and GetTemplateString cuts
 * or pads text to a fixed width.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Meldevio.Device.Dtm
{
    public static class PackedString
    {
        /// <summary>
        /// The index is the 6-bit code and the entry is its ASCII character, so codes 0 to 31 map
        /// to 0x40 to 0x5F and codes 32 to 63 map to 0x20 to 0x3F.
        /// </summary>
        static readonly byte[] _alphabet =
        {
            (byte)'@', (byte)'A', (byte)'B', (byte)'C', (byte)'D', (byte)'E', (byte)'F', (byte)'G', // 0x40 - 0x47
            (byte)'H', (byte)'I', (byte)'J', (byte)'K', (byte)'L', (byte)'M', (byte)'N', (byte)'O', // 0x48 - 0x4F
            (byte)'P', (byte)'Q', (byte)'R', (byte)'S', (byte)'T', (byte)'U', (byte)'V', (byte)'W', // 0x50 - 0x57
            (byte)'X', (byte)'Y', (byte)'Z', (byte)'[', (byte)'\\', (byte)']', (byte)'^', (byte)'_', // 0x58 - 0x5F
            (byte)' ', (byte)'!', (byte)'"', (byte)'#', (byte)'$', (byte)'%', (byte)'&', (byte)'\'',// 0x60 - 0x67
            (byte)'(', (byte)')', (byte)'*', (byte)'+', (byte)',', (byte)'-', (byte)'.', (byte)'/', // 0x68 - 0x6F
            (byte)'0', (byte)'1', (byte)'2', (byte)'3', (byte)'4', (byte)'5', (byte)'6', (byte)'7', // 0x70 - 0x77
            (byte)'8', (byte)'9', (byte)':', (byte)';', (byte)'<', (byte)'=', (byte)'>', (byte)'?'  // 0x78 - 0x7F 
        };

        public static string GetString(byte[] bytes)
        {
            int lenght = bytes.Length;
            // Rounds the length up to a multiple of three, and the added bytes are prefilled with
            // '?'. For example, 4 input bytes become 6 and yield 8 characters.
            while (lenght % 3 != 0)
                lenght++;

            byte[] dataBytes = new byte[lenght];
            for (int i = 0; i < dataBytes.Length; i++)
                dataBytes[i] = (byte)'?';
            Array.Copy(bytes, dataBytes, bytes.Length);

            // Stays null for an empty input array, because the loop never runs.
            string result = null;
            for (int i = 0; i < dataBytes.Length; i = i + 3)
            {
                // Each three bytes form a 24-bit group that is split into four 6-bit table
                // indexes. For example, bytes 00 00 00 give "@@@@".
                int tmp = (dataBytes[i] << 16) + (dataBytes[i + 1] << 8) + dataBytes[i + 2];

                byte[] tmpBytes = new byte[4];
                tmpBytes[0] = _alphabet[(byte)(tmp >> 18)];
                tmpBytes[1] = _alphabet[(byte)((tmp >> 12) & 0x3F)];
                tmpBytes[2] = _alphabet[(byte)((tmp >> 6) & 0x3F)];
                tmpBytes[3] = _alphabet[(byte)(tmp & 0x3F)];

                result += System.Text.Encoding.ASCII.GetString(tmpBytes);
            }
            return result;
        }

        public static byte[] GetBytes(string value)
        {
            int length = value.Length;
            while (length % 4 != 0)
                length++;

            // Upper-cases the text and then pads it on the left with spaces to a multiple of four.
            // For example, "ab" becomes "  AB", which packs to 3 bytes.
            StringBuilder sb = new StringBuilder(value.ToUpper().PadLeft(length, ' '));
            for (int i = 0; i < sb.Length; i++)
            {
                // Any character not in the table, such as a non-ASCII letter, is replaced by a
                // space.
                if (!_alphabet.Contains((byte)sb[i]))
                    sb[i] = ' ';
            }

            byte[] dataBytes = Encoding.ASCII.GetBytes(sb.ToString());
            List<byte> result = new List<byte>();

            for (int i = 0; i < dataBytes.Length; i = i + 4)
            {
                // Keeps only the low six bits of each character, which equal its table index. For
                // example, 'A' (0x41) gives 1 and space (0x20) gives 32.
                UInt32 tmp = ((UInt32)(dataBytes[i] & 0x3F) << 18) + ((UInt32)(dataBytes[i + 1] & 0x3F) << 12) +
                             ((UInt32)(dataBytes[i + 2] & 0x3F) << 6) + (UInt32)(dataBytes[i + 3] & 0x3F);

                // On a little-endian machine, bytes 2, 1 and 0 are the high, middle and low bytes
                // of the 24-bit value, so they are written most significant first and the zero top
                // byte is dropped.
                byte[] tmpBytes = BitConverter.GetBytes(tmp);
                result.Add(tmpBytes[2]);
                result.Add(tmpBytes[1]);
                result.Add(tmpBytes[0]);
            }

            return result.ToArray();
        }

        /// <summary>
        /// Returns an empty string for a null value or a zero length. Otherwise it truncates or
        /// right-pads with spaces to exactly length characters; for example, ("AB", 4) gives "AB
        /// ".
        /// </summary>
        public static string GetTemplateString(string value, int length)
        {
            if (length == 0 || value == null)
                return "";

            StringBuilder sb = new StringBuilder(length);

            if (value.Length > length)
                value = value.Remove(length);

            sb.Append(value);

            if (value.Length < length)
                sb.Append(' ', length - value.Length);

            return sb.ToString();
        }
    }
}
