/*
 * Base controller for a HART device DTM's link to its device through the parent communication
 * channel. StartCommunication connects in a synchronous DTM operation, stores the communication
 * reference and asks the derived class to identify the device; only a Supported result marks the
 * controller connected. Derived classes then send commands through SendRequestAndProcessResponse,
 * which retries, validates each response and runs a handler on its data; failures reach the UI as
 * the last message. BeginStopCommunication disconnects with the same reference, and
 * EndStopCommunication clears IsConnected and calls OnDisconnected.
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
using Fdt.Dtm.Network;
using Fdt.Dtm.Network.Hart;
using Fdt.Hart;

using Shared.HartCommon;
using Shared.Messages;

namespace Shared.Infrastructure
{
    // Базовый класс контроллера коммуникации с устройством.
    public abstract class DeviceCommunicationControllerBase : ICommunicationController
    {
        // Модель устройства DTM.
        protected readonly DeviceModelBase _deviceModel;

        // Число преамбул запроса и признак первичного мастера.
        protected int _preambuleCount = 5;
        protected bool _isPrimaryMaster = true;

        // Внутреннее свойство, содержащее HART-адрес подключенного устройства.
        protected HartDeviceAddress _deviceAddressInternal;

        // Данные для общения с устройством через Communication.
        private Guid _communicationReference;

        // Интерфейс, реализация методов контроллера коммуникации.
        public HartDeviceAddress DeviceAddress { get; set; }
        /// <summary>
        /// Set to true only after CheckDeviceType returns Supported, and back to false in
        /// EndStopCommunication; while it is true, every response's device status byte is forwarded
        /// to the UI.
        /// </summary>
        public bool IsConnected { get; private set; }

        protected DeviceCommunicationControllerBase(DeviceModelBase deviceModel)
        {
            // The model's network data must already exist, which DeviceModelBase.Initialize
            // ensures by creating it before the controller; the first address entry is cast to a
            // HART address, so any other address type throws.
            _deviceModel = deviceModel ?? throw new ArgumentNullException("deviceModel");

            // The device is first addressed at the polling address of the frame's network data.
            DeviceAddress = ((DeviceAddress<HartDeviceAddress>)deviceModel.NetworkData.GetAddressInfo(HartBasicInfo.ProtocolId).DeviceAddresses[0]).ProtocolSpecificDeviceAddress;
        }

        /// <summary>
        /// Identifies the device on the line after the parent channel is connected. Only
        /// Supported connects the DTM.
        /// </summary>
        protected abstract DeviceTypeCheckResult CheckDeviceType();

        /// <summary>
        /// Called after the DTM has disconnected.
        /// </summary>
        protected virtual void OnDisconnected()
        {
        }

        // The UI messages of the device DTM that tell the connection state, the last message and
        // the device status.
        protected abstract DtmEventMessage CreateUpdateConnectionStatusMessage(bool isConnected);

        protected abstract DtmEventMessage CreateUpdateLastMessage(string lastMessage, bool isError);

        protected abstract DtmEventMessage CreateUpdateDeviceStatusMessage(int deviceStatus);

        // Интерфейс, реализация методов контроллера коммуникации.
        public IAsyncResult BeginStopCommunication(ProgressCallback progress, AsyncCallback callback, object asyncState)
        {
            // The operation starts synchronously here and is returned as the IAsyncResult that
            // EndStopCommunication hands to DtmOperation.End.
            DtmOperation result = CreateAndStartStopCommunicationOperation(callback);

            return result;
        }

        // Запуск операции отключения от связи с устройством.
        private DtmOperation CreateAndStartStopCommunicationOperation(AsyncCallback callback)
        {
            DtmOperation result = new DtmOperation("Disconnect", (context) => {

                _deviceModel.DtmComponent.Logger.LogWarning(this, "Disconnect.");
                // The in-progress flag is raised before the disconnect and lowered only after the
                // connection status has gone to false, so the UI sees the whole span.
                _deviceModel.DtmComponent.Functions.SendUiFunctionEvent(new IsDisconnectionInProgressMessage(true));

                // Uses the reference stored by StartCommunication.
                HartDisconnectRequest request = new HartDisconnectRequest(_communicationReference);

                _deviceModel.DtmComponent.Logger.LogWarning(this, "Begin disconnect.");

                IAsyncResult beginDisconnect = _deviceModel.DtmComponent.ParentCommunicationChannel.Communication.BeginDisconnect(request, null, null, null);
                // The response is not inspected; the call only blocks until the channel has
                // disconnected.
                DisconnectResponse response = _deviceModel.DtmComponent.ParentCommunicationChannel.Communication.EndDisconnect(beginDisconnect);

                _deviceModel.DtmComponent.Functions.SendUiFunctionEvent(CreateUpdateConnectionStatusMessage(false));

                _deviceModel.DtmComponent.Functions.SendUiFunctionEvent(new IsDisconnectionInProgressMessage(false));
                _deviceModel.DtmComponent.Logger.LogWarning(this, "End disconnect.");

            }, callback);

            _deviceModel.DtmComponent.DtmOperation.Start(result, DtmOperationExecutionType.Synchronous);

            return result;
        }

        public void EndStopCommunication(IAsyncResult asyncResult)
        {
            _deviceModel.DtmComponent.Logger.LogWarning(this, "EndStopCommunication.");

            DtmOperation.End(asyncResult);

            // The flag is cleared here rather than inside the operation, so device status keeps
            // being forwarded until End is called.
            IsConnected = false;

            OnDisconnected();
        }

        // Интерфейс, реализация методов контроллера коммуникации.
        public void StartCommunication(ConnectMode onlineConnectMode, DeviceTypeCheckMode deviceTypeCheckMode)
        {
            DtmOperation result = new DtmOperation("Connect", (context) => {

                System.Threading.Thread.Sleep(500);

                _deviceModel.DtmComponent.Logger.LogInfo(this, "(!!!!!!!!!!!!!!!!!!!!!!!!!) Device starts connect.");

                // Set before the connect request, so the channel is already sequential when the
                // device is first addressed.
                _deviceModel.DtmComponent.ParentCommunicationChannel.UseSequentialCommunication = true;

                HartConnectRequest request = new HartConnectRequest(HartBasicInfo.ProtocolId, _deviceModel.DtmComponent.RuntimeInformation.DtmSystemTag, DeviceAddress);

                // Abort messages from the channel are ignored.
                IAsyncResult beginConnectionAsyncResult = _deviceModel.DtmComponent.ParentCommunicationChannel.Communication.BeginConnect(request, (AbortMessage abortMessage) => {

                }, null, null, null);
                ConnectResponse response = _deviceModel.DtmComponent.ParentCommunicationChannel.Communication.EndConnect(beginConnectionAsyncResult);
                // Every later SendRequest and the disconnect go through this reference.
                _communicationReference = response.CommunicationReference;

                _deviceModel.DtmComponent.Logger.LogInfo(this, "(!!!!!!!!!!!!!!!!!!!!!!!!!) Connection ok.");

                // Runs after the reference is stored, so the check can send commands; IsConnected
                // is still false, so those responses do not update the device status.
                var checkResult = CheckDeviceType();
                // The channel gets the result whether or not the device was accepted.
                _deviceModel.DtmComponent.ParentCommunicationChannel.Communication.SetDeviceTypeCheckResult(checkResult);

                // Only a fully accepted device is connected. From now on CheckResponseStatusError
                // forwards the status byte of every response to the UI.
                if (checkResult == DeviceTypeCheckResult.Supported)
                {
                    IsConnected = true;
                    _deviceModel.DtmComponent.Functions.SendUiFunctionEvent(CreateUpdateConnectionStatusMessage(true));
                }
                else
                {
                    // The DTM stays unconnected and only this error message reaches the UI.
                    SendInfoMessage("Не удалось распознать устройство. Подключите подходящее устройство и переподключите DTM.", isError: true);
                }
            });

            _deviceModel.DtmComponent.DtmOperation.Start(result, DtmOperationExecutionType.Synchronous);
        }

        // Сообщение о произошедшем событии.
        protected void SendInfoMessage(string info, bool isError = false)
        {
            _deviceModel.DtmComponent.Functions.SendUiFunctionEvent(CreateUpdateLastMessage(info, isError));
        }

        // Сообщение о получении ответа команды.
        private void SendResponseReceivedMessage(int commandNumber)
        {
            SendInfoMessage($"Получен ответ команды HART {commandNumber}.");
        }

        // Получение переменной типа float.
        protected static float GetFloat(byte[] data, int index)
        {
            // HART sends floats most significant byte first, so the four bytes are reversed for
            // BitConverter on a little-endian machine: 3F 80 00 00 gives 1.0. Fewer than four
            // bytes after index makes BitConverter throw, which inside a handler becomes an error
            // string.
            return BitConverter.ToSingle(data.Skip(index).Take(4).Reverse().ToArray(), 0);
        }

        // Получение переменной типа ushort.
        protected static ushort GetUshort(byte[] data, int index)
        {
            // Same byte reversal for two bytes: 01 02 gives 258.
            return BitConverter.ToUInt16(data.Skip(index).Take(2).Reverse().ToArray(), 0);
        }

        // Проверка статуса коммуникации.
        private string CheckResponseStatusError(HartStatus status)
        {
            if (IsConnected)
            {
                _deviceModel.DtmComponent.Functions.SendUiFunctionEvent(
                    CreateUpdateDeviceStatusMessage(status.DeviceStatus));
            }

            // Only exact values listed in CommandError fail the command; any other nonzero code,
            // such as 8, is a warning and passes. Command errors are checked first, so at most one
            // error is reported.
            if (status.CommandStatus != 0 && Enum.IsDefined(typeof(CommandError), (CommandError)(byte)status.CommandStatus))
            {
                return ((CommandError)(byte)status.CommandStatus).GetDescription() + ".";
            }

            // Only the exact listed values match, so a byte with several error bits set, such as
            // 0x82 | 0x88 = 0x8A, is not defined in the enum and passes as success.
            if (status.CommunicationStatus != 0 && Enum.IsDefined(typeof(CommunicationError), (CommunicationError)(byte)status.CommunicationStatus))
            {
                return ((CommunicationError)(byte)status.CommunicationStatus).GetDescription() + ".";
            }

            return null;
        }

        // Отправка запроса, дождаться и возврат ответа.
        private HartTransactionResponse SendRequest(HartTransactionRequest request)
        {
            FdtList<TransactionRequest> apiRequest = new FdtList<TransactionRequest>();
            apiRequest.Add(request);

            IAsyncResult asyncResult = _deviceModel.DtmComponent.ParentCommunicationChannel.Communication.BeginCommunicationRequest(apiRequest, _communicationReference, null, null, null);
            FdtList<TransactionResponse> responses = _deviceModel.DtmComponent.ParentCommunicationChannel.Communication.EndCommunicationRequest(asyncResult);

            // Anything other than exactly one HART response throws; SendRequestAndGetError does
            // not catch it, so it leaves SendRequestAndProcessResponse without a retry.
            if (responses.Count == 1 && responses[0] is HartTransactionResponse hartTransactionResponse)
            {
                // Every received response is announced to the UI, failed ones included.
                SendResponseReceivedMessage(hartTransactionResponse.CommandNumber);

                return hartTransactionResponse;
            }

            throw new FdtOperationFailedException();
        }

        // Отправка запроса, дождаться ответа, обработать ответ и возвращяет результат.
        private string SendRequestAndGetError(HartTransactionRequest request, Action<HartTransactionResponse> handler)
        {
            HartTransactionResponse response = SendRequest(request);

            // The checks run in order: command number, transport error, status byte, then the
            // handler, which therefore only sees a response that passed all three.
            if (response.CommandNumber != request.CommandNumber)
            {
                return "Номер команды не совпадает.";
            }

            if (response.ErrorInformation != null)
            {
                return response.ErrorInformation.ErrorDescriptor;
            }

            string responseStatusError = CheckResponseStatusError(response.Status);
            if (responseStatusError != null)
            {
                return responseStatusError;
            }

            try
            {
                // A handler that throws, for example on short data, turns into an error string, so
                // the request is retried like any other failure.
                handler?.Invoke(response);
            }
            catch(Exception ex)
            {
                return ex.Message;
            }

            return null;
        }

        // Вызов команды несколько раз, если получены ошибки.
        protected bool SendRequestAndProcessResponse(HartTransactionRequest request, Action<HartTransactionResponse> handler = null)
        {
            // Counts failed attempts; the loop stops after four failures, sleeping 500 ms after
            // each, the last one included, so a device that never answers correctly costs about 2
            // s plus four round trips.
            int counter = 0;
            string error;
            do
            {
                error = SendRequestAndGetError(request, handler);

                if (error != null)
                {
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
                // Only the error of the last attempt is reported.
                SendCommandError(request.CommandNumber, error);
                return false;
            }

            return true;
        }

        // Сообщение об ошибке связи с устройством.
        private void SendCommandError(int commandNumber, string error)
        {
            // For command 48 with a busy device this gives "Команда HART 48. Ошибка. Устройство
            // занято.".
            SendInfoMessage($"Команда HART {commandNumber}. Ошибка. {error}", true);
        }
    }
}
