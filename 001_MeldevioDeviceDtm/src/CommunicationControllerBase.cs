/*
 * Exchanges HART commands with one field device through the parent FDT communication channel: it
 * identifies the device, then reads and writes its settings. CheckDeviceType sends command 0 to
 * the address in DeviceAddress and validates the reply against the DTM's active device type. It
 * then stores the device id and a long-form HART address, which every later request method depends
 * on. Each public request method builds one or more HartTransactionRequest objects and hands each
 * one, with a parsing callback, to SendRequestAndProcessResponseMultipleTimesIfError. Most methods
 * AND the success flags of every step and attach the parsed data to the returned message only when
 * all steps succeeded.
 */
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
        /// <summary>
        /// Set only inside CheckDeviceType's callback. The request methods switch on it to pick
        /// command numbers and payload layouts, and ids other than the four handled there lead to
        /// NotSupportedException.
        /// </summary>
        private DeviceId _deviceId;

        // Интерфейс, реализация методов контроллера коммуникации.
        public HartDeviceAddress DeviceAddress { get; set; }
        /// <summary>
        /// Becomes true only at the end of CheckDeviceType's success callback, after the address
        /// and device id have been stored.
        /// </summary>
        public bool IsConnected { get; private set; }

        // Конструктор контроллера под моделью генерического устройства.
        public CommunicationControllerBase(GenericDeviceModel deviceModel)
        {
            // The model is needed for the function table, the DTM component and its communication
            // channel, so construction fails at once on null.
            _deviceModel = deviceModel ?? throw new ArgumentNullException("deviceModel");
        }

        // Получение и проверка типа устройства DTM.
        private void CheckDeviceType()
        {
            // Connect is disabled while the check runs so it cannot be started twice. It is
            // enabled again only if the check fails.
            _deviceModel.FunctionByIdDictionary[FunctionId.Connect].Enabled = false;
            _deviceModel.UpdateFunctions();

            // Command 0 goes to the public DeviceAddress, because the long address used by all
            // other requests does not exist until this reply has been parsed.
            byte commandNumber = 0x00;
            HartTransactionRequest request = new HartTransactionRequest(commandNumber);
            request.CommunicationData = CreateCommunicationData(DeviceAddress, commandNumber, null);

            // The callback parses the command 0 reply. SetDeviceUnsupported throws, so any failed
            // check stops the callback before the address is stored, IsConnected is set, or the
            // match is reported.
            bool isCommandSuccessfull = SendRequestAndProcessResponseMultipleTimesIfError(request, (response) => {

                SendInfoMessage("Проверка устройства...");

                // Byte 4 of the reply holds the HART major revision, and bytes 1 and 2 hold the
                // two device id bytes.
                byte hartVersion = response.CommunicationData[4];
                byte deviceIdMsb = response.CommunicationData[1];
                byte deviceIdLsb = response.CommunicationData[2];
                ushort deviceIdShort = 0;

                if (hartVersion == 7)
                {
                    // Bytes 17 and 18 are read as a big-endian 16-bit value. For example, 0x60 and
                    // 0xB2 give 0x60B2, the only value that lets a HART 7 device continue.
                    int expansionMark = (response.CommunicationData[17] << 8) + (response.CommunicationData[18]);
                    if (expansionMark != 0x60B2)
                    {
                        SetDeviceUnsupported();
                    }

                    // For HART 7 the id uses both bytes. For example, msb 0x12 and lsb 0x34 give
                    // 0x1234.
                    deviceIdShort = deviceIdMsb;
                    deviceIdShort <<= 8;
                    deviceIdShort += deviceIdLsb;
                }
                else if (hartVersion == 5)
                {
                    // For HART 5 the msb must equal 0xFD, and only the lsb becomes the id. For
                    // example, 0xFD and 0x05 give 0x0005.
                    if (deviceIdMsb != 0xFD)
                    {
                        SetDeviceUnsupported();
                    }

                    deviceIdShort = deviceIdLsb;
                }
                else
                {
                    // Any revision other than 5 or 7 is rejected.
                    SetDeviceUnsupported();
                }

                // The id is cast without a range check. Values that match no case below reach the
                // default branch and throw NotSupportedException.
                _deviceId = (DeviceId)deviceIdShort;

                // Each supported id is paired with exactly one device type GUID. If the DTM was
                // started for a different type than the device reports, the device is treated as
                // unsupported.
                var typeGuid = _deviceModel.DtmComponent.RuntimeInformation.ActiveDeviceType;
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

                    // Unknown ids throw NotSupportedException here, without SetDeviceUnsupported,
                    // so the check result is not set to Unknown on this path.
                    default:
                        throw new NotSupportedException();
                }

                // The unique id is the 24-bit big-endian value in bytes 9 to 11. For example,
                // 0x12, 0x34, 0x56 give 0x123456.
                int uid = (response.CommunicationData[9] << 16) + (response.CommunicationData[10] << 8) + response.CommunicationData[11];
                // The five-byte long address is built from the device id bytes with the top bit of
                // the first byte forced on, followed by the three unique id bytes. For example,
                // msb 0x1A gives Address1 0x9A.
                HartLongAddress hartLongAddres = new HartLongAddress() {
                    Address1 = (byte)(0x80 | deviceIdMsb),
                    Address2 = deviceIdLsb,
                    Address3 = (byte)(uid >> 16),
                    Address4 = (byte)((uid >> 8) & 0xFF),
                    Address5 = (byte)(uid & 0xFF),
                };

                // The address uses polling address 0, fixed placeholder tag strings and long
                // addressing mode. Every request method after the check sends to this address
                // instead of DeviceAddress.
                _deviceAddressInternal = new HartDeviceAddress(0, "shortTag", "longTag", HartDeviceAddress.AddressingModeSelection.Long, hartLongAddres);

                // State is published only after all parsing is done. IsConnected is set first,
                // then the channel learns the type matched, then the UI gets a connected status.
                IsConnected = true;
                _deviceModel.DtmComponent.ParentCommunicationChannel.Communication.SetDeviceTypeCheckResult(DeviceTypeCheckResult.Matched);
                _deviceModel.DtmComponent.Functions.SendUiFunctionEvent(new UpdateConnectionStatusMessage(true));
    
            });

            // On failure Connect is re-enabled so the user can retry after attaching a suitable
            // device.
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
            // The channel is told the type is Unknown before the exception unwinds the callback,
            // so the check result is set even though nothing else is.
            _deviceModel.DtmComponent.ParentCommunicationChannel.Communication.SetDeviceTypeCheckResult(DeviceTypeCheckResult.Unknown);

            throw new InvalidOperationException("Устройство не поддерживается.");
        }

        /// <summary>
        /// The Begin/End pair runs synchronously: EndCommunicationRequest is called at once, so
        /// this method blocks until the channel returns all responses.
        /// </summary>
        private FdtList<TransactionResponse> SendRequests(FdtList<TransactionRequest> requests)
        {
            IAsyncResult asyncResult = _deviceModel.DtmComponent.ParentCommunicationChannel.Communication.BeginCommunicationRequest(requests, _communicationReference, null, null, null);
            FdtList<TransactionResponse> responses = _deviceModel.DtmComponent.ParentCommunicationChannel.Communication.EndCommunicationRequest(asyncResult);

            // A response-received notice is raised for each HART response, whether or not it
            // carries an error. Responses of other types are skipped here.
            foreach(TransactionResponse response in responses)
            {
                if (response is HartTransactionResponse hartTransactionResponse)
                {
                    SendResponseReceivedMessage(hartTransactionResponse.CommandNumber);
                }
            }

            return responses;
        }

        // Обработка ответов устройства.
        private ValueOrError<T> ProcessResponses<T>(FdtList<TransactionResponse> responses, Func<List<HartTransactionResponse>, T> handler)
        {
            // Cast throws InvalidCastException if any response is not a HartTransactionResponse.
            // That exception is not caught in this method.
            List<HartTransactionResponse> hartResponses = responses.Cast<HartTransactionResponse>().ToList();

            // Responses are checked in order and the first problem wins. A transport error is
            // checked before the device status of the same response, and the handler runs only if
            // every response passes both checks.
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
            // Any exception from the handler, including index errors on a short reply, becomes an
            // error result whose text is the prefix followed by the exception message.
            try
            {
                result = handler(hartResponses);
            }
            catch (Exception ex)
            {
                return new ValueOrError<T>("Не удалось разобрать ответ устройства. " + ex.Message);
            }

            return new ValueOrError<T>(result);
        }

        // Коммуникация с устройством (отправка командных запросов и возврат ответов устройства).
        private ValueOrError<T> SendRequestsAndProcessReponses<T>(FdtList<TransactionRequest> requests, Func<List<HartTransactionResponse>, T> handler)
        {
            // Sends the batch, then parses it. The result carries either the handler's value or
            // the first error found.
            FdtList<TransactionResponse> responses = SendRequests(requests);
            ValueOrError<T> result = ProcessResponses<T>(responses, handler);

            return result;
        }

        // Отправка запросов и возвращяет результат.
        private string SendRequestsAndProcessReponses(FdtList<TransactionRequest> requests, Action<List<HartTransactionResponse>> handler)
        {
            // Variant for handlers that return nothing. It returns the error text, or null when
            // every response passed and the handler did not throw.
            FdtList<TransactionResponse> responses = SendRequests(requests);
            // The Action is wrapped into a function returning null so the generic ProcessResponses
            // can be reused. A null handler only skips parsing.
            ValueOrError<object> result = ProcessResponses<object>(responses, (responsesHandler) => {
                handler?.Invoke(responsesHandler);
                return null;
            });
            
            if (result.Error != null)
            { return result.Error; }

            return null;
        }

        // Получение ответа по номеру команды.
        private HartTransactionResponse GetResponseByCommandNumber(List<HartTransactionResponse> responses, int commandNumber)
        {
            // Linear search that returns the first response with the number. It throws
            // ArgumentException when none matches, so callers need the command to be in the batch.
            foreach (HartTransactionResponse response in responses)
            {
                if (response.CommandNumber == commandNumber) {
                    return response;
                }
            }

            throw new ArgumentException("responses");
        }


        // =================== Запросы =====================================


        // Чтение информации об устройстве.
        public ReadDeviceInfoResponseMessage ReadDeviceInfo()
        {
            // Starts true and is ANDed with each step. The & operator is not short-circuit, so the
            // second command is still sent after the first one fails.
            bool isSuccessful = true;

            DeviceInfo deviceInfo = new DeviceInfo();

            byte commandNumber = 0x00;
            HartTransactionRequest request = new HartTransactionRequest(commandNumber) { 
                CommunicationData = CreateCommunicationData(_deviceAddressInternal, commandNumber, null)
            };

            // Command 0 reply: the unique id comes from bytes 9 to 11, software version from byte
            // 6, hardware version from 7, HART revision from 4 and device revision from 5.
            isSuccessful &= SendRequestAndProcessResponseMultipleTimesIfError(request, (response) => {
                // Получение данных устройства.
                deviceInfo.Uid = (response.CommunicationData[9] << 16) + (response.CommunicationData[10] << 8) + response.CommunicationData[11];
                deviceInfo.SoftwareVersion = response.CommunicationData[6];
                deviceInfo.HardwareVersion = response.CommunicationData[7];
                deviceInfo.HartVersion = response.CommunicationData[4];
                deviceInfo.DeviceRevision = response.CommunicationData[5];
                // The id is decoded as in CheckDeviceType, except that any revision other than 5
                // uses both bytes, with no revision or marker check.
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


            // Command 210 reply: the two CRCs are read with GetUshort at offsets 0 and 2, the
            // sensor-change flag from byte 5 and the body type from byte 6.
            commandNumber = 210;
            request = new HartTransactionRequest(commandNumber) {
                CommunicationData = CreateCommunicationData(_deviceAddressInternal, commandNumber, null)
            };

            isSuccessful &= SendRequestAndProcessResponseMultipleTimesIfError(request, (response) => {
                // Получение данных устройства.
                deviceInfo.SoftwareCrc = GetUshort(response.CommunicationData, 0);
                deviceInfo.MetrologicSoftwareCrc = GetUshort(response.CommunicationData, 2);

                // The metrologic software version is a fixed string and is not read from the
                // device.
                deviceInfo.MetrologicSoftwareVersion = "1.0";

                deviceInfo.CanChangeSensor = (response.CommunicationData[5] == 1);
                deviceInfo.BodyType = (BodyType)response.CommunicationData[6];
            });


            // The data is attached only when both commands succeeded. Otherwise a bare failure
            // message is returned and the partly filled object is dropped.
            if (isSuccessful)
            {
                return new ReadDeviceInfoResponseMessage(isSuccessful) {
                    DeviceInfo = deviceInfo,
                };
            }

            return new ReadDeviceInfoResponseMessage(isSuccessful);

        }


        // Чтение параметров измерений.
        public ReadMeasureSettingsResponseMessage ReadMeasureSettings()
        {
            MeasureSettings measureSettings = new MeasureSettings();

            // Command 15 reply: transfer function from byte 1, then three floats read with
            // GetFloat at offsets 3, 7 and 11 for the upper value, lower value and damping.
            byte commandNumber = 15;
            HartTransactionRequest request = new HartTransactionRequest(commandNumber) {
                CommunicationData = CreateCommunicationData(_deviceAddressInternal, commandNumber, null)
            };

            bool isSuccessful = SendRequestAndProcessResponseMultipleTimesIfError(request, (response) => {
                measureSettings.TransferFunction = (TransferFunction)response.CommunicationData[1];
                measureSettings.PvUpperValueInput.FloatValue = GetFloat(response.CommunicationData, 3);
                measureSettings.PvLowerValueInput.FloatValue = GetFloat(response.CommunicationData, 7);
                measureSettings.PvDempferInput.FloatValue = GetFloat(response.CommunicationData, 11);
            });


            // Command 14 reply: only the sensor unit code in byte 3 is taken.
            commandNumber = 14;
            request = new HartTransactionRequest(commandNumber) {
                CommunicationData = CreateCommunicationData(_deviceAddressInternal, commandNumber, null)
            };

            isSuccessful &= SendRequestAndProcessResponseMultipleTimesIfError(request, (response) => {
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
            // Before writing, command 14 is read again so the new range can be checked against the
            // sensor's own limits, read as floats at offsets 4 (maximum) and 8 (minimum).
            HartTransactionRequest request = new HartTransactionRequest(commandNumber) {
                CommunicationData = CreateCommunicationData(_deviceAddressInternal, commandNumber, null)
            };

            bool isSuccessful = SendRequestAndProcessResponseMultipleTimesIfError(request, (response) => {
                float sensorMax = GetFloat(response.CommunicationData, 4);
                float sensorMin = GetFloat(response.CommunicationData, 8);

                // Throwing from the callback rejects the settings. A lower value equal to the
                // sensor minimum, or an upper value equal to the maximum, is accepted.
                if (measureSettings.PvLowerValueInput.FloatValue < sensorMin)
                { throw new InvalidOperationException("Минимум диапазона не может быть меньше минимума сенсора."); }

                if (measureSettings.PvUpperValueInput.FloatValue > sensorMax)
                { throw new InvalidOperationException("Максимум диапазона не может быть больше максимума сенсора."); }
            });
            // If the limit read or the check fails, no write command is sent at all.
            if (!isSuccessful) { return new WriteMeasureSettingsResponseMessage(isSuccessful); }


            MeasureSettings newMeasureSettings = new MeasureSettings();

            commandNumber = 35;
            List<byte> commandBytesRange = new List<byte>() {
                (byte)measureSettings.SensorUnitCode,
            };
            // Command 35 payload is 9 bytes: the unit code, then the upper and lower values. Each
            // float is reversed so its most significant byte goes first on a little-endian host.
            commandBytesRange.AddRange(BitConverter.GetBytes(measureSettings.PvUpperValueInput.FloatValue).Reverse());
            commandBytesRange.AddRange(BitConverter.GetBytes(measureSettings.PvLowerValueInput.FloatValue).Reverse());
            request = new HartTransactionRequest(commandNumber) {
                CommunicationData = CreateCommunicationData(_deviceAddressInternal, commandNumber, commandBytesRange.ToArray())
            };

            // The device echoes the unit code at byte 0 and the written upper and lower values at
            // offsets 1 and 5. These echoed values fill the returned settings, not the requested
            // ones.
            isSuccessful &= SendRequestAndProcessResponseMultipleTimesIfError(request, (response) => {
                newMeasureSettings.SensorUnitCode = (UnitCode)response.CommunicationData[0];
                newMeasureSettings.PvUpperValueInput.FloatValue = GetFloat(response.CommunicationData, 1);
                newMeasureSettings.PvLowerValueInput.FloatValue = GetFloat(response.CommunicationData, 5);
            });


            // Command 34 payload is 5 bytes: the damping float in big-endian order, followed by a
            // zero byte.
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


            // Command 47 payload is the one transfer function byte. The echo at byte 0 completes
            // the new settings.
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


            // The three write steps run even if an earlier one failed. The new settings are
            // returned only if the limit read and all three writes succeeded.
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

            // Command 218 carries one byte, 1 to enable or 0 to disable. The reported state comes
            // from the echoed byte 0, where only 1 counts as enabled.
            byte commandNumber = 218;
            HartTransactionRequest request = new HartTransactionRequest(commandNumber) {
                CommunicationData = CreateCommunicationData(_deviceAddressInternal, commandNumber, new byte[1] { (enable ? (byte)0x01 : (byte)0x00) })
            };

            bool isSuccessful = SendRequestAndProcessResponseMultipleTimesIfError(request, (response) => {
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
            // Command 210 is reused here only for the sensor-change flag in byte 5.
            HartTransactionRequest request = new HartTransactionRequest(commandNumber) {  
                CommunicationData = CreateCommunicationData(_deviceAddressInternal, commandNumber, null)
            };

            bool isSuccessful = SendRequestAndProcessResponseMultipleTimesIfError(request, (response) => {
                sensorSettings.CanChangeSensor = (response.CommunicationData[5] == 1);
            });


            // Сенсор ТС или сопротивления.
            switch (_deviceId)
            {
                // H5 ids read the sensor with command 219 and H7 ids with command 214. Any other
                // id throws before a second request is sent.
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

                // The callback reads the captured commandNumber, already set by the switch.
                // Command 219 yields only the sensor type, while 214 also yields the connection
                // scheme from byte 1.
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

            // CanChangeSensor is copied from the input, not read from the device, because the
            // write commands do not echo it.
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
                    // The H7 command 215 payload is 3 bytes: sensor type, connection scheme, math
                    // type. H5 command 220 sends only the type byte.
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


            // The parse branch is chosen by the command number in the response. A reply with any
            // other number leaves the new settings at their defaults, yet still counts as success.
            bool isSuccessful = SendRequestAndProcessResponseMultipleTimesIfError(request, (response) => {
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


        // Чтение настроек тревожного уровня.
        public ReadAlarmLevelSettingsResponseMessage ReadAlarmLevelSettings()
        {
            AlarmLevelSettings alarmLevelSettings = new AlarmLevelSettings();


            // Command 0 is read only for the software version in byte 6, which decides below
            // whether command 222 is sent.
            byte commandNumber = 00;
            HartTransactionRequest request = new HartTransactionRequest(commandNumber) {
                CommunicationData = CreateCommunicationData(_deviceAddressInternal, commandNumber, null)
            };

            bool isSuccessful = SendRequestAndProcessResponseMultipleTimesIfError(request, (response) => {
                byte softversion = response.CommunicationData[6];

                // For example, version 1 gives false and versions 2 or 3 give true.
                alarmLevelSettings.IsSoftwareGreaterOrEqual2 = (softversion >= 2);
            });


            commandNumber = 15;
            request = new HartTransactionRequest(commandNumber) { 
                CommunicationData = CreateCommunicationData(_deviceAddressInternal, commandNumber, null)
            };

            isSuccessful &= SendRequestAndProcessResponseMultipleTimesIfError(request, (response) => {
                // The alarm level is byte 0 of the command 15 reply.
                alarmLevelSettings.AlarmLevel = (AlarmLevel)response.CommunicationData[0];
            });


            // H5 ids have no high alarm current read. H7 ids read it with command 207 as a float
            // at offset 0, and any other id throws.
            switch (_deviceId)
            {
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



            // Command 222 is sent only for software version 2 and above. If command 0 failed, the
            // flag was never set by the callback.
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
            // Starts true because on H5 ids the first write below is skipped entirely.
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
                    // Command 208 payload is the high alarm current float in big-endian order, and
                    // its echo at offset 0 becomes the new value.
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


            // Command 100 sends the alarm level as one byte for every id, and byte 0 of the reply
            // becomes the new level.
            commandNumber = 100;
            request = new HartTransactionRequest(commandNumber) {
                CommunicationData = CreateCommunicationData(_deviceAddressInternal, commandNumber, new byte[1] { (byte)alarmLevelSettings.AlarmLevel })
            };

            isSuccessful &= SendRequestAndProcessResponseMultipleTimesIfError(request, (response) => {
                newAlarmLevelSettings.AlarmLevel = (AlarmLevel)response.CommunicationData[0];
            });




            // The gate uses the caller's flag, not a fresh read from the device, so the flag must
            // come from an earlier ReadAlarmLevelSettings.
            if (alarmLevelSettings.IsSoftwareGreaterOrEqual2)
            {
                newAlarmLevelSettings.IsSoftwareGreaterOrEqual2 = alarmLevelSettings.IsSoftwareGreaterOrEqual2;



                commandNumber = 223;
                // Command 223 sends 1 or 0, and the reply byte 0 equal to 1 means the option is
                // on.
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
            // Only the low 24 bits are sent, most significant first. For example, 0x01ABCDEF sends
            // 0xAB, 0xCD, 0xEF, and the top byte is dropped.
            byte[] assemblyNumberBytes = new byte[] {
                (byte)(assemblyNumber >> 16),
                (byte)(assemblyNumber >> 8),
                (byte)(assemblyNumber & 0xFF),
            };
            HartTransactionRequest request = new HartTransactionRequest(commandNumber) {
                CommunicationData = CreateCommunicationData(_deviceAddressInternal, commandNumber, assemblyNumberBytes)
            };

            bool isSuccessful = SendRequestAndProcessResponseMultipleTimesIfError(request, (response) => {
                // The echoed 3 bytes are rebuilt into the same 24-bit value. For example, 0xAB,
                // 0xCD, 0xEF give 0xABCDEF.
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
                    // H7 ids send a second byte that is 1 when the polling address is 0 and 0
                    // otherwise. For example, address 0 sends 0x00 0x01 and address 5 sends 0x05
                    // 0x00.
                    pollingAddressData = new byte[] { pollingAddress, (pollingAddress == 0) ? (byte)1 : (byte)0 };
                    break;


                default:
                    throw new NotSupportedException();
            }

            HartTransactionRequest request = new HartTransactionRequest(commandNumber) {
                CommunicationData = CreateCommunicationData(_deviceAddressInternal, commandNumber, pollingAddressData)
            };

            bool isSuccessful = SendRequestAndProcessResponseMultipleTimesIfError(request, (response) => {
                // The new polling address is byte 0 of the echo. The long address stored for later
                // requests is not changed.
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
                    

        // Чтение состояния пиковых детекторов.
        public ReadPeakDetectorResponseMessage ReadPeakDetector()
        {
            PeakDetectorStatus peakDetectorStatus = new PeakDetectorStatus();

            byte commandNumber = 227;
            HartTransactionRequest request = new HartTransactionRequest(commandNumber) {
                CommunicationData = CreateCommunicationData(_deviceAddressInternal, commandNumber, null)
            };

            // Command 227 returns four floats at offsets 0, 4, 8 and 12: factory minimum and
            // maximum, then user minimum and maximum.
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

            // The reset reply is not parsed. The detectors are read back whether or not the reset
            // succeeded, and both results decide success.
            bool isSuccessful = SendRequestAndProcessResponseMultipleTimesIfError(request, null);
        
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
        
        
        // Чтение состояния защиты от записи и чтения.
        public ReadWriteProtectionResponseMessage ReadWriteProtection()
        {
            bool isWriteProtectionEnabled = false;

            byte commandNumber = 15;
            HartTransactionRequest request = new HartTransactionRequest(commandNumber) {
                CommunicationData = CreateCommunicationData(_deviceAddressInternal, commandNumber, null)
            };

            bool isSuccessful = SendRequestAndProcessResponseMultipleTimesIfError(request, (response) => {
                // Byte 15 of the command 15 reply is the protection flag. Values other than 0 or 1
                // leave it false while still reporting success.
                if (response.CommunicationData[15] == 0)
                {
                    isWriteProtectionEnabled = false;
                }
                else if (response.CommunicationData[15] == 1)
                {
                    isWriteProtectionEnabled = true;
                }
            });


            if (isSuccessful)
            {
                return new ReadWriteProtectionResponseMessage(isSuccessful) {
                    IsWriteProtectionEnabled = isWriteProtectionEnabled
                };
            }
            else
            {
                return new ReadWriteProtectionResponseMessage(isSuccessful);
            }
        }


        // Чтение состояния холодного спая.
        public ReadColdJunctionStateResponseMessage ReadColdJunctionState()
        {
            // No dedicated command is used: the state is taken from the additional device status.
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

            // Command 204 is sent with a one-byte payload of 1.
            byte commandNumber = 204;
            HartTransactionRequest request = new HartTransactionRequest(commandNumber) {
                CommunicationData = CreateCommunicationData(_deviceAddressInternal, commandNumber, new byte[] { 1 })
            };

            bool isSuccessful = SendRequestAndProcessResponseMultipleTimesIfError(request, (response) => {
                // H5 ids return the raw float at offset 0, while other ids return it at offset 1.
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
            // Command 202 adjusts zero, and any other adjustment type uses 203.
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
                    // H7 ids put a 0x01 byte before the two floats, giving 9 bytes. H5 ids send 8
                    // bytes. Other ids throw before anything is sent.
                    commandData.Add(0x01);
                    break;

                default:
                    throw new NotSupportedException();
            }

            // The raw value goes first and the reference value second, each reversed into
            // big-endian order.
            commandData.AddRange(BitConverter.GetBytes(raw).Reverse());
            commandData.AddRange(BitConverter.GetBytes(etalon).Reverse());

            HartTransactionRequest request = new HartTransactionRequest(commandNumber) {
                CommunicationData = CreateCommunicationData(_deviceAddressInternal, commandNumber, commandData.ToArray())
            };

            // No reply data is parsed, so success is the only result.
            bool isSuccessful = SendRequestAndProcessResponseMultipleTimesIfError(request, null);

            return new AdjustMeasurementResponseMessage(isSuccessful);
        }


        // Сброс коррекции сенсоров.
        public ResetMeasurmentsAdjustmentResponseMessage ResetMeasurmentsAdjustment()
        {
            byte commandNumber = 205;
            // Command 205 is sent with a one-byte payload of 1, and only success is reported.
            HartTransactionRequest request = new HartTransactionRequest(commandNumber) { 
                CommunicationData = CreateCommunicationData(_deviceAddressInternal, commandNumber, new byte[] { 1 })
            };

            bool isSuccessful = SendRequestAndProcessResponseMultipleTimesIfError(request, null);

            return new ResetMeasurmentsAdjustmentResponseMessage(isSuccessful);
        }


        // Чтение параметров функции КВД.
        public ReadKvdFunctionParametersResponseMessage ReadKvdFunctionParameters()
        {
            KvdFunctionParameters kvdFunctionParameters = new KvdFunctionParameters();

            byte commandNumber = 216;
            // Only the PS H7 device id sends a one-byte payload of 0x01. Every other id sends the
            // request without data.
            byte[] commandDataBytes = null;
            if (_deviceId == DeviceId.MELDEVIO_PS_H7)
            { commandDataBytes = new byte[] { 0x01 }; }



            HartTransactionRequest request = new HartTransactionRequest(commandNumber) {
                CommunicationData = CreateCommunicationData(_deviceAddressInternal, commandNumber, commandDataBytes)
            };

            bool isSuccessful = SendRequestAndProcessResponseMultipleTimesIfError(request, (response) => {
                if (_deviceId == DeviceId.MELDEVIO_PS_H7)
                {
                    // For that id, reply byte 0 must echo 1, so every field below is shifted by
                    // one byte compared with the other branch.
                    if (response.CommunicationData[0] != 1)
                    { throw new InvalidOperationException("Неверный ответ."); }

                    kvdFunctionParameters.SensorCalculationType = (SensorCalculationType)response.CommunicationData[1];
                    // Each coefficient is an 8-byte big-endian double that is reversed before
                    // decoding. For that id A spans bytes 2 to 9, B 10 to 17 and R0 18 to 25.
                    kvdFunctionParameters.KvdCoefficientA.DoubleValue = BitConverter.ToDouble(response.CommunicationData.Skip(2).Take(8).Reverse().ToArray(), 0);
                    kvdFunctionParameters.KvdCoefficientB.DoubleValue = BitConverter.ToDouble(response.CommunicationData.Skip(10).Take(8).Reverse().ToArray(), 0);
                    kvdFunctionParameters.KvdCoefficientR0.DoubleValue = BitConverter.ToDouble(response.CommunicationData.Skip(18).Take(8).Reverse().ToArray(), 0);
                }
                else
                {
                    // Without the prefix byte, the calculation type is byte 0 and A, B and R0
                    // start at offsets 1, 9 and 17.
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

            if (_deviceId == DeviceId.MELDEVIO_PS_H7)
            { commandData.Add(0x01); }


            // The payload is the optional 0x01 prefix, one type byte and three big-endian doubles:
            // 25 bytes, or 26 for the PS H7 id.
            commandData.Add((byte)kvdFunctionParameters.SensorCalculationType);
            commandData.AddRange(BitConverter.GetBytes(kvdFunctionParameters.KvdCoefficientA.DoubleValue).Reverse());
            commandData.AddRange(BitConverter.GetBytes(kvdFunctionParameters.KvdCoefficientB.DoubleValue).Reverse());
            commandData.AddRange(BitConverter.GetBytes(kvdFunctionParameters.KvdCoefficientR0.DoubleValue).Reverse());


            HartTransactionRequest request = new HartTransactionRequest(commandNumber) {
                CommunicationData = CreateCommunicationData(_deviceAddressInternal, commandNumber, commandData.ToArray())
            };

            // The write reply is not parsed. The read-back below runs even if the write failed.
            bool isSuccessful = SendRequestAndProcessResponseMultipleTimesIfError(request, null);

            // Проверка записи чтением параметров КВД.
            ReadKvdFunctionParametersResponseMessage readResult = ReadKvdFunctionParameters();
            // Only the read-back's success flag is used. Its values are not compared with the
            // written ones.
            isSuccessful &= readResult.IsSuccessful;


            if (isSuccessful)
            {
                // The returned parameters are the caller's input values, not the values read back.
                return new WriteKvdFunctionParametersResponseMessage(isSuccessful) {
                    NewKvdFunctionParameters = kvdFunctionParameters,
                };
            }

            return new WriteKvdFunctionParametersResponseMessage(isSuccessful);
        }
    }
}
