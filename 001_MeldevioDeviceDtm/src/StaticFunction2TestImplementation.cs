/*
 * Static function that checks a HART device on the parent channel. Initialize stores the operation
 * controller and the channel; BeginExecute then runs connect, one command 48 transaction and
 * disconnect inside an operation started synchronously. The outcome is one result parameter
 * holding the status flag text, which stays CommunicationError unless the device replied without
 * error and with all-zero data. Exceptions at each stage are caught rather than thrown, so the
 * caller sees only that status text.
 */
using System;
using Fdt;
using Fdt.Communication;
using Fdt.Dtm;
using Fdt.Dtm.CommonComponent.Contract;
using Fdt.Dtm.CommonComponent.Contract.Configuration;
using Fdt.Dtm.CommonComponent.Contract.DtmOperations;
using Fdt.Dtm.CommonComponent.Contract.Topology;
using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;
using Fdt.Dtm.Functions;
using Fdt.Dtm.Network;
using Fdt.Exceptions;
using Fdt.Dtm.Network.Hart.Commands.Common;
using Fdt.Communication.Hart;
using Fdt.Datatypes.Hart;
using Fdt.Dtm.Network.Hart;
using Shared.Infrastructure;


namespace Meldevio.Device.Dtm
{
    [DtmStaticFunctionProvider]
    public class StaticFunction2TestImplementation : IDtmStaticFunction2
    {
        private Guid _staticFunction2Tag;
        /// <summary>
        /// This field and the channel are set only by Initialize, which must run before
        /// BeginExecute or BeginRelease; otherwise those calls dereference null.
        /// </summary>
        private IDtmOperationController _dtmOperationController;
        private IParentCommunicationChannel _parentCommunicationChannel;
        private AddressInfo _deviceAddresses;

        #region IDtmStaticFunction2 Members

        /// <summary>
        /// Returns the operation object itself as the IAsyncResult, and EndExecute later yields its
        /// FunctionResult.
        /// </summary>
        public System.IAsyncResult BeginExecute(int functionId, FdtList<FunctionArgument> parameters, ProgressCallback progress, AsyncCallback callback, object asyncState)
        {
            DtmOperation<FunctionResult> operation = new DtmOperation<FunctionResult>("Execute Static Function 2", ( context, cancelToken ) =>
            {
                // Accepts only the demo static function id; any other id throws
                // FdtInvalidValueException inside the operation.
                if (functionId != Meldevio.Device.Dtm.Infrastructure.KnownDemoFunctions.DemoStaticFunction.Id)
                    throw new FdtInvalidValueException(string.Format("Function IDs other than {0} not yet supported", Device.Dtm.Infrastructure.KnownDemoFunctions.DemoStaticFunction.Id));

                string errorMsg = null;
                // Starts pessimistic: the status is CommunicationError and is raised to NoError
                // only after a clean reply.
                Fdt.Datatypes.Hart.DeviceStatus result = new Fdt.Datatypes.Hart.DeviceStatus(StatusFlag.CommunicationError);

                bool deviceOk = false;
                bool connected = false;
                Guid commRef = Guid.Empty;

                // Addresses the device by polling address 0 with a fixed short tag, a fixed long
                // tag and a default long address.
                var deviceAddress = new HartDeviceAddress(0, "SHORTTAG", "Long Tag", HartDeviceAddress.AddressingModeSelection.PollingAddress, new HartLongAddress());
                ConnectRequest connectRequest = new HartConnectRequest(Fdt.Hart.HartBasicInfo.ProtocolId, Guid.Empty, deviceAddress);

                try
                {
                    // Begin and End are called back to back, so the connect blocks this operation
                    // until the channel answers. A throw here leaves connected false and skips
                    // both the transaction and the disconnect.
                    var connectAsyncResult = _parentCommunicationChannel.Communication.BeginConnect(connectRequest, x => { }, progress, null, null);
                    var connectResponse = _parentCommunicationChannel.Communication.EndConnect(connectAsyncResult);
                    // This reference identifies the connection for the transaction request and for
                    // the disconnect.
                    commRef = connectResponse.CommunicationReference;
                    connected = true;
                }
                catch (Exception ex)
                {
                    errorMsg = "Exception in Connect: " + ex.ToString();
                }

                if (errorMsg == null)
                {
                    FdtList<TransactionRequest> requests = new FdtList<TransactionRequest>();
                    // Sends a single request for HART command 48, whose communication data is
                    // built from the same device address.
                    requests.Add(new HartTransactionRequest(48) { CommunicationData = Methods.CreateCommunicationData(5, true, deviceAddress, 48) });
                    try
                    {
                        var commsyncAsyncResult = _parentCommunicationChannel.Communication.BeginCommunicationRequest(requests, commRef, null, null, null);
                        var commSyncResponse = _parentCommunicationChannel.Communication.EndCommunicationRequest(commsyncAsyncResult);
                        // The device counts as OK only when the transaction reports no error (a
                        // reply without error information has none) and every byte of the reply
                        // data is zero.
                        if ((((HartTransactionResponse)commSyncResponse[0]).ErrorInformation?.Error ?? CommunicationErrors.NoError) == CommunicationErrors.NoError)
                        {
                            deviceOk = true;
                            // For example, reply data 00 00 00 keeps the flag set, while 00 01 00
                            // clears it.
                            Array.ForEach(((HartTransactionResponse)commSyncResponse[0]).CommunicationData, x => { if(x != 0) deviceOk = false; });
                        }
                        if (deviceOk)
                            result.StatusFlag = StatusFlag.NoError;
                    }
                    catch (Exception ex)
                    {
                        // A failed transaction leaves the status at CommunicationError.
                        errorMsg = "Exception in Communication: " + ex.ToString();
                    }
                }
                
                // Disconnect is skipped only after a connect failure; a communication failure still
                // releases the connection.
                if (connected)
                {
                    try
                    {
                        var disconnectAsyncResult = _parentCommunicationChannel.Communication.BeginDisconnect(new HartDisconnectRequest(commRef), progress, null, null);
                        _parentCommunicationChannel.Communication.EndDisconnect(disconnectAsyncResult);
                    }
                    catch (Exception ex)
                    {
                        // A disconnect failure overwrites any earlier message but does not change
                        // the status already decided.
                        errorMsg = "Exception in Disconnect: " + ex.ToString();
                    }

                }
                
                

                FunctionResult functionResult = new FunctionResult();
                functionResult.ResultParameters = new FdtList<FunctionArgument>();
                // Result parameter 1 holds the status object's ToString text, which is the
                // function's only output.
                functionResult.ResultParameters.Add(new FunctionArgument(1, result.ToString()));
                
                return functionResult;

            }, callback, asyncState);

            // Starts the operation synchronously through the controller, then returns it as the
            // handle for EndExecute or CancelExecute.
            _dtmOperationController.Start(operation, DtmOperationExecutionType.Synchronous);

            return operation;

        }

        

        public void CancelExecute(System.IAsyncResult asyncResult)
        {
            DtmOperation.Cancel(asyncResult);
        }

        public FunctionResult EndExecute(System.IAsyncResult asyncResult)
        {
            return DtmOperation<FunctionResult>.End(asyncResult);
        }

        public System.IAsyncResult BeginRelease(ProgressCallback progress, AsyncCallback callback, object asyncState)
        {
            // Release has nothing to free, so the body is empty; it still runs through the
            // controller so that EndRelease can complete it.
            DtmOperation operation = new DtmOperation("Release Static Function 2", context =>
            {
            }, callback, asyncState);

            _dtmOperationController.Start(operation, DtmOperationExecutionType.Synchronous);

            return operation;
        }

        public void EndRelease(System.IAsyncResult asyncResult)
        {
            DtmOperation.End(asyncResult);
        }

        /// <summary>
        /// Keeps the controller and channel that every later operation depends on, plus the tag and
        /// the device addresses; the root path, logger and network data items are not kept.
        /// </summary>
        public void Initialize(Guid staticFunction2Tag, string dtmRootPath, IDtmLogger dtmLogger, IDtmOperationController dtmOperationController, IParentCommunicationChannel parentCommunicationChannel, AddressInfo deviceAddresses, FdtList<NetworkDataItem> networkDataItems)
        {
            _staticFunction2Tag = staticFunction2Tag;
            _dtmOperationController = dtmOperationController;
            _parentCommunicationChannel = parentCommunicationChannel;
            _deviceAddresses = deviceAddresses;
        }

        /// <summary>
        /// Takes no action on the diagnostic information.
        /// </summary>
        public void PossibleDeadlockDetected(DtmDiagnosticInformation diagnosticInformation)
        {

        }

        #endregion

    }
}
