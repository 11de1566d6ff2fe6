/*
 * Runs the WPF user interface that lets the user pick the serial port the DTM uses to talk to the
 * device. On load it asks the DTM whether it is connected; while disconnected and the view is
 * open, it repeatedly refreshes the list of local COM ports on the view model. Connection-status
 * events from the DTM update the view model and restart scanning on disconnect, and the port
 * command sends the chosen port to the DTM. The DTM operations run on other threads and share
 * `_viewModel` and `_isViewOpened`. `CreateUserInterface` must run before `ControlLoaded` or any
 * event, because these dereference `_viewModel`.
 */
using System;
using System.IO.Ports;
using System.Linq;
using System.Windows;
using Fdt;
using Fdt.Dtm;
using Fdt.Dtm.CommonComponent.Contract.Configuration;
using Fdt.Dtm.CommonComponent.Contract.DtmOperations;
using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;
using Fdt.Deployment;
using PointCommunication.Dtm.Messages;


namespace PointCommunication.Dtm.UserInterface.PointCommunicationUi
{
    [DtmUserInterfaceFunction(200)]
    [DtmUserInterfaceFunctionControl(UiControlType.Wpf)]
    public class PointCommunicationFunction : UiFunctionBase
    {
        /// <summary>
        /// Created in `CreateUserInterface` and stays null until then; every operation below reads
        /// or writes it.
        /// </summary>
        private PointCommunicationViewModel _viewModel;
        /// <summary>
        /// Set in ControlLoaded and cleared in Close. Rescans, event-driven or repeated, start only
        /// while this is true.
        /// </summary>
        private bool _isViewOpened = false;

        /// <summary>
        /// Called after the Engineering Tool loaded the control.
        /// </summary>
        public override void ControlLoaded()
        {
            // Set before the status check is started, so any scan that check begins can repeat.
            _isViewOpened = true;

            var operation = new DtmOperation(
                "CheckPointCommunicationConnectionStatus",
                (context, cancellation) =>
                {
                    var requests = new FdtList<DtmRequestMessage>
                    {
                        new CheckConnectionStatusRequestMessage()
                    };

                    // `EndSendMessages` blocks this operation until the DTM answers; no callback
                    // or state is passed.
                    var asyncResult = _dtmUiMessaging.BeginSendMessages(requests, null, null, null);
                    var responses = _dtmUiMessaging.EndSendMessages(asyncResult);

                    // Only a single response of the expected type is acted on; any other answer
                    // leaves `IsConnected` unchanged and starts no scan.
                    if (responses.Count == 1 &&
                        responses[0] is CheckConnectionStatusResponseMessage response)
                    {
                        _viewModel.IsConnected = response.IsConnected;

                        // When connected no scan starts; a later disconnection arrives through
                        // `ProcessDtmEvents`.
                        if (!response.IsConnected)
                        {
                            ScanComPorts();
                        }
                    }
                });

            // Run asynchronously so the blocking message exchange does not hold up
            // `ControlLoaded`.
            _uiComponent.DtmOperation.Start(operation, DtmOperationExecutionType.Asynchronous);
        }

        protected override object CreateUserInterface()
        {
            // The view model receives this function so its command can call back into
            // `ChangeComPort`.
            _viewModel = new PointCommunicationViewModel(this);
            var control = new PointCommunicationView()
            {
                DataContext = _viewModel,
            };

            return control;
        }

        /// <summary>
        /// Сканирование доступных COM портов
        /// </summary>
        private void ScanComPorts()
        {
            // Each run refreshes the port list, waits 1000 ms, then starts a new run if still
            // disconnected and the view is open. The list is thus refreshed about once per second
            // until IsConnected becomes true or the view is closed; ControlLoaded starts it again.
            var operation = new DtmOperation(
                "ScanComPorts",
                (context, cancellation) =>
                {
                    // Assigning a new list, rather than changing the old one, is what raises
                    // `PropertyChanged` for the binding.
                    _viewModel.AvailableComPorts = SerialPort.GetPortNames().ToList();
                    System.Threading.Thread.Sleep(1000);

                    // Both conditions are checked after the sleep, so closing the view or
                    // connecting within that second ends the chain.
                    if (!_viewModel.IsConnected && _isViewOpened)
                    {
                        ScanComPorts();
                    }
                }
            );

            _uiComponent.DtmOperation.Start(operation, DtmOperationExecutionType.Asynchronous);
        }

        /// <summary>
        /// "Установить COM порт" - установка COM порта в DTM сервисе
        /// </summary>
        public void ChangeComPort()
        {
            var operation = new DtmOperation(
                nameof(ChangeComPort),
                context =>
                {
                    // A null or empty selection shows a warning and sends nothing to the DTM.
                    if (string.IsNullOrEmpty(_viewModel.SelectedComPort))
                    {
                        _uiComponent.FrameUi.ShowMessageBox("COM порт не выбран. Необходимо выбрать COM порт!", "Внимание", MessageBoxButton.OK);
                        return;
                    }

                    FdtList<DtmRequestMessage> requests = new FdtList<DtmRequestMessage>
                    {
                        new ChangeComPortRequestMessage(_viewModel.SelectedComPort)
                    };

                    var asyncResult = _dtmUiMessaging.BeginSendMessages(requests, null, null, null);
                    // The response is ignored; the confirmation below appears only after the DTM
                    // has answered.
                    _dtmUiMessaging.EndSendMessages(asyncResult);

                    _uiComponent.FrameUi.ShowMessageBox($"Выбран COM порт '{_viewModel.SelectedComPort}'!", "Информация", MessageBoxButton.OK);
                });

            // `_dtmOperation` is the same controller as `_uiComponent.DtmOperation`, both taken
            // from the component in `BeginInitialize`.
            _dtmOperation.Start(operation, DtmOperationExecutionType.Asynchronous);
        }

        protected override void Close()
        {
            // Only clears the flag; a scan already sleeping finishes its current pass and then
            // does not start another.
            _isViewOpened = false;
        }

        /// <summary>
        /// Invoked on the GUI thread through the base class event handler, one batch of messages at
        /// a time.
        /// </summary>
        protected override void ProcessDtmEvents(FdtList<DtmEventMessage> eventMessages)
        {
            foreach (var message in eventMessages)
            {
                switch (message)
                {
                    case UpdateConnectionStatusMessage updateConnectionStatusMessage:
                    {
                        _viewModel.IsConnected = updateConnectionStatusMessage.IsConnected;
                        // For example, a status of false while the view is open starts a new scan
                        // chain.
                        if (!_viewModel.IsConnected && _isViewOpened)
                        {
                            ScanComPorts();
                        }
                        break;
                    }

                    default:
                    {
                        // Any other event type throws, and the remaining messages of the batch are
                        // not processed.
                        throw new InvalidOperationException();
                    }
                }
            }
        }
    }
}
