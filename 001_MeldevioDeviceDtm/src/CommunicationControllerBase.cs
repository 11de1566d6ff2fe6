using System;
using System.Collections.Generic;
using System.Linq;

using Fdt;
using Fdt.Communication;
using Fdt.Communication.Hart;
using Fdt.Dtm;
using Fdt.Dtm.CommonComponent.Contract;
using Fdt.Dtm.CommonComponent.Contract.DtmOperations;
using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;
using Fdt.Dtm.Functions;
using Fdt.Dtm.Network.Hart;
using Fdt.Hart;
using Meldevio.Device.Dtm.Helpers;
using Meldevio.Device.Dtm.Messages;

namespace Meldevio.Device.Dtm
{
    // Базовый класс контроллера коммуникации с устройством.
    public class CommunicationControllerBase : ICommunicationController
    {
        // Модель устройства DTM.
        private readonly GenericDeviceModel _deviceModel;

        // Внутреннее свойство, содержащее HART-адрес подключенного устройства.
        private HartDeviceAddress _deviceAddressInternal;

        // Данные для общения с устройством через Communication.
        private Guid _communicationReference;
        private DeviceId _deviceId;

        // Интерфейс, реализация методов контроллера коммуникации.
        public HartDeviceAddress DeviceAddress { get; set; }
        public bool IsConnected { get; private set; }

        // Конструктор контроллера под моделью генерического устройства.
        public CommunicationControllerBase(GenericDeviceModel deviceModel)
        {
            // Every member goes through the model, so a null model is refused here rather than at
            // first use.
            _deviceModel = deviceModel ?? throw new ArgumentNullException("deviceModel");
        }

        // Интерфейс, реализация методов контроллера коммуникации.
        public IAsyncResult BeginStopCommunication(ProgressCallback progress, AsyncCallback callback, object asyncState)
        {
            // progress and asyncState are not used. The operation runs synchronously, so it has
            // finished by the time it is returned.
            DtmOperation result = CreateAndStartStopCommunicationOperation(callback);

            return result;
        }

        // Запуск операции отключения от связи с устройством.
        private DtmOperation CreateAndStartStopCommunicationOperation(AsyncCallback callback)
        {
            DtmOperation result = new DtmOperation("Disconnect", (context) => {

                _deviceModel.DtmComponent.Logger.LogWarning(this, "Disconnect.");

                HartDisconnectRequest request = new HartDisconnectRequest(_communicationReference);

                _deviceModel.DtmComponent.Logger.LogWarning(this, "Begin disconnect.");

                IAsyncResult beginDisconnect = _deviceModel.DtmComponent.ParentCommunicationChannel.Communication.BeginDisconnect(request, null, null, null);
                DisconnectResponse response = _deviceModel.DtmComponent.ParentCommunicationChannel.Communication.EndDisconnect(beginDisconnect);

                // The UI is told the link is down before EndStopCommunication runs. IsConnected
                // and the Connect function change only there.
                _deviceModel.DtmComponent.Functions.SendUiFunctionEvent(new UpdateConnectionStatusMessage(false));

                _deviceModel.DtmComponent.Logger.LogWarning(this, "End disconnect.");

            }, callback);

            _deviceModel.DtmComponent.DtmOperation.Start(result, DtmOperationExecutionType.Synchronous);

            return result;
        }

        public void EndStopCommunication(IAsyncResult asyncResult)
        {
            _deviceModel.DtmComponent.Logger.LogWarning(this, "EndStopCommunication.");

            DtmOperation.End(asyncResult);

            // DtmOperation.End runs first, so IsConnected stays true if it throws.
            IsConnected = false;

            _deviceModel.FunctionByIdDictionary[FunctionId.Connect].Enabled = true;
            _deviceModel.UpdateFunctions();
        }

        // Интерфейс, реализация методов контроллера коммуникации.
        public void StartCommunication(ConnectMode onlineConnectMode, DeviceTypeCheckMode deviceTypeCheckMode)
        {
            // Connect and the device check run as one synchronous operation. The public request
            // methods rely on _communicationReference and _deviceAddressInternal, so they need it
            // to have completed with IsConnected set.
            DtmOperation result = new DtmOperation("Connect", (context) => {

                System.Threading.Thread.Sleep(500);

                _deviceModel.DtmComponent.Logger.LogInfo(this, "(!!!!!!!!!!!!!!!!!!!!!!!!!) Device starts connect.");

                _deviceModel.DtmComponent.ParentCommunicationChannel.UseSequentialCommunication = true;

                HartConnectRequest request = new HartConnectRequest(HartBasicInfo.ProtocolId, _deviceModel.DtmComponent.RuntimeInformation.DtmSystemTag, DeviceAddress);

                // Abort notices from the channel are ignored.
                IAsyncResult beginConnectionAsyncResult = _deviceModel.DtmComponent.ParentCommunicationChannel.Communication.BeginConnect(request, (AbortMessage abortMessage) => {

                }, null, null, null);
                ConnectResponse response = _deviceModel.DtmComponent.ParentCommunicationChannel.Communication.EndConnect(beginConnectionAsyncResult);
                // Every later request and the disconnect carry this reference.
                _communicationReference = response.CommunicationReference;

                _deviceModel.DtmComponent.Logger.LogInfo(this, "(!!!!!!!!!!!!!!!!!!!!!!!!!) Connection ok.");

                CheckDeviceType();

            });

            _deviceModel.DtmComponent.DtmOperation.Start(result, DtmOperationExecutionType.Synchronous);
        }

        // Получение и проверка типа устройства DTM.
        private void CheckDeviceType()
        {
            // Connect stays disabled after success. It is enabled again only by the failure branch
            // below or by EndStopCommunication.
            _deviceModel.FunctionByIdDictionary[FunctionId.Connect].Enabled = false;
            _deviceModel.UpdateFunctions();

            byte commandNumber = 0x00;
            HartTransactionRequest request = new HartTransactionRequest(commandNumber);
            // This first request goes to the host-supplied DeviceAddress. _deviceAddressInternal
            // is not built until this response is parsed, so requests sent before that use its
            // default value.
            request.CommunicationData = CreateCommunicationData(DeviceAddress, commandNumber, null);

            // SetDeviceUnsupported and the NotSupportedException below both throw inside this
            // handler. SendRequestAndProcessResponse turns them into error text, so a rejected
            // device is queried four times before the failure message at the end is shown.
            bool isCommandSuccessfull = SendRequestAndProcessResponseMultipleTimesIfError(request, (response) => {

                SendInfoMessage("Проверка устройства...");

                byte hartVersion = response.CommunicationData[4];
                byte deviceIdMsb = response.CommunicationData[1];
                byte deviceIdLsb = response.CommunicationData[2];
                ushort deviceIdShort = 0;

                // HART 5 and 7 place the device id differently. For 7 both bytes form it, so 0x12
                // and 0x34 give 0x1234. For 5 the first byte must be 0xFD and only the second byte
                // counts.
                if (hartVersion == 7)
                {
                    // Bytes 17 and 18 are read as one big-endian value.
                    int expansionMark = (response.CommunicationData[17] << 8) + (response.CommunicationData[18]);
                    if (expansionMark != 0x60B2)
                    {
                        SetDeviceUnsupported();
                    }

                    deviceIdShort = deviceIdMsb;
                    deviceIdShort <<= 8;
                    deviceIdShort += deviceIdLsb;
                }
                else if (hartVersion == 5)
                {
                    if (deviceIdMsb != 0xFD)
                    {
                        SetDeviceUnsupported();
                    }

                    deviceIdShort = deviceIdLsb;
                }
                else
                {
                    SetDeviceUnsupported();
                }

                // _deviceId is assigned only here, before the type GUID check. It keeps the
                // detected id even when that check rejects the device. The model switches in the
                // public methods throw NotSupportedException while it holds none of the four
                // models.
                _deviceId = (DeviceId)deviceIdShort;

                var typeGuid = _deviceModel.DtmComponent.RuntimeInformation.ActiveDeviceType;
                // Each model id must match the device type the host has activated for this DTM. An
                // id outside the four ends in NotSupportedException, which is retried as well.
                switch (_deviceId)
                {
                    case DeviceId.MELDEVIO_PS_H5:
                        if (typeGuid != new Guid("{C1C65FAA-882B-4F40-89C9-18106D210CAB}")) { SetDeviceUnsupported(); }
                        break;

                    case DeviceId.MELDEVIO_PE_H5:
                        if (typeGuid != new Guid("{309668CB-9C41-4F34-A711-CE629B7D5795}")) { SetDeviceUnsupported(); }
                        break;

                    case DeviceId.MELDEVIO_PS_H7:
                        if (typeGuid != new Guid("{7A5E446A-AF16-4FAB-B289-37337A0399C7}")) { SetDeviceUnsupported(); }
                        break;

                    case DeviceId.MELDEVIO_PE_H7:
                        if (typeGuid != new Guid("{8EB0A71E-22C3-4F05-A8E3-7C5E49991E33}")) { SetDeviceUnsupported(); }
                        break;

                    default:
                        throw new NotSupportedException();
                }

                // Bytes 9 to 11 form a 24-bit id, most significant first: 0x01, 0x02, 0x03 give
                // 0x010203 (66051).
                int uid = (response.CommunicationData[9] << 16) + (response.CommunicationData[10] << 8) + response.CommunicationData[11];
                // The long address is the MSB with bit 7 set, then the LSB and the three uid
                // bytes. MSB 0x12, LSB 0x34 and uid 0x010203 give 92 34 01 02 03. For HART 5 the
                // MSB here is the checked 0xFD byte, even though it is not part of deviceIdShort.
                HartLongAddress hartLongAddres = new HartLongAddress() {
                    Address1 = (byte)(0x80 | deviceIdMsb),
                    Address2 = deviceIdLsb,
                    Address3 = (byte)(uid >> 16),
                    Address4 = (byte)((uid >> 8) & 0xFF),
                    Address5 = (byte)(uid & 0xFF),
                };

                // All later requests go to this long address. CreateCommunicationData does not use
                // the two tag strings.
                _deviceAddressInternal = new HartDeviceAddress(0, "shortTag", "longTag", HartDeviceAddress.AddressingModeSelection.Long, hartLongAddres);

                // Only a fully accepted device reaches here. From now on CheckResponseStatusError
                // forwards the status byte of every response to the UI.
                IsConnected = true;
                _deviceModel.DtmComponent.ParentCommunicationChannel.Communication.SetDeviceTypeCheckResult(DeviceTypeCheckResult.Matched);
                _deviceModel.DtmComponent.Functions.SendUiFunctionEvent(new UpdateConnectionStatusMessage(true));
    
            });

            if (!isCommandSuccessfull)
            {
                _deviceModel.FunctionByIdDictionary[FunctionId.Connect].Enabled = true;
                _deviceModel.UpdateFunctions();

                SendInfoMessage("Не удалось распознать устройство. Подключите подходящее устройство и переподключите DTM.", isError: true);
            }
        }

        // Сообщение о неподдерживаемом устройстве.
        private void SetDeviceUnsupported()
        {
            _deviceModel.DtmComponent.ParentCommunicationChannel.Communication.SetDeviceTypeCheckResult(DeviceTypeCheckResult.Unknown);

            throw new InvalidOperationException("Устройство не поддерживается.");
        }

        // Сообщение о произошедшем событии.
        private void SendInfoMessage(string info, bool isError = false)
        {
            _deviceModel.DtmComponent.Functions.SendUiFunctionEvent(new UpdateLastMessage(info, isError));
        }


        // Сборка пакета для команды.
        private byte[] CreateCommunicationData(HartDeviceAddress address, byte command, byte[] data)
        {
            // The frame is flag, 1 or 5 address bytes, command, data count, data, checksum. Short
            // address 0 with command 0 and no data gives 02 80 00 00 82.
            List<byte> addressBytes = new List<byte>();

            switch (address.AddressingMode)
            {
                case HartDeviceAddress.AddressingModeSelection.Short:

                    // 0x80 is ORed into the single address byte, so address 3 becomes 0x83.
                    addressBytes.Add((byte)((byte)address.ShortAddress | 0x80));
                    break;

                case HartDeviceAddress.AddressingModeSelection.Long:

                    addressBytes.Add(address.LongAddress.Address1);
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
            // built in this class is 26 bytes.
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
            byte checksum = GetCrc(pdu_without_checksum.ToArray());
            pdu_without_checksum.Add(checksum);

            return pdu_without_checksum.ToArray();
        }



        /// <summary>
        /// Sends a batch in one host call and posts a received message for each HART response.
        /// Non-HART entries are returned but not announced.
        /// </summary>
        private FdtList<TransactionResponse> SendRequests(FdtList<TransactionRequest> requests)
        {
            IAsyncResult asyncResult = _deviceModel.DtmComponent.ParentCommunicationChannel.Communication.BeginCommunicationRequest(requests, _communicationReference, null, null, null);
            FdtList<TransactionResponse> responses = _deviceModel.DtmComponent.ParentCommunicationChannel.Communication.EndCommunicationRequest(asyncResult);

            foreach(TransactionResponse response in responses)
            {
                if (response is HartTransactionResponse hartTransactionResponse)
                {
                    SendResponseReceivedMessage(hartTransactionResponse.CommandNumber);
                }
            }

            return responses;
        }

        // Сообщение о получении ответа команды.
        private void SendResponseReceivedMessage(int commandNumber)
        {
            SendInfoMessage($"Получен ответ команды HART {commandNumber}.");
        }


        // Получение переменной типа float.
        private static float GetFloat(byte[] data, int index)
        {
            // Wire values come most significant byte first. Reversing them gives the order
            // BitConverter reads on a little-endian machine: 41 20 00 00 gives 10.0. Fewer than
            // four bytes after index makes BitConverter throw, which inside a handler counts as a
            // failed attempt.
            return BitConverter.ToSingle(data.Skip(index).Take(4).Reverse().ToArray(), 0);
        }

        // Получение переменной типа ushort.
        private static ushort GetUshort(byte[] data, int index)
        {
            // The same byte order applies here: 12 34 gives 0x1234 (4660).
            return BitConverter.ToUInt16(data.Skip(index).Take(2).Reverse().ToArray(), 0);
        }


        // Создание состояния устройства.
        private AdditionalDeviceStatus CreateAdditionalDeviceStatus(
            byte statusDeviceSpecific0Value,
            byte statusDeviceSpecific1Value,
            byte statusStandartdized0Value)
        {
            // Bits 0x40 and 0x80 of the first byte, 0x20 to 0x80 of the second, and 0x01, 0x10 and
            // 0x40 of the third are not mapped.
            AdditionalDeviceStatus result = new AdditionalDeviceStatus() {
                PrimarySensitiveElementInShortCurcuit = ((statusDeviceSpecific0Value & 0x01) != 0),
                PrimarySensitiveElementInOpenCurcuit = ((statusDeviceSpecific0Value & 0x02) != 0),
                SecondarySensitiveElementInShortCurcuit = ((statusDeviceSpecific0Value & 0x04) != 0),
                SecondarySensitiveElementInOpenCurcuit = ((statusDeviceSpecific0Value & 0x08) != 0),
                ThermopairColdJunctionDisabled = ((statusDeviceSpecific0Value & 0x10) != 0),
                CoreTemperatureOutOfRange = ((statusDeviceSpecific0Value & 0x20) != 0),

                DeviceSettingsSectorDamaged = ((statusDeviceSpecific1Value & 0x01) != 0),
                ReserveDeviceSettingsSectorDamaged = ((statusDeviceSpecific1Value & 0x02) != 0),
                FactorySettingsSectorDamaged = ((statusDeviceSpecific1Value & 0x04) != 0),
                SoftwareCrcError = ((statusDeviceSpecific1Value & 0x08) != 0),
                MetrologicSoftwareCrcError = ((statusDeviceSpecific1Value & 0x10) != 0),

                RomDamaged = ((statusStandartdized0Value & 0x02) != 0),
                RamDamaged = ((statusStandartdized0Value & 0x04) != 0),
                WatchdogWorked = ((statusStandartdized0Value & 0x08) != 0),
                EnvironmentParametersOutOfRange = ((statusStandartdized0Value & 0x20) != 0),
                WriteProtectionEnabled = ((statusStandartdized0Value & 0x80) != 0),
            };

            return result;
        }

        // Обработка ответов устройства.
        private ValueOrError<T> ProcessResponses<T>(FdtList<TransactionResponse> responses, Func<List<HartTransactionResponse>, T> handler)
        {
            // Cast throws InvalidCastException if any response is not a HART response. This
            // happens outside the try below.
            List<HartTransactionResponse> hartResponses = responses.Cast<HartTransactionResponse>().ToList();

            // The first response with transport error information or a status error decides the
            // result. The handler runs only when every response is clean.
            foreach (HartTransactionResponse response in hartResponses)
            {
                if (response.ErrorInformation != null)
                {
                    return new ValueOrError<T>(response.ErrorInformation.ErrorDescriptor);
                }

                string responseStatusError = CheckResponseStatusError(response.Status);
                if (responseStatusError != null) {
                    return new ValueOrError<T>(responseStatusError);
                }
            }

            T result;
            try
            {
                result = handler(hartResponses);
            }
            catch (Exception ex)
            {
                // Handler exceptions become error text with this prefix.
                return new ValueOrError<T>("Не удалось разобрать ответ устройства. " + ex.Message);
            }

            return new ValueOrError<T>(result);
        }

        // Коммуникация с устройством (отправка командных запросов и возврат ответов устройства).
        private ValueOrError<T> SendRequestsAndProcessReponses<T>(FdtList<TransactionRequest> requests, Func<List<HartTransactionResponse>, T> handler)
        {
            FdtList<TransactionResponse> responses = SendRequests(requests);
            ValueOrError<T> result = ProcessResponses<T>(responses, handler);

            return result;
        }

        // Отправка запросов и возвращяет результат.
        private string SendRequestsAndProcessReponses(FdtList<TransactionRequest> requests, Action<List<HartTransactionResponse>> handler)
        {
            FdtList<TransactionResponse> responses = SendRequests(requests);
            // Wraps the action into the generic form and returns only the error text, or null on
            // success.
            ValueOrError<object> result = ProcessResponses<object>(responses, (responsesHandler) => {
                handler?.Invoke(responsesHandler);
                return null;
            });
            
            if (result.Error != null)
            { return result.Error; }

            return null;
        }

        // Проверка полученного состояния.
        private DeviceStatus CreateDeviceStatus(int deviceStatusValue)
        {
            // These are bits 7 down to 0 of the status byte that comes with each response. For
            // example, 0x50 sets ConfigurationChanged and AdditionalDeviceStatusAvailable.
            DeviceStatus result = new DeviceStatus() {
                DeviceFaulty = ((deviceStatusValue & 0x80) != 0),
                ConfigurationChanged = ((deviceStatusValue & 0x40) != 0),
                ColdStart = ((deviceStatusValue & 0x20) != 0),
                AdditionalDeviceStatusAvailable = ((deviceStatusValue & 0x10) != 0),
                AnalogOutputFixed = ((deviceStatusValue & 0x08) != 0),
                AnalogOutputInSaturation = ((deviceStatusValue & 0x04) != 0),
                SecondaryVariableOutOfRange = ((deviceStatusValue & 0x02) != 0),
                PrimaryVariableOutOfRange = ((deviceStatusValue & 0x01) != 0),
            };

            return result;
        }

        // Проверка статуса коммуникации.
        private string CheckResponseStatusError(HartStatus status)
        {
            // Status is forwarded only while IsConnected is true, so responses during
            // CheckDeviceType do not update the UI status.
            if (IsConnected)
            {
                _deviceModel.DtmComponent.Functions.SendUiFunctionEvent(
                    new UpdateDeviceStatusMessage(CreateDeviceStatus(status.DeviceStatus)));
            }

            // A non-zero code with no matching enum member is not treated as an error. Only the
            // low byte of each status is compared. Command status is checked first, so when both
            // are set only its text is returned.
            if (status.CommandStatus != 0 && Enum.IsDefined(typeof(CommandError), (CommandError)(byte)status.CommandStatus))
            {
                return ((CommandError)(byte)status.CommandStatus).GetDescription() + ".";
            }

            if (status.CommunicationStatus != 0 && Enum.IsDefined(typeof(CommunicationError), (CommunicationError)(byte)status.CommunicationStatus))
            {
                return ((CommunicationError)(byte)status.CommunicationStatus).GetDescription() + ".";
            }

            return null;
        }

        // Получение ответа по номеру команды.
        private HartTransactionResponse GetResponseByCommandNumber(List<HartTransactionResponse> responses, int commandNumber)
        {
            // Returns the first response with that number. When none matches, it throws
            // ArgumentException.
            foreach (HartTransactionResponse response in responses)
            {
                if (response.CommandNumber == commandNumber) {
                    return response;
                }
            }

            throw new ArgumentException("responses");
        }


        // Отправка запроса, дождаться и возврат ответа.
        private HartTransactionResponse SendRequest(HartTransactionRequest request)
        {
            FdtList<TransactionRequest> apiRequest = new FdtList<TransactionRequest>();
            apiRequest.Add(request);

            IAsyncResult asyncResult = _deviceModel.DtmComponent.ParentCommunicationChannel.Communication.BeginCommunicationRequest(apiRequest, _communicationReference, null, null, null);
            FdtList<TransactionResponse> responses = _deviceModel.DtmComponent.ParentCommunicationChannel.Communication.EndCommunicationRequest(asyncResult);

            if (responses.Count == 1 && responses[0] is HartTransactionResponse hartTransactionResponse)
            {
                SendResponseReceivedMessage(hartTransactionResponse.CommandNumber);

                return hartTransactionResponse;
            }

            // Anything other than exactly one HART response ends here, and no retry applies.
            throw new FdtOperationFailedException();
        }

        // Отправка запроса, дождаться ответа, обработать ответ и возвращяет результат.
        private string SendRequestAndProcessResponse(HartTransactionRequest request, Action<HartTransactionResponse> handler)
        {
            // Exceptions from SendRequest are not caught here, because the try below wraps only
            // the handler. They leave the retry loop and the calling method at once.
            HartTransactionResponse response = SendRequest(request);

            if (response.CommandNumber != request.CommandNumber)
            {
                return "Номер команды не совпадает.";
            }

            if (response.ErrorInformation != null)
            {
                return response.ErrorInformation.ErrorDescriptor;
            }

            // The status is checked only after transport errors. It also pushes the device status
            // to the UI when connected.
            string responseStatusError = CheckResponseStatusError(response.Status);
            if (responseStatusError != null)
            {
                return responseStatusError;
            }

            try
            {
                handler?.Invoke(response);
            }
            catch(Exception ex)
            {
                return ex.Message;
            }

            return null;
        }

        // Вызов команды несколько раз, если получены ошибки.
        private bool SendRequestAndProcessResponseMultipleTimesIfError(HartTransactionRequest request, Action<HartTransactionResponse> handler)
        {
            int counter = 0;
            string error;
            // Each attempt resends the same request object, and the handler keeps any fields it
            // set before an attempt failed. An exception thrown by the handler, such as a range
            // check or an unsupported-device check, counts as a failed attempt and is retried like
            // a bad status.
            do
            {
                error = SendRequestAndProcessResponse(request, handler);

                if (error != null)
                {
                    // The pause also follows the last failed attempt. Four failures therefore mean
                    // four round trips and about 2 s of waiting, and only the last error text is
                    // shown.
                    counter++;
                    System.Threading.Thread.Sleep(500);
                }
                else
                {
                    break;
                }
            }
            while (counter < 4);

            if (error != null)
            {
                SendCommandError(request.CommandNumber, error);
                return false;
            }

            return true;
        }

        // Сообщение об ошибке связи с устройством.
        private void SendCommandError(int commandNumber, string error)
        {
            SendInfoMessage($"Команда HART {commandNumber}. Ошибка. {error}", true);
        }


        // =================== Запросы =====================================


        // Чтение информации об устройстве.
        public ReadDeviceInfoResponseMessage ReadDeviceInfo()
        {
            bool isSuccessful = true;

            DeviceInfo deviceInfo = new DeviceInfo();

            byte commandNumber = 0x00;
            HartTransactionRequest request = new HartTransactionRequest(commandNumber) { 
                CommunicationData = CreateCommunicationData(_deviceAddressInternal, commandNumber, null)
            };

            // &= evaluates its right side even when the flag is already false, so command 210 is
            // still sent after command 0 fails. The result reports failure if either command
            // failed.
            isSuccessful &= SendRequestAndProcessResponseMultipleTimesIfError(request, (response) => {
                // Получение данных устройства.
                deviceInfo.Uid = (response.CommunicationData[9] << 16) + (response.CommunicationData[10] << 8) + response.CommunicationData[11];
                deviceInfo.SoftwareVersion = response.CommunicationData[6];
                deviceInfo.HardwareVersion = response.CommunicationData[7];
                deviceInfo.HartVersion = response.CommunicationData[4];
                deviceInfo.DeviceRevision = response.CommunicationData[5];
                // HART 5 devices carry only the low id byte, which matches how CheckDeviceType
                // builds the id.
                if (deviceInfo.HartVersion == 5)
                {
                    deviceInfo.DeviceId = (DeviceId)response.CommunicationData[2];
                }
                else
                {
                    ushort idValue = response.CommunicationData[1];
                    idValue <<= 8;
                    idValue += response.CommunicationData[2];
                    deviceInfo.DeviceId = (DeviceId)idValue;
                }
            });


            // This is the same command 210 whose byte 5 ReadSensorSettings reads as
            // CanChangeSensor.
            commandNumber = 210;
            request = new HartTransactionRequest(commandNumber) {
                CommunicationData = CreateCommunicationData(_deviceAddressInternal, commandNumber, null)
            };

            isSuccessful &= SendRequestAndProcessResponseMultipleTimesIfError(request, (response) => {
                // Получение данных устройства.
                deviceInfo.SoftwareCrc = GetUshort(response.CommunicationData, 0);
                deviceInfo.MetrologicSoftwareCrc = GetUshort(response.CommunicationData, 2);

                // This value is not read from the device.
                deviceInfo.MetrologicSoftwareVersion = "1.0";

                deviceInfo.CanChangeSensor = (response.CommunicationData[5] == 1);
                deviceInfo.BodyType = (BodyType)response.CommunicationData[6];
            });


            if (isSuccessful)
            {
                return new ReadDeviceInfoResponseMessage(isSuccessful) {
                    DeviceInfo = deviceInfo,
                };
            }

            return new ReadDeviceInfoResponseMessage(isSuccessful);

        }


        // Чтение дополнительной информации об устройстве.
        public ReadAdditionalDeviceInfoResponseMessage ReadAdditionalDeviceInfo()
        {
            AdditionalDeviceInfo additionalInfo = new AdditionalDeviceInfo();

            byte commandNumber = 13;
            HartTransactionRequest request = new HartTransactionRequest(commandNumber) {
                CommunicationData = CreateCommunicationData(_deviceAddressInternal, commandNumber, null)
            };

            bool isSuccessful = SendRequestAndProcessResponseMultipleTimesIfError(request, (response) => {
                // Получение дополнительных данных об устройстве.
                string additionalTag = PackedString.GetString(response.CommunicationData.Take(6).ToArray());
                string additionalDescriptor = PackedString.GetString(response.CommunicationData.Skip(6).Take(12).ToArray());

                additionalInfo.Tag = additionalTag;
                additionalInfo.Description = additionalDescriptor;
                additionalInfo.Date = new DateTime(response.CommunicationData[20] + 1900, response.CommunicationData[19], response.CommunicationData[18]);
            });


            // The note is 24 packed bytes, 32 characters.
            commandNumber = 12;
            request = new HartTransactionRequest(commandNumber) {
                CommunicationData = CreateCommunicationData(_deviceAddressInternal, commandNumber, null)
            };

            isSuccessful &= SendRequestAndProcessResponseMultipleTimesIfError(request, (response) => {
                // Получение дополнительных данных об устройстве.

                string additionalNote = PackedString.GetString(response.CommunicationData.Take(24).ToArray());

                additionalInfo.Note = additionalNote;
            });


            if (isSuccessful)
            {
                return new ReadAdditionalDeviceInfoResponseMessage(isSuccessful) {
                    AdditionalDeviceInfo = additionalInfo,
                };
            }
            else
            {
                return new ReadAdditionalDeviceInfoResponseMessage(isSuccessful);
            }
        }


        // Запись дополнительной информации об устройстве.
        public WriteAdditionalDeviceInfoResponseMessage WriteAdditionalDeviceInfo(AdditionalDeviceInfo additionalDeviceInfo)
        {
            AdditionalDeviceInfo newAdditionalInfo = new AdditionalDeviceInfo();

            List<byte> commandByteTagDescriptorDate = new List<byte>();
            // The request layout must match what command 13 reads back: 6 + 12 packed bytes, then
            // day, month and year minus 1900, 21 bytes in all. A year outside 1900 to 2155 wraps
            // in the byte cast.
            commandByteTagDescriptorDate.AddRange(PackedString.GetBytes(PackedString.GetTemplateString(additionalDeviceInfo.Tag, 8)));
            commandByteTagDescriptorDate.AddRange(PackedString.GetBytes(PackedString.GetTemplateString(additionalDeviceInfo.Description, 16)));
            commandByteTagDescriptorDate.Add((byte)additionalDeviceInfo.Date.Day);
            commandByteTagDescriptorDate.Add((byte)additionalDeviceInfo.Date.Month);
            commandByteTagDescriptorDate.Add((byte)(additionalDeviceInfo.Date.Year - 1900));

            byte commandNumber = 18;
            HartTransactionRequest request = new HartTransactionRequest(commandNumber) {
                CommunicationData = CreateCommunicationData(_deviceAddressInternal, commandNumber, commandByteTagDescriptorDate.ToArray())
            };

            // The echo is parsed into newAdditionalInfo, and a bad date in it fails the attempt.
            bool isSuccessful = SendRequestAndProcessResponseMultipleTimesIfError(request, (response) => {
                string testTag = PackedString.GetString(response.CommunicationData.Take(6).ToArray());
                string testDescriptor = PackedString.GetString(response.CommunicationData.Skip(6).Take(12).ToArray());
                DateTime testDate = new DateTime( response.CommunicationData[20] + 1900, response.CommunicationData[19], response.CommunicationData[18]);

                newAdditionalInfo.Tag = testTag;
                newAdditionalInfo.Description = testDescriptor;
                newAdditionalInfo.Date = testDate;
            });


            // The note goes out as 32 characters in 24 packed bytes. The whole response data is
            // decoded as the echoed note.
            commandNumber = 17;
            byte[] dataNote = PackedString.GetBytes(PackedString.GetTemplateString(additionalDeviceInfo.Note, 32));
            request = new HartTransactionRequest(commandNumber) {
                CommunicationData = CreateCommunicationData(_deviceAddressInternal, commandNumber, dataNote)
            };

            isSuccessful &= SendRequestAndProcessResponseMultipleTimesIfError(request, (response) => {
                string testNote = PackedString.GetString(response.CommunicationData);

                newAdditionalInfo.Note = testNote;
            });

            if (isSuccessful)
            {
                return new WriteAdditionalDeviceInfoResponseMessage(isSuccessful) {
                    NewAdditionalDeviceInfo = additionalDeviceInfo,
                };
            }
            else
            {
                return new WriteAdditionalDeviceInfoResponseMessage(isSuccessful);
            }
        }


        // Чтение параметров прибора.
        public ReadMeasureResponseMessage ReadMeasure()
        {
            Measure measure = new Measure();

            byte commandNumber = 01;
            HartTransactionRequest request = new HartTransactionRequest(commandNumber) {
                CommunicationData = CreateCommunicationData(_deviceAddressInternal, commandNumber, null)
            };

            bool isSuccessful = SendRequestAndProcessResponseMultipleTimesIfError(request, (response) => {
                // In command 1, byte 0 is the unit code and bytes 1 to 4 hold the PV.
                measure.PVValue = GetFloat(response.CommunicationData, 1);
                measure.UnitCode = (UnitCode)response.CommunicationData[0];
            });


            commandNumber = 02;
            request = new HartTransactionRequest(commandNumber) { CommunicationData = CreateCommunicationData(_deviceAddressInternal, commandNumber, null) };

            isSuccessful &= SendRequestAndProcessResponseMultipleTimesIfError(request, (response) => {
                // Command 2 carries two floats, at offsets 0 and 4.
                measure.SourceValue = GetFloat(response.CommunicationData, 0); // Raw.
                measure.Percent = GetFloat(response.CommunicationData, 4);
            });


            commandNumber = 14;
            request = new HartTransactionRequest(commandNumber) {
                CommunicationData = CreateCommunicationData(_deviceAddressInternal, commandNumber, null)
            };

            isSuccessful &= SendRequestAndProcessResponseMultipleTimesIfError(request, (response) => {
                // The sensor limits sit at offset 4 (max) and offset 8 (min). WriteMeasureSettings
                // checks against the same offsets.
                measure.SensorMax = GetFloat(response.CommunicationData, 4);
                measure.SensorMin = GetFloat(response.CommunicationData, 8);
            });


            if (isSuccessful)
            {
                return new ReadMeasureResponseMessage(isSuccessful) {
                    Measure = measure,
                };
            }

            return new ReadMeasureResponseMessage(isSuccessful);
        }
                    


        // Чтение параметров измерений.
        public ReadMeasureSettingsResponseMessage ReadMeasureSettings()
        {
            MeasureSettings measureSettings = new MeasureSettings();

            byte commandNumber = 15;
            HartTransactionRequest request = new HartTransactionRequest(commandNumber) {
                CommunicationData = CreateCommunicationData(_deviceAddressInternal, commandNumber, null)
            };

            bool isSuccessful = SendRequestAndProcessResponseMultipleTimesIfError(request, (response) => {
                // Command 15 offsets used in this class are 0 alarm level, 1 transfer function, 3
                // upper, 7 lower, 11 damping and 15 write protection.
                measureSettings.TransferFunction = (TransferFunction)response.CommunicationData[1];
                measureSettings.PvUpperValueInput.FloatValue = GetFloat(response.CommunicationData, 3);
                measureSettings.PvLowerValueInput.FloatValue = GetFloat(response.CommunicationData, 7);
                measureSettings.PvDempferInput.FloatValue = GetFloat(response.CommunicationData, 11);
            });


            commandNumber = 14;
            request = new HartTransactionRequest(commandNumber) {
                CommunicationData = CreateCommunicationData(_deviceAddressInternal, commandNumber, null)
            };

            isSuccessful &= SendRequestAndProcessResponseMultipleTimesIfError(request, (response) => {
                // Byte 3 of command 14 is taken as the unit for the range.
                measureSettings.SensorUnitCode = (UnitCode)response.CommunicationData[3];
            });


            if (isSuccessful)
            {
                return new ReadMeasureSettingsResponseMessage(isSuccessful) {
                    MeasureSettings = measureSettings,
                };
            }

            return new ReadMeasureSettingsResponseMessage(isSuccessful);
        }
                    


        // Запись параметров измерений.
        public WriteMeasureSettingsResponseMessage WriteMeasureSettings(MeasureSettings measureSettings)
        {
            // Проверка допустимости границ диапазона.
            byte commandNumber = 14;
            HartTransactionRequest request = new HartTransactionRequest(commandNumber) {
                CommunicationData = CreateCommunicationData(_deviceAddressInternal, commandNumber, null)
            };

            // The limits are inclusive, so a lower value equal to sensorMin passes. A violation
            // throws inside the handler, so command 14 is sent four times before the method
            // returns without writing anything. Lower is not compared with upper here.
            bool isSuccessful = SendRequestAndProcessResponseMultipleTimesIfError(request, (response) => {
                float sensorMax = GetFloat(response.CommunicationData, 4);
                float sensorMin = GetFloat(response.CommunicationData, 8);

                if (measureSettings.PvLowerValueInput.FloatValue < sensorMin)
                { throw new InvalidOperationException("Минимум диапазона не может быть меньше минимума сенсора."); }

                if (measureSettings.PvUpperValueInput.FloatValue > sensorMax)
                { throw new InvalidOperationException("Максимум диапазона не может быть больше максимума сенсора."); }
            });
            if (!isSuccessful) { return new WriteMeasureSettingsResponseMessage(isSuccessful); }


            MeasureSettings newMeasureSettings = new MeasureSettings();

            commandNumber = 35;
            // The range request is the unit byte, then upper, then lower, both big-endian, 9 bytes
            // in all. The echo is read at offsets 0, 1 and 5.
            List<byte> commandBytesRange = new List<byte>() {
                (byte)measureSettings.SensorUnitCode,
            };
            commandBytesRange.AddRange(BitConverter.GetBytes(measureSettings.PvUpperValueInput.FloatValue).Reverse());
            commandBytesRange.AddRange(BitConverter.GetBytes(measureSettings.PvLowerValueInput.FloatValue).Reverse());
            request = new HartTransactionRequest(commandNumber) {
                CommunicationData = CreateCommunicationData(_deviceAddressInternal, commandNumber, commandBytesRange.ToArray())
            };

            // As with every &= below, this write is sent even if an earlier one failed. A failed
            // range write does not stop the damping or transfer function writes.
            isSuccessful &= SendRequestAndProcessResponseMultipleTimesIfError(request, (response) => {
                newMeasureSettings.SensorUnitCode = (UnitCode)response.CommunicationData[0];
                newMeasureSettings.PvUpperValueInput.FloatValue = GetFloat(response.CommunicationData, 1);
                newMeasureSettings.PvLowerValueInput.FloatValue = GetFloat(response.CommunicationData, 5);
            });


            // Damping goes out as a float followed by one 0x00 byte, 5 bytes in all.
            commandNumber = 34;
            List<byte> commandBytesDempfer = new List<byte>();
            commandBytesDempfer.AddRange(BitConverter.GetBytes(measureSettings.PvDempferInput.FloatValue).Reverse());
            commandBytesDempfer.Add(0x00);
            request = new HartTransactionRequest(commandNumber) {
                CommunicationData = CreateCommunicationData(_deviceAddressInternal, commandNumber, commandBytesDempfer.ToArray())
            };

            isSuccessful &= SendRequestAndProcessResponseMultipleTimesIfError(request, (response) => {
                newMeasureSettings.PvDempferInput.FloatValue = GetFloat(response.CommunicationData, 0);
            });


            commandNumber = 47;
            List<byte> commandBytesTransferFunction = new List<byte>() {
                (byte)measureSettings.TransferFunction
            };
            request = new HartTransactionRequest(commandNumber) {
                CommunicationData = CreateCommunicationData(_deviceAddressInternal, commandNumber, commandBytesTransferFunction.ToArray())
            };

            isSuccessful &= SendRequestAndProcessResponseMultipleTimesIfError(request, (response) => {
                newMeasureSettings.TransferFunction = (TransferFunction)response.CommunicationData[0];
            });


            // Success needs the limit check and all three writes. The returned settings are the
            // device echoes.
            if (isSuccessful)
            {
                return new WriteMeasureSettingsResponseMessage(isSuccessful) {
                    NewMeasureSettings = newMeasureSettings
                };
            }
            else
            {
                return new WriteMeasureSettingsResponseMessage(isSuccessful);
            }
        }
                    


        // Изменение состояния контроллера холодного спая.
        public ChangeColdJunctionStateResponseMessage ChangeColdJunctionState(bool enable)
        {
            bool isColdJunctionEnabled = false;

            byte commandNumber = 218;
            HartTransactionRequest request = new HartTransactionRequest(commandNumber) {
                CommunicationData = CreateCommunicationData(_deviceAddressInternal, commandNumber, new byte[1] { (enable ? (byte)0x01 : (byte)0x00) })
            };

            bool isSuccessful = SendRequestAndProcessResponseMultipleTimesIfError(request, (response) => {
                // Only an echoed 1 counts as enabled, and any other value reads as disabled.
                isColdJunctionEnabled = (response.CommunicationData[0] == 1);
            });


            if (isSuccessful)
            {
                return new ChangeColdJunctionStateResponseMessage(isSuccessful) {
                    IsColdJunctionEnabled = isColdJunctionEnabled
                };
            }
            else
            {
                return new ChangeColdJunctionStateResponseMessage(isSuccessful);
            }
        }


        // Чтение параметров сенсоров.
        public ReadSensorSettingsResponseMessage ReadSensorSettings()
        {
            SensorSettings sensorSettings = new SensorSettings();

            // Тип сенсора ТС.
            byte commandNumber = 210;
            HartTransactionRequest request = new HartTransactionRequest(commandNumber) {  
                CommunicationData = CreateCommunicationData(_deviceAddressInternal, commandNumber, null)
            };

            bool isSuccessful = SendRequestAndProcessResponseMultipleTimesIfError(request, (response) => {
                sensorSettings.CanChangeSensor = (response.CommunicationData[5] == 1);
            });


            // Сенсор ТС или сопротивления.
            switch (_deviceId)
            {
                case DeviceId.MELDEVIO_PS_H5:
                case DeviceId.MELDEVIO_PE_H5:
                    commandNumber = 219;
                    request = new HartTransactionRequest(commandNumber) {
                        CommunicationData = CreateCommunicationData(_deviceAddressInternal, commandNumber, null)
                    };
                    break;
                case DeviceId.MELDEVIO_PS_H7:
                case DeviceId.MELDEVIO_PE_H7:
                    commandNumber = 214;
                    request = new HartTransactionRequest(commandNumber) {
                        CommunicationData = CreateCommunicationData(_deviceAddressInternal, commandNumber, null)
                    };
                    break;
                default:
                    throw new NotSupportedException();
            }

            isSuccessful &= SendRequestAndProcessResponseMultipleTimesIfError(request, (response) => {

                // The handler checks the commandNumber captured from the switch. It runs
                // synchronously inside the call, so it sees 219 or 214.
                if (commandNumber == 219)
                {
                    sensorSettings.SensorType = (SensorType)response.CommunicationData[0];
                }
                else if (commandNumber == 214)
                {
                    sensorSettings.SensorType = (SensorType)response.CommunicationData[0];
                    sensorSettings.SensorConnectionScheme = (SensorConnectionScheme)response.CommunicationData[1];
                }
                else
                { throw new InvalidOperationException(); }

            });


            if (isSuccessful)
            {
                return new ReadSensorSettingsResponseMessage(isSuccessful) {
                    SensorSettings = sensorSettings,
                };
            }

            return new ReadSensorSettingsResponseMessage(isSuccessful);
        }
                    


        // Запись параметров сенсора.
        public WriteSensorSettingsResponseMessage WriteSensorSettings(SensorSettings sensorSettings)  {

            // CanChangeSensor is carried over from the input, not read back.
            SensorSettings newSensorSettings = new SensorSettings() {
                CanChangeSensor = sensorSettings.CanChangeSensor
            };

            HartTransactionRequest request;

            switch (_deviceId)
            {
                case DeviceId.MELDEVIO_PS_H5:
                case DeviceId.MELDEVIO_PE_H5:
                    byte commandNumberTypeSensorTC = 220;
                    request = new HartTransactionRequest(commandNumberTypeSensorTC) {
                        CommunicationData = CreateCommunicationData(_deviceAddressInternal, commandNumberTypeSensorTC, new byte[1] { (byte)sensorSettings.SensorType })
                    };
                    break;
               
                case DeviceId.MELDEVIO_PS_H7:
                case DeviceId.MELDEVIO_PE_H7:
                    byte commandNumberTypeSensorRTD = 215;
                    // H7 models take type, connection scheme and math type, 3 bytes. H5 models
                    // take the type only.
                    byte[] commandDataTypeSensorRTD = new byte[] {
                        (byte)sensorSettings.SensorType,
                        (byte)sensorSettings.SensorConnectionScheme,
                        (byte)sensorSettings.SensorMathType
                    };
                    request = new HartTransactionRequest(commandNumberTypeSensorRTD) {
                        CommunicationData = CreateCommunicationData(_deviceAddressInternal, commandNumberTypeSensorRTD, commandDataTypeSensorRTD)
                    };
                    break;

                default:
                    throw new NotSupportedException();
            }


            bool isSuccessful = SendRequestAndProcessResponseMultipleTimesIfError(request, (response) => {
                // This branches on the response number. SendRequestAndProcessResponse has already
                // rejected a number different from the request.
                if (response.CommandNumber == 220)
                {
                    newSensorSettings.SensorType = (SensorType)response.CommunicationData[0];
                }
                else if (response.CommandNumber == 215)
                {
                    newSensorSettings.SensorType = (SensorType)response.CommunicationData[0];
                    newSensorSettings.SensorConnectionScheme = (SensorConnectionScheme)response.CommunicationData[1];
                    newSensorSettings.SensorMathType = (SensorMathType)response.CommunicationData[2];
                }
            });


            if (isSuccessful)
            {
                return new WriteSensorSettingsResponseMessage(isSuccessful) {
                    NewSensorSettings = newSensorSettings,
                };
            }

            return new WriteSensorSettingsResponseMessage(isSuccessful);
        }


        // Установка текущей петли.
        public SetCurrentLoopValueResponseMessage SetCurrentLoopValue(float currentLoopValue)
        {
            float newCurrentLoopValue = 0.0f;


            byte commandNumber = 40;
            // The value is sent as a big-endian float. The device echo at offset 0 is what gets
            // returned.
            HartTransactionRequest request = new HartTransactionRequest(commandNumber) {
                CommunicationData = CreateCommunicationData(_deviceAddressInternal, commandNumber, BitConverter.GetBytes(currentLoopValue).Reverse().ToArray())
            };

            bool isSuccessful = SendRequestAndProcessResponseMultipleTimesIfError(request, (response) => {
                newCurrentLoopValue = GetFloat(response.CommunicationData, 0);
            });


            if (isSuccessful)
            {
                return new SetCurrentLoopValueResponseMessage(isSuccessful) {
                    NewCurrentLoopValue = newCurrentLoopValue
                };
            }
            else
            {
                return new SetCurrentLoopValueResponseMessage(isSuccessful);
            }
        }


        // Чтение настроек тревожного уровня.
        public ReadAlarmLevelSettingsResponseMessage ReadAlarmLevelSettings()
        {
            AlarmLevelSettings alarmLevelSettings = new AlarmLevelSettings();


            byte commandNumber = 00;
            HartTransactionRequest request = new HartTransactionRequest(commandNumber) {
                CommunicationData = CreateCommunicationData(_deviceAddressInternal, commandNumber, null)
            };

            bool isSuccessful = SendRequestAndProcessResponseMultipleTimesIfError(request, (response) => {
                // Software version byte 6 of command 0 gates command 222. If command 0 fails, the
                // flag stays false and 222 is skipped.
                byte softversion = response.CommunicationData[6];

                alarmLevelSettings.IsSoftwareGreaterOrEqual2 = (softversion >= 2);
            });


            commandNumber = 15;
            request = new HartTransactionRequest(commandNumber) { 
                CommunicationData = CreateCommunicationData(_deviceAddressInternal, commandNumber, null)
            };

            isSuccessful &= SendRequestAndProcessResponseMultipleTimesIfError(request, (response) => {
                alarmLevelSettings.AlarmLevel = (AlarmLevel)response.CommunicationData[0];
            });


            switch (_deviceId)
            {
                // H5 models get no high-alarm current read, so that field keeps its default.
                case DeviceId.MELDEVIO_PS_H5:
                case DeviceId.MELDEVIO_PE_H5:
                    break;

                case DeviceId.MELDEVIO_PS_H7:
                case DeviceId.MELDEVIO_PE_H7:
                    commandNumber = 207;
                    request = new HartTransactionRequest(commandNumber) {
                        CommunicationData = CreateCommunicationData(_deviceAddressInternal, commandNumber, null)
                    };

                    isSuccessful &= SendRequestAndProcessResponseMultipleTimesIfError(request, (response) => {
                        alarmLevelSettings.HighAlarmCurrentInput.FloatValue = GetFloat(response.CommunicationData, 0);
                    });
                    break;

                default:
                    throw new NotSupportedException();
            }



            if (alarmLevelSettings.IsSoftwareGreaterOrEqual2)
            {
                commandNumber = 222;
                request = new HartTransactionRequest(commandNumber) {
                    CommunicationData = CreateCommunicationData(_deviceAddressInternal, commandNumber, null)
                };

                isSuccessful &= SendRequestAndProcessResponseMultipleTimesIfError(request, (response) => {
                    alarmLevelSettings.SetErrorIfSensorMalfunction = (response.CommunicationData[0] == 1);
                });
            }



            if (isSuccessful)
            {
                return new ReadAlarmLevelSettingsResponseMessage(isSuccessful) {
                    AlarmLevelSettings = alarmLevelSettings,
                };
            }

            return new ReadAlarmLevelSettingsResponseMessage(isSuccessful);
        }


        // Запись настроек тревожного уровня.
        public WriteAlarmLevelSettingsResponseMessage WriteAlarmLevelSettings(AlarmLevelSettings alarmLevelSettings)
        {
            bool isSuccessful = true;
            AlarmLevelSettings newAlarmLevelSettings = new AlarmLevelSettings();
        
            byte commandNumber;
            HartTransactionRequest request;

            switch (_deviceId)
            {
                case DeviceId.MELDEVIO_PS_H5:
                case DeviceId.MELDEVIO_PE_H5:
                    break;

                case DeviceId.MELDEVIO_PS_H7:
                case DeviceId.MELDEVIO_PE_H7:
                    commandNumber = 208;
                    byte[] highAlarmValueBytes = BitConverter.GetBytes(alarmLevelSettings.HighAlarmCurrentInput.FloatValue).Reverse().ToArray();
                    request = new HartTransactionRequest(commandNumber) {
                        CommunicationData = CreateCommunicationData(_deviceAddressInternal, commandNumber, highAlarmValueBytes)
                    };

                    isSuccessful &= SendRequestAndProcessResponseMultipleTimesIfError(request, (response) => {
                        newAlarmLevelSettings.HighAlarmCurrentInput.FloatValue = GetFloat(response.CommunicationData, 0);
                    });
                    break;

                default:
                    throw new NotSupportedException();
            }


            // The alarm level is written for all models, after the H7-only high-alarm current.
            commandNumber = 100;
            request = new HartTransactionRequest(commandNumber) {
                CommunicationData = CreateCommunicationData(_deviceAddressInternal, commandNumber, new byte[1] { (byte)alarmLevelSettings.AlarmLevel })
            };

            isSuccessful &= SendRequestAndProcessResponseMultipleTimesIfError(request, (response) => {
                newAlarmLevelSettings.AlarmLevel = (AlarmLevel)response.CommunicationData[0];
            });




            // The gate is the caller's flag, not a fresh read, so the settings need to come from
            // ReadAlarmLevelSettings on the same device. When the flag is false, the returned flag
            // and SetErrorIfSensorMalfunction keep their defaults.
            if (alarmLevelSettings.IsSoftwareGreaterOrEqual2)
            {
                newAlarmLevelSettings.IsSoftwareGreaterOrEqual2 = alarmLevelSettings.IsSoftwareGreaterOrEqual2;



                commandNumber = 223;
                byte[] alarmSetErrorBytes = new byte[] { (alarmLevelSettings.SetErrorIfSensorMalfunction ? (byte)1 : (byte)0) };
                request = new HartTransactionRequest(commandNumber) {
                    CommunicationData = CreateCommunicationData(_deviceAddressInternal, commandNumber, alarmSetErrorBytes)
                };

                isSuccessful &= SendRequestAndProcessResponseMultipleTimesIfError(request, (response) => {
                    newAlarmLevelSettings.SetErrorIfSensorMalfunction = (response.CommunicationData[0] == 1);
                });
            }


            if (isSuccessful)
            {
                return new WriteAlarmLevelSettingsResponseMessage(isSuccessful) {
                    NewAlarmLevelSettings = newAlarmLevelSettings
                };
            }
            else
            {
                return new WriteAlarmLevelSettingsResponseMessage(isSuccessful);
            }
        }


        // Запись сборочного номера.
        public WriteAssemblyNumberResponseMessage WriteAssemblyNumber(uint assemblyNumber)
        {
            uint newAssemblyNumber = 0;

            byte commandNumber = 19;
            // Only the low 24 bits are sent, most significant first: 0x01020304 goes out as 02 03
            // 04 and reads back as 0x020304.
            byte[] assemblyNumberBytes = new byte[] {
                (byte)(assemblyNumber >> 16),
                (byte)(assemblyNumber >> 8),
                (byte)(assemblyNumber & 0xFF),
            };
            HartTransactionRequest request = new HartTransactionRequest(commandNumber) {
                CommunicationData = CreateCommunicationData(_deviceAddressInternal, commandNumber, assemblyNumberBytes)
            };

            bool isSuccessful = SendRequestAndProcessResponseMultipleTimesIfError(request, (response) => {
                newAssemblyNumber = ((uint)response.CommunicationData[0] << 16) + ((uint)response.CommunicationData[1] << 8) + response.CommunicationData[2];
            });


            if (isSuccessful)
            {
                return new WriteAssemblyNumberResponseMessage(isSuccessful) {
                    NewAssemblyNumber = newAssemblyNumber
                };
            }
            else
            {
                return new WriteAssemblyNumberResponseMessage(isSuccessful);
            }
        }
                    
        // Запись полевого адреса устройства.
        public WritePollingAddressResponseMessage WritePollingAddress(byte pollingAddress)
        {
            byte newPollingAddress = 0;

            byte commandNumber = 06;

            byte[] pollingAddressData;

            switch (_deviceId)
            {
                case DeviceId.MELDEVIO_PS_H5:
                case DeviceId.MELDEVIO_PE_H5:
                    pollingAddressData = new byte[] { pollingAddress };
                    break;

                case DeviceId.MELDEVIO_PS_H7:
                case DeviceId.MELDEVIO_PE_H7:
                    // H7 models take a second byte, 1 when the address is 0 and 0 otherwise.
                    pollingAddressData = new byte[] { pollingAddress, (pollingAddress == 0) ? (byte)1 : (byte)0 };
                    break;


                default:
                    throw new NotSupportedException();
            }

            HartTransactionRequest request = new HartTransactionRequest(commandNumber) {
                CommunicationData = CreateCommunicationData(_deviceAddressInternal, commandNumber, pollingAddressData)
            };

            bool isSuccessful = SendRequestAndProcessResponseMultipleTimesIfError(request, (response) => {
                // Only the echoed address byte is returned.
                newPollingAddress = response.CommunicationData[0];
            });


            if (isSuccessful)
            {
                return new WritePollingAddressResponseMessage(isSuccessful) {
                    NewPollingAddress = newPollingAddress
                };
            }
            else
            {
                return new WritePollingAddressResponseMessage(isSuccessful);
            }
        }
                    

        // Чтение дополнительного статуса устройства.
        public ReadAdditionalDeviceStatusResponseMessage ReadAdditionalDeviceStatus()
        {
            AdditionalDeviceStatus additionalDeviceStatus = null;

            byte commandNumber = 48;
            // The request carries nine zero bytes, and only bytes 0, 1 and 8 of the reply are
            // used.
            byte[] commandData = new byte[9];
            HartTransactionRequest request = new HartTransactionRequest(commandNumber) {
                CommunicationData = CreateCommunicationData(_deviceAddressInternal, commandNumber, commandData)
            };

            bool isSuccessful = SendRequestAndProcessResponseMultipleTimesIfError(request, (response) => {
                byte statusDeviceSpecific0Value = response.CommunicationData[0];
                byte statusDeviceSpecific1Value = response.CommunicationData[1];
                byte statusStandartdized0Value = response.CommunicationData[8];

                additionalDeviceStatus = CreateAdditionalDeviceStatus(statusDeviceSpecific0Value, statusDeviceSpecific1Value, statusStandartdized0Value);
            });


            if (isSuccessful)
            {
                return new ReadAdditionalDeviceStatusResponseMessage(isSuccessful) {
                    AdditionalDeviceStatus = additionalDeviceStatus
                };
            }
            else
            {
                return new ReadAdditionalDeviceStatusResponseMessage(isSuccessful);
            }
        }


        // Чтение состояния пиковых детекторов.
        public ReadPeakDetectorResponseMessage ReadPeakDetector()
        {
            PeakDetectorStatus peakDetectorStatus = new PeakDetectorStatus();

            byte commandNumber = 227;
            HartTransactionRequest request = new HartTransactionRequest(commandNumber) {
                CommunicationData = CreateCommunicationData(_deviceAddressInternal, commandNumber, null)
            };

            bool isSuccessful = SendRequestAndProcessResponseMultipleTimesIfError(request, (response) => {
                peakDetectorStatus.PvFactoryMin = GetFloat(response.CommunicationData, 0);
                peakDetectorStatus.PvFactoryMax = GetFloat(response.CommunicationData, 4);
                peakDetectorStatus.PvUserMin = GetFloat(response.CommunicationData, 8);
                peakDetectorStatus.PvUserMax = GetFloat(response.CommunicationData, 12);
            });


            if (isSuccessful)
            {
                return new ReadPeakDetectorResponseMessage(isSuccessful) {
                    PeakDetectorStatus = peakDetectorStatus
                };
            }
            else
            {
                return new ReadPeakDetectorResponseMessage(isSuccessful);
            }
        }


        // Сброс пиковых детекторов.
        public ResetPeakDetectorResponseMessage ResetPeakDetector()
        {
            byte commandNumber = 228;
            HartTransactionRequest request = new HartTransactionRequest(commandNumber) {
                CommunicationData = CreateCommunicationData(_deviceAddressInternal, commandNumber, null)
            };

            bool isSuccessful = SendRequestAndProcessResponseMultipleTimesIfError(request, null);
        
            // The peaks are read back even when the reset failed, and success needs both.
            ReadPeakDetectorResponseMessage readResult = ReadPeakDetector();
            isSuccessful &= readResult.IsSuccessful;

            if (isSuccessful)
            {
                return new ResetPeakDetectorResponseMessage(isSuccessful) {
                    PeakDetectorStatus = readResult.PeakDetectorStatus
                };
            }
            else
            {
                return new ResetPeakDetectorResponseMessage(isSuccessful);
            }
        }
        
        
        // Перезагрузка устройства.
        public RebootDeviceResponseMessage RebootDevice()
        {
            byte commandNumber = 42;
            HartTransactionRequest request = new HartTransactionRequest(commandNumber) {
                CommunicationData = CreateCommunicationData(_deviceAddressInternal, commandNumber, null)
            };

            bool isSuccessful = SendRequestAndProcessResponseMultipleTimesIfError(request, null);

            return new RebootDeviceResponseMessage(isSuccessful);
        }

        
        // Сброс устройства к заводским настройкам.
        public ResetDeviceToFactoryResponseMessage ResetDeviceToFactory()
        {
            bool isResetComplete = false;


            byte commandNumber = 206;
            HartTransactionRequest request = new HartTransactionRequest(commandNumber) {
                CommunicationData = CreateCommunicationData(_deviceAddressInternal, commandNumber, null)
            };

            bool isSuccessful = SendRequestAndProcessResponseMultipleTimesIfError(request, (response) => {
                // The reset counts as complete only when the reply has no data bytes. On success
                // the message carries this flag, so a successful reply with data reports false.
                if (response.CommunicationData.Length == 0)
                {
                    isResetComplete = true;
                }
            });


            if (isSuccessful)
            {
                return new ResetDeviceToFactoryResponseMessage(isResetComplete);
            }
            else
            {
                return new ResetDeviceToFactoryResponseMessage(isSuccessful);
            }
        }


        // Чтение состояния защиты от записи и чтения.
        public ReadWriteProtectionResponseMessage ReadWriteProtection()
        {
            bool isReadWriteProtectionActivated = false;

            byte commandNumber = 15;
            HartTransactionRequest request = new HartTransactionRequest(commandNumber) {
                CommunicationData = CreateCommunicationData(_deviceAddressInternal, commandNumber, null)
            };

            bool isSuccessful = SendRequestAndProcessResponseMultipleTimesIfError(request, (response) => {
                // In byte 15 of command 15, 0 means off, 1 means on, and any other value leaves
                // the flag off.
                if (response.CommunicationData[15] == 0)
                {
                    isReadWriteProtectionActivated = false;
                }
                else if (response.CommunicationData[15] == 1)
                {
                    isReadWriteProtectionActivated = true;
                }
            });


            if (isSuccessful)
            {
                return new ReadWriteProtectionResponseMessage(isSuccessful) {
                    IsWriteProtectionEnabled = isReadWriteProtectionActivated
                };
            }
            else
            {
                return new ReadWriteProtectionResponseMessage(isSuccessful);
            }
        }


        // Запись пароля для защиты записи.
        public WritePasswordResponseMessage WritePassword(uint password)
        {
            bool isWriteProtectionEnabled = false;



            byte commandNumber = 213;
            // The value goes out big-endian in 4 bytes, so 258 is sent as 00 00 01 02. Reply byte
            // 0 follows the same 0, 1 or other rule as ReadWriteProtection.
            byte[] passwordBytes = BitConverter.GetBytes(password).Reverse().ToArray();
            HartTransactionRequest request = new HartTransactionRequest(commandNumber) {
                CommunicationData = CreateCommunicationData(_deviceAddressInternal, commandNumber, passwordBytes)
            };

            bool isSuccessful = SendRequestAndProcessResponseMultipleTimesIfError(request, (response) => {
                if (response.CommunicationData[0] == 0)
                {
                    isWriteProtectionEnabled = false;
                }
                else if (response.CommunicationData[0] == 1)
                {
                    isWriteProtectionEnabled = true;
                }
            });

            if (isSuccessful)
            {
                return new WritePasswordResponseMessage(isSuccessful) {
                    IsWriteProtectionEnabled = isWriteProtectionEnabled
                };
            }
            else
            {
                return new WritePasswordResponseMessage(isSuccessful);
            }
        }
                    

        // Чтение состояния холодного спая.
        public ReadColdJunctionStateResponseMessage ReadColdJunctionState()
        {
            // This costs one command 48. The state is bit 0x10 of its first byte, inverted.
            ReadAdditionalDeviceStatusResponseMessage statusResult = ReadAdditionalDeviceStatus();

            if (statusResult.IsSuccessful)
            {
                return new ReadColdJunctionStateResponseMessage(statusResult.IsSuccessful) {
                    IsColdJunctionEnabled = !statusResult.AdditionalDeviceStatus.ThermopairColdJunctionDisabled,
                };
            }
            else
            {
                return new ReadColdJunctionStateResponseMessage(statusResult.IsSuccessful);
            }
        }

        // Чтение "сырого" значения.
        public ReadRawPvResponseMessage ReadRawPv()
        {
            float rawPvValue = 0.0f;

            byte commandNumber = 204;
            // One data byte of 1 goes with the request. H5 replies start the float at offset 0,
            // all other models at offset 1.
            HartTransactionRequest request = new HartTransactionRequest(commandNumber) {
                CommunicationData = CreateCommunicationData(_deviceAddressInternal, commandNumber, new byte[] { 1 })
            };

            bool isSuccessful = SendRequestAndProcessResponseMultipleTimesIfError(request, (response) => {
                if (_deviceId == DeviceId.MELDEVIO_PS_H5 || _deviceId == DeviceId.MELDEVIO_PE_H5)
                {
                    rawPvValue = GetFloat(response.CommunicationData, 0);
                }
                else
                {
                    rawPvValue = GetFloat(response.CommunicationData, 1);
                }
            });


            if (isSuccessful)
            {
                return new ReadRawPvResponseMessage(isSuccessful) {
                    RawPvValue = rawPvValue
                };
            }
            else
            {
                return new ReadRawPvResponseMessage(isSuccessful);
            }
        }


        // Корректировка измерений.
        public AdjustMeasurementResponseMessage AdjustMeasurement(MeasurementsAdjustmentType adjustmentType, float raw, float etalon)
        {
            byte commandNumber;
            // Any type other than AdjustZero sends 203.
            if (adjustmentType == MeasurementsAdjustmentType.AdjustZero) { commandNumber = 202; }
            else { commandNumber = 203; }


            List<byte> commandData = new List<byte>();

            switch (_deviceId)
            {
                case DeviceId.MELDEVIO_PS_H5:
                case DeviceId.MELDEVIO_PE_H5:
                    // Без параметра.
                    break;

                case DeviceId.MELDEVIO_PS_H7:
                case DeviceId.MELDEVIO_PE_H7:
                    // H7 models prefix 0x01, which makes the data 9 bytes instead of 8: the
                    // prefix, then raw and etalon, both big-endian.
                    commandData.Add(0x01);
                    break;

                default:
                    throw new NotSupportedException();
            }

            commandData.AddRange(BitConverter.GetBytes(raw).Reverse());
            commandData.AddRange(BitConverter.GetBytes(etalon).Reverse());

            HartTransactionRequest request = new HartTransactionRequest(commandNumber) {
                CommunicationData = CreateCommunicationData(_deviceAddressInternal, commandNumber, commandData.ToArray())
            };

            bool isSuccessful = SendRequestAndProcessResponseMultipleTimesIfError(request, null);

            return new AdjustMeasurementResponseMessage(isSuccessful);
        }


        // Сброс коррекции сенсоров.
        public ResetMeasurmentsAdjustmentResponseMessage ResetMeasurmentsAdjustment()
        {
            byte commandNumber = 205;
            // The 1 byte is sent for every model, unlike the prefix in AdjustMeasurement.
            HartTransactionRequest request = new HartTransactionRequest(commandNumber) { 
                CommunicationData = CreateCommunicationData(_deviceAddressInternal, commandNumber, new byte[] { 1 })
            };

            bool isSuccessful = SendRequestAndProcessResponseMultipleTimesIfError(request, null);

            return new ResetMeasurmentsAdjustmentResponseMessage(isSuccessful);
        }


        // Симуляция сенсоров.
        public SetPvSimulationValueResponseMessage SetPvSimulationValue(bool enableSimulation, float value)
        {
            PvSimulation pvSimulation = new PvSimulation();

            byte commandNumber = 229;
            List<byte> commandData = new List<byte>();
            // The request is the flag then the float, 5 bytes in all, and the value is sent even
            // when simulation is switched off. In the echo, only 0x01 at offset 0 means active,
            // and the float is at offset 1.
            commandData.Add(enableSimulation ? (byte)1 : (byte)0);
            commandData.AddRange(BitConverter.GetBytes(value).Reverse());
            HartTransactionRequest request = new HartTransactionRequest(commandNumber) {
                CommunicationData = CreateCommunicationData(_deviceAddressInternal, commandNumber, commandData.ToArray())
            };

            bool isSuccessful = SendRequestAndProcessResponseMultipleTimesIfError(request, (response) => {
                pvSimulation.SimulationActive = (response.CommunicationData[0] == 0x01);
                pvSimulation.PvValueInput.FloatValue = GetFloat(response.CommunicationData, 1);
            });


            if (isSuccessful)
            {
                return new SetPvSimulationValueResponseMessage(isSuccessful) {
                    PvSimulation = pvSimulation
                };
            }
            else
            {
                return new SetPvSimulationValueResponseMessage(isSuccessful);
            }
        }



        // Чтение параметров функции КВД.
        public ReadKvdFunctionParametersResponseMessage ReadKvdFunctionParameters()
        {
            KvdFunctionParameters kvdFunctionParameters = new KvdFunctionParameters();

            byte commandNumber = 216;
            byte[] commandDataBytes = null;
            // Only PS_H7 sends and expects the 0x01 prefix. PE_H7 and the H5 models use neither,
            // so their doubles start at offset 1 instead of 2.
            if (_deviceId == DeviceId.MELDEVIO_PS_H7)
            { commandDataBytes = new byte[] { 0x01 }; }



            HartTransactionRequest request = new HartTransactionRequest(commandNumber) {
                CommunicationData = CreateCommunicationData(_deviceAddressInternal, commandNumber, commandDataBytes)
            };

            bool isSuccessful = SendRequestAndProcessResponseMultipleTimesIfError(request, (response) => {
                if (_deviceId == DeviceId.MELDEVIO_PS_H7)
                {
                    // A PS_H7 reply without the echoed 1 fails the attempt and is retried.
                    if (response.CommunicationData[0] != 1)
                    { throw new InvalidOperationException("Неверный ответ."); }

                    kvdFunctionParameters.SensorCalculationType = (SensorCalculationType)response.CommunicationData[1];
                    // Each double is 8 bytes big-endian: 3F F0 00 00 00 00 00 00 is 1.0.
                    kvdFunctionParameters.KvdCoefficientA.DoubleValue = BitConverter.ToDouble(response.CommunicationData.Skip(2).Take(8).Reverse().ToArray(), 0);
                    kvdFunctionParameters.KvdCoefficientB.DoubleValue = BitConverter.ToDouble(response.CommunicationData.Skip(10).Take(8).Reverse().ToArray(), 0);
                    kvdFunctionParameters.KvdCoefficientR0.DoubleValue = BitConverter.ToDouble(response.CommunicationData.Skip(18).Take(8).Reverse().ToArray(), 0);
                }
                else
                {
                    kvdFunctionParameters.SensorCalculationType = (SensorCalculationType)response.CommunicationData[0];
                    kvdFunctionParameters.KvdCoefficientA.DoubleValue = BitConverter.ToDouble(response.CommunicationData.Skip(1).Take(8).Reverse().ToArray(), 0);
                    kvdFunctionParameters.KvdCoefficientB.DoubleValue = BitConverter.ToDouble(response.CommunicationData.Skip(9).Take(8).Reverse().ToArray(), 0);
                    kvdFunctionParameters.KvdCoefficientR0.DoubleValue = BitConverter.ToDouble(response.CommunicationData.Skip(17).Take(8).Reverse().ToArray(), 0);
                }
            });


            if (isSuccessful)
            {
                return new ReadKvdFunctionParametersResponseMessage(isSuccessful) {
                    KvdFunctionParameters = kvdFunctionParameters,
                };
            }

            return new ReadKvdFunctionParametersResponseMessage(isSuccessful);
        }


        // Запись параметров функции КВД.
        public WriteKvdFunctionParametersResponseMessage WriteKvdFunctionParameters(KvdFunctionParameters kvdFunctionParameters)
        {
            byte commandNumber = 217;
            List<byte> commandData = new List<byte>();

            // The layout mirrors the read: an optional 0x01 for PS_H7, a type byte and three
            // doubles, 26 or 25 bytes in all.
            if (_deviceId == DeviceId.MELDEVIO_PS_H7)
            { commandData.Add(0x01); }


            commandData.Add((byte)kvdFunctionParameters.SensorCalculationType);
            commandData.AddRange(BitConverter.GetBytes(kvdFunctionParameters.KvdCoefficientA.DoubleValue).Reverse());
            commandData.AddRange(BitConverter.GetBytes(kvdFunctionParameters.KvdCoefficientB.DoubleValue).Reverse());
            commandData.AddRange(BitConverter.GetBytes(kvdFunctionParameters.KvdCoefficientR0.DoubleValue).Reverse());


            HartTransactionRequest request = new HartTransactionRequest(commandNumber) {
                CommunicationData = CreateCommunicationData(_deviceAddressInternal, commandNumber, commandData.ToArray())
            };

            bool isSuccessful = SendRequestAndProcessResponseMultipleTimesIfError(request, null);

            // Проверка записи чтением параметров КВД.
            ReadKvdFunctionParametersResponseMessage readResult = ReadKvdFunctionParameters();
            // The write counts as successful only if the follow-up read succeeds too. The returned
            // parameters are the ones passed in.
            isSuccessful &= readResult.IsSuccessful;


            if (isSuccessful)
            {
                return new WriteKvdFunctionParametersResponseMessage(isSuccessful) {
                    NewKvdFunctionParameters = kvdFunctionParameters,
                };
            }

            return new WriteKvdFunctionParametersResponseMessage(isSuccessful);
        }
    }
}
