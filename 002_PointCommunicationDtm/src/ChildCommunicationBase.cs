/*
 * Carries HART transactions from child DTMs over the serial link that CommunicationControllerBase
 * owns, and turns the reply bytes back into HART responses. ProcessCommunicationRequest handles
 * each request in order. Each one runs as a DtmOperation that adds the preamble bytes, sends the
 * frame through the shared controller and parses the reply. Parsing finds the start byte after a
 * run of 0xFF bytes and reads the address, command, byte count and data. It then checks the XOR
 * checksum and splits the two status bytes off the payload. A missing or unparsable reply becomes
 * a response that carries an error instead of throwing.
 */
namespace PointCommunication.Dtm
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Fdt;
    using Fdt.Communication;
    using Fdt.Communication.Hart;
    using Fdt.Dtm.CommonComponent.Contract;
    using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;
    using Fdt.Dtm.Communication.Hart;
    using Fdt.Dtm.Network.Hart;
    using PointCommunication.Dtm.Infrastructure;

    internal class ChildCommunicationBase : ChildCommunication
    {
        private readonly IDtmComponent _dtmComponent;
        private readonly CommunicationControllerBase _communicationController;

        public ChildCommunicationBase(IDtmComponent dtmComponent, CommunicationControllerBase communicationController)
            : base(dtmComponent, communicationController)
        {
            _dtmComponent = dtmComponent ?? throw new ArgumentNullException(nameof(dtmComponent));
            _communicationController = communicationController ?? throw new ArgumentNullException(nameof(communicationController));
        }

        /// <summary>
        /// Handles requests one at a time and in order. The collected list is handed over in a
        /// single SetResult call once every request has been answered.
        /// </summary>
        protected override void ProcessCommunicationRequest(string channelId, FdtList<TransactionRequest> requests,
            Guid communicationReference, ProgressCallback<FdtList<TransactionResponse>> progress, object asyncState,
            ManualDtmOperation<FdtList<TransactionResponse>> operation, DtmOperationCancellationToken operationCancellationToken)
        {
            var responses = new FdtList<TransactionResponse>();
            foreach (var request in requests)
            {
                // Any request that is not HART throws at once, so responses already gathered are
                // dropped and SetResult is never reached.
                if (request is HartTransactionRequest transactionRequest)
                {
                    // Cancellation is checked only between transactions, never while a send is
                    // waiting for its reply.
                    operationCancellationToken.ThrowIfCancellationRequested();
                    var hartResponse = ProcessHartTransactionRequest(transactionRequest);
                    // Stamps each response with the reference of the call that carried it.
                    hartResponse.CommunicationReference = communicationReference;
                    responses.Add(hartResponse);
                    // Leaves a 100 ms gap on the line before the next request is sent.
                    System.Threading.Thread.Sleep(100);
                }
                else
                {
                    throw new Fdt.FdtOperationFailedException("Received TransactionRequest is expected to be HartTransactionRequest only.");
                }
            }
            operation.SetResult(responses);
        }

        /// <summary>
        /// Runs SendHartRequest through the component's DtmOperation machinery, and End hands its
        /// response back to the caller.
        /// </summary>
        private HartTransactionResponse ProcessHartTransactionRequest(HartTransactionRequest request)
        {
            var dtmOperation = new DtmOperation<HartTransactionResponse>("ProcessHartTransactionRequest", context =>
            {
                return SendHartRequest(request);
            });
            DtmComponent.DtmOperation.Start(dtmOperation);
            return DtmOperation<HartTransactionResponse>.End(dtmOperation);
        }

        private HartTransactionResponse SendHartRequest(HartTransactionRequest request)
        {
            // Five preamble bytes here become 5 + 3 = 8 leading 0xFF bytes in GetBytes.
            var preambuleCount = 5;
            var responseBytes = _communicationController.Send(GetBytes(request, preambuleCount));
            // A null from Send means no bytes came back during the controller's polling, which is
            // reported as NoReply.
            if (responseBytes == null)
            {
                return new HartTransactionResponse
                {
                    Status = new HartStatus(),
                    ErrorInformation = new CommunicationError
                    {
                        Error = CommunicationErrors.NoReply,
                        DtmSystemGuiLabel = _dtmComponent.RuntimeInformation.DtmSystemGuiLabel,
                        ErrorDescriptor = "Нет ответа от устройства."
                    }
                };
            }
            if (TryParseResponse(responseBytes, out HartTransactionResponse response) == false)
            {
                // Keeps the raw reply in CommunicationData so the unparsable telegram can still be
                // inspected.
                return new HartTransactionResponse
                {
                    Status = new HartStatus(),
                    CommunicationData = responseBytes,
                    ErrorInformation = new CommunicationError
                    {
                        Error = CommunicationErrors.WrongTelegram,
                        DtmSystemGuiLabel = _dtmComponent.RuntimeInformation.DtmSystemGuiLabel,
                        ErrorDescriptor = "Не удалось разобрать ответ от устройства."
                    }
                };
            }
            return response;
        }

        private byte[] GetBytes(HartTransactionRequest request, int preambuleCount)
        {
            var byteList = new List<byte>();
            // Prefixes the request's own bytes with preambleCount + 3 bytes of 0xFF, so a count of
            // 5 gives eight 0xFF bytes.
            for (int i = 0; i < preambuleCount + 3; i++)
            {
                byteList.Add(0xFF);
            }
            byteList.AddRange(request.CommunicationData);
            return byteList.ToArray();
        }

        private bool TryParseResponse(byte[] bytes, out HartTransactionResponse response)
        {
            var offset = 0;

            // On success, offset points at the first non-0xFF byte after at least four 0xFF bytes,
            // and that byte is taken as the start byte.
            if (FindStartType(bytes, ref offset) == false)
            {
                response = null;
                return false;
            }

            var startType = bytes[offset];
            // Only 0x01, 0x06, 0x81 and 0x86 are accepted as start bytes.
            if (CheckStartByte(startType) == false)
            {
                response = null;
                return false;
            }
            offset++;

            // The start byte decides the address width: 5 bytes for 0x81 and 0x86, 1 byte for the
            // others.
            var addressLength = IsFrameShort(startType) ? 1 : 5;
            // Makes sure the address, the command byte and the byte-count byte all lie inside the
            // buffer before any of them is read.
            if (offset + addressLength + 2 > bytes.Length)
            {
                response = null;
                return false;
            }

            var deviceAddress = CreateHartDeviceAddress(bytes, ref offset, startType);

            var command = bytes[offset];
            offset++;

            var dataCount = bytes[offset];
            offset++;

            // The byte count must cover at least the two status bytes. It also has to leave one
            // more byte for the checksum. For example, with offset 4 and a count of 3, the buffer
            // needs at least 8 bytes.
            if (dataCount < 2 || offset + dataCount >= bytes.Length)
            {
                response = null;
                return false;
            }

            var data = CollectData(bytes, ref offset, dataCount);

            var crc = bytes[offset];
            // Rebuilds the checked bytes from the parsed fields in the order start byte, address,
            // command, count and data, then XORs them to compare with the received checksum.
            var frameBytes = CollectFrameBytes(startType, deviceAddress, command, dataCount, data);
            var computedCrc = GetCrc(frameBytes.ToArray());
            if (crc != computedCrc)
            {
                response = null;
                return false;
            }

            var status = CreateHartStatus(data);

            response = new HartTransactionResponse
            {
                CommandNumber = command,
                BurstFrame = false,
                Status = status,
                CommunicationData = data.Skip(2).ToArray()
            };
            return true;
        }

        /// <summary>
        /// Moves i forward one byte at a time. It matches four 0xFF bytes followed by a non-0xFF
        /// byte, and the match counts only while i + 4 is below Length - 1. For FF FF FF FF FF 06
        /// …, the check fails at i = 0 and succeeds at i = 1, which leaves i = 5.
        /// </summary>
        private bool FindStartType(byte[] bytes, ref int i)
        {
            var hasMoreBytes = true;

            while (hasMoreBytes)
            {
                if (i + 4 < bytes.Length - 1)
                {
                    if (bytes[i] == 0xFF && bytes[i + 1] == 0xFF
                        && bytes[i + 2] == 0xFF && bytes[i + 3] == 0xFF && bytes[i + 4] != 0xFF)
                    {
                        i = i + 4;
                        return true;
                    }
                }
                if (i > bytes.Length - 1)
                {
                    return false;
                }

                i = i + 1;
            }
            return false;
        }

        /// <summary>
        /// Reads the address starting at i and advances i past it: one byte for short frames, five
        /// for long frames.
        /// </summary>
        private static HartDeviceAddress CreateHartDeviceAddress(byte[] bytes, ref int i, byte startType)
        {
            HartDeviceAddress deviceAddress;
            if (IsFrameShort(startType))
            {
                deviceAddress = new HartDeviceAddress(bytes[i], "shortTag", "longTag", HartDeviceAddress.AddressingModeSelection.ShortAddress, new HartLongAddress());
                i = i + 1;
            }
            else
            {
                var longAddress = new HartLongAddress(bytes[i], bytes[i + 1], bytes[i + 2], bytes[i + 3], bytes[i + 4]);
                deviceAddress = new HartDeviceAddress(0, "shortTag", "longTag", HartDeviceAddress.AddressingModeSelection.LongAddress, longAddress);
                i = i + 5;
            }
            return deviceAddress;
        }

        private static List<byte> CollectData(byte[] bytes, ref int i, byte dataCount)
        {
            List<byte> data = null;

            // Returns null when the count is zero. TryParseResponse never reaches that case,
            // because it rejects counts below 2.
            if (dataCount > 0)
            {
                data = new List<byte>();
                for (var j = 0; j < dataCount; j++)
                {
                    data.Add(bytes[i]);
                    i = i + 1;
                }
            }

            return data;
        }

        private static List<byte> CollectFrameBytes(byte startType, HartDeviceAddress address,
          byte command, byte dataCount, List<byte> data)
        {
            var byteList = new List<byte> { startType };
            // Writes the address back in the width it was read with: one byte for a short address,
            // five for a long one.
            if (address.AddressingMode == HartDeviceAddress.AddressingModeSelection.ShortAddress)
            {
               byteList.Add((byte) address.ShortAddress);
            }
            else
            {
                byteList.Add(address.LongAddress.Address1);
                byteList.Add(address.LongAddress.Address2);
                byteList.Add(address.LongAddress.Address3);
                byteList.Add(address.LongAddress.Address4);
                byteList.Add(address.LongAddress.Address5);
            }
            byteList.Add(command);
            byteList.Add(dataCount);
            if (data != null)
            {
                byteList.AddRange(data);
            }
            return byteList;
        }

        private static HartStatus CreateHartStatus(List<byte> data)
        {
            var status = new HartStatus();
            // If the first status byte has its top bit set, the byte is a communication error and
            // the command status is zero. Otherwise the byte is the command status. For example,
            // 0x82 becomes communication status 0x82, while 0x05 becomes command status 5.
            if ((data[0] & 0x80) == 0x80)
            {
                status.CommunicationStatus = data[0] & 0xFF;
                status.CommandStatus = 0;
            }
            else
            {
                status.CommunicationStatus = 0;
                status.CommandStatus = data[0];
            }
            // The second data byte is always the device status.
            status.DeviceStatus = data[1];
            return status;
        }

        private static bool IsFrameShort(byte startType)
        {
            // Every value other than 0x81, 0x86, 0x92 and 0x9A, including unlisted ones, is
            // treated as a short frame.
            switch (startType)
            {
                case 0x81:
                case 0x86:
                case 0x92:
                case 0x9A:
                    return false;

                case 0x02:
                case 0x0A:
                case 0x12:
                case 0x1A:
                    return true;

                default:
                    return true;
            }
        }

        private static bool CheckStartByte(byte startType)
        {
            switch (startType)
            {
                case 0x01:
                case 0x06:
                case 0x81:
                case 0x86:
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Longitudinal parity: the XOR of all bytes. For example, 0x06 ^ 0x80 ^ 0x00 gives 0x86.
        /// </summary>
        private static byte GetCrc(byte[] bytes)
        {
            byte crc = 0;
            foreach (var byteValue in bytes)
            {
                crc ^= byteValue;
            }
            return crc;
        }
    }
}
