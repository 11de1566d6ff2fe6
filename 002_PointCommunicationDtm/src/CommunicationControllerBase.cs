/*
 * Owns the serial port that every child HART transaction goes through. StartCommunication connects
 * the parent channel, then opens the port named by ComPortName at 1200 baud with odd parity, and
 * reports the state to the UI. Send must come after a successful connect. It writes a frame with
 * RTS raised and polls for the reply. StopCommunication disconnects the parent, closes the port
 * and reports the disconnection.
 */
namespace PointCommunication.Dtm
{
    using System;
    using System.IO.Ports;
    using System.Linq;
    using System.Windows;

    using Fdt.Communication;
    using Fdt.Dtm.CommonComponent.Contract;
    using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;
    using Fdt.Dtm.ConnectionPoint;
    using Fdt.Dtm.Network.Hart;
    using PointCommunication.Dtm.Infrastructure;

    internal sealed class CommunicationControllerBase : CommunicationControllerWithChannels
    {
        private readonly IDtmComponent _dtmComponent;

        /// <summary>
        /// Created by StartCommunication and set to null again by StopCommunication after closing
        /// it.
        /// </summary>
        private SerialPort _port;

        /// <summary>
        /// Set from the UI through DeviceModel and read only when connecting, so a change takes
        /// effect on the next connect.
        /// </summary>
        public string ComPortName { get; set; }

        public bool IsConnected { get; private set; }

        public CommunicationControllerBase(IDtmComponent dtmComponent, DeviceModel deviceModel)
            : base(dtmComponent, deviceModel)
        {
            _dtmComponent = dtmComponent ?? throw new ArgumentNullException(nameof(dtmComponent));
        }

        protected override void StartCommunication(Fdt.Dtm.ConnectMode onlineConnectMode, Fdt.Dtm.DeviceTypeCheckMode deviceTypeCheckMode)
        {
            var connectOperation = new DtmOperation("Connect", context =>
            {
                _dtmComponent.Logger.LogInfo(this, "(!!!!!!!!!!!!!!!!!!!!!!!!!) PointCommunication starts connect.");

                var connectOp = _dtmComponent.ParentCommunicationChannel.Communication.BeginConnect(null, abortMessage => { });
                _dtmComponent.ParentCommunicationChannel.Communication.EndConnect(connectOp);

                // With no port name, or if the port fails to open, the operation ends after a
                // message box and IsConnected stays false.
                if (string.IsNullOrEmpty(ComPortName))
                {
                    _dtmComponent.FrameApplication.FrameUi.ShowMessageBox("COM порт не выбран. Выберите другой COM порт и переподключите DTM.", "Ошибка", MessageBoxButton.OK);
                    return;
                }

                _port = new SerialPort { PortName = ComPortName, BaudRate = 1200, Parity = Parity.Odd };
                try
                {
                    _port.Open();
                }
                catch (Exception)
                {
                    _dtmComponent.FrameApplication.FrameUi.ShowMessageBox("Не удалось открыть COM порт. Выберите другой COM порт и переподключите DTM.", "Ошибка", MessageBoxButton.OK);
                    return;
                }
                IsConnected = true;
                DtmComponent.Functions.SendUiFunctionEvent(new Messages.UpdateConnectionStatusMessage(true));
            });
            _dtmComponent.DtmOperation.Start(connectOperation);
        }

        public byte[] Send(byte[] bytes)
        {
            var bytesCount = 256;
            var response = new byte[bytesCount];
            // Drops stale input so that bytes left from earlier traffic are not taken as this
            // reply.
            if (_port.BytesToRead > 0)
            {
                _port.DiscardInBuffer();
            }

            _port.RtsEnable = true;
            _port.Write(bytes, 0, bytes.Length);
            DtmComponent.Logger.LogWarning(this, "Request: " + BitConverter.ToString(bytes) + ".");
            // Keeps RTS high for about 10 ms per byte plus 50 ms, roughly the time to send at 1200
            // baud. A 13-byte frame holds RTS for 180 ms.
            System.Threading.Thread.Sleep(bytes.Length * 10 + 50);
            _port.RtsEnable = false;
          
            var offset = 0;

            var attemptCount = 0;
            // Waits up to ten rounds of 250 ms, about 2.5 s in total, for the first bytes to
            // arrive.
            do
            {
                System.Threading.Thread.Sleep(250);
                // Keeps reading while bytes arrive, pausing 100 ms between reads, until the line
                // goes quiet or 256 bytes fill the buffer.
                while (_port.BytesToRead > 0 && offset < response.Length)
                {
                    offset += _port.Read(response, offset, Math.Min(_port.BytesToRead, response.Length - offset));
                    System.Threading.Thread.Sleep(100);
                }
                if (offset > 0)
                {
                    break;
                }
                attemptCount++;
            }
            while (attemptCount < 10);

            // Null means nothing arrived at all, and ChildCommunicationBase reports that as
            // NoReply.
            if (offset == 0)
            {
                return null;
            }
            // Trims the 256-byte buffer down to the bytes actually received.
            var responseBytes = response.Take(offset).ToArray();
            DtmComponent.Logger.LogWarning(this, "Response: " + BitConverter.ToString(responseBytes) + ".");
            return responseBytes;
        }

        protected override void StopCommunication(Fdt.ProgressCallback progress, Action finishStopCommunication)
        {
            var disconnectOperation = new DtmOperation("Disconnect", context =>
            {
                var disconnectOp = _dtmComponent.ParentCommunicationChannel.Communication.BeginDisconnect(null);
                _dtmComponent.ParentCommunicationChannel.Communication.EndDisconnect(disconnectOp);

                if (_port != null && _port.IsOpen)
                {
                    _port.Close();
                    _port = null;
                }
                // The stop callback runs before IsConnected is cleared and before the UI is
                // notified.
                finishStopCommunication();
                IsConnected = false;
                DtmComponent.Functions.SendUiFunctionEvent(new Messages.UpdateConnectionStatusMessage(false));
            });
            _dtmComponent.DtmOperation.Start(disconnectOperation);
        }

        protected override void ParentChannelAbortCallback(AbortMessage abortMessage)
        {
            // Any abort from the parent channel turns into a failed operation.
            throw new Fdt.FdtOperationFailedException("AbortCallback is not supported by CommDTM.");
        }
    }
}
