using System;
using System.Collections.Generic;
using System.Linq;

using Fdt.Dtm.Network.Hart;

using Shared.HartCommon;

namespace Shared.Infrastructure
{
    /// <summary>
    /// Builds the HART master frames that the device DTMs hand to the communication DTM.
    /// </summary>
    public static class Methods
    {
        // Сборка пакета для команды.
        public static byte[] CreateCommunicationData(int preambleCount, bool isPrimaryMaster, HartDeviceAddress address, byte command, byte[] data = null)
        {
            // The frame is preambles, flag, 1 or 5 address bytes, command, data count, data,
            // checksum. Short address 0 with command 0 and no data gives 02 80 00 00 82 after the
            // preambles.
            List<byte> addressBytes = new List<byte>();

            switch (address.AddressingMode)
            {
                case HartDeviceAddress.AddressingModeSelection.ShortAddress:
                case HartDeviceAddress.AddressingModeSelection.PollingAddress:

                    // The primary master ORs 0x80 into the single address byte, so address 3
                    // becomes 0x83.
                    addressBytes.Add((byte)((byte)address.ShortAddress | MasterBit(isPrimaryMaster)));
                    break;

                case HartDeviceAddress.AddressingModeSelection.LongAddress:
                case HartDeviceAddress.AddressingModeSelection.WithCustomAddress:

                    // The first byte keeps the low 6 bits and carries the master bit on top.
                    addressBytes.Add((byte)((address.LongAddress.Address1 & 0x3F) | MasterBit(isPrimaryMaster)));
                    addressBytes.Add(address.LongAddress.Address2);
                    addressBytes.Add(address.LongAddress.Address3);
                    addressBytes.Add(address.LongAddress.Address4);
                    addressBytes.Add(address.LongAddress.Address5);
                    break;

                default:
                    // Any other addressing mode is refused before a frame is built.
                    throw new ArgumentException(null, "address");
            }

            byte operationFlag;
            // 0x82 differs from 0x02 only in bit 7, which is set exactly when the five-byte
            // address is used.
            if (addressBytes.Count == 1) { operationFlag = 0x02; }
            else { operationFlag = 0x82; }

            byte dataCount;
            // The count is one byte, so data longer than 255 bytes would wrap. The longest payload
            // the device DTM sends is 26 bytes.
            if (data == null) { dataCount = 0; }
            else { dataCount = (byte)data.Length; }


            List<byte> pdu_without_checksum = new List<byte>() {
                operationFlag,
            };
            pdu_without_checksum.AddRange(addressBytes);

            pdu_without_checksum.Add(command);
            pdu_without_checksum.Add(dataCount);

            if (data != null)
            { pdu_without_checksum.AddRange(data); }


            // The checksum covers everything before it, including the flag.
            byte checksum = HartFrame.GetCrc(pdu_without_checksum.ToArray());
            pdu_without_checksum.Add(checksum);

            var frame = new List<byte>();
            frame.AddRange(Enumerable.Repeat((byte)0xFF, preambleCount));
            frame.AddRange(pdu_without_checksum);
            return frame.ToArray();
        }

        private static int MasterBit(bool isPrimaryMaster)
        {
            return isPrimaryMaster ? 0x80 : 0x00;
        }
    }
}
