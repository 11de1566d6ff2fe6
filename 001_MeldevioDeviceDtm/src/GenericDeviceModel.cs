/*
 * Implements a HART device model for the FDT frame. The constructor registers every UI-side and
 * DTM-side message type the model exchanges, and CreateFunctions exposes the UI functions held in
 * FunctionByIdDictionary. ProcessUiMessage routes UI requests by type to the
 * CommunicationControllerBase that OnInitialize caches, so initialization must happen before any
 * of those requests arrive. ProcessDtmMessage and ExecuteCommandFunction drive frame windows
 * through Begin/End pairs that block until the frame finishes. A produce-communication routine
 * runs on an asynchronous DtmOperation and reports progress as notification events, either one by
 * one or buffered until StopProduceCommunication flushes them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Diagnostics;
using Fdt;
using Fdt.Hart;
using Fdt.Interfaces;
using Fdt.Datatypes;
using Fdt.Dtm;
using Fdt.Dtm.Functions;
using Fdt.Dtm.Network;
using Fdt.Dtm.Network.Hart;
using Fdt.Dtm.CommonComponent.Contract;
using Fdt.Dtm.CommonComponent.Contract.DtmOperations;
using Fdt.Frame;
using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;

using Shared.Messages;
using Meldevio.Device.Dtm.Messages;
using Meldevio.Device.Dtm.Infrastructure;
using Meldevio.Device.Dtm.Infrastructure.Messages;


namespace Meldevio.Device.Dtm
{
    /// <summary>
    /// Device model with its own message routing on top of DeviceModelBase; state lives in the
    /// cached controller, the function table and the produce-communication fields further down.
    /// </summary>
    public class GenericDeviceModel : DeviceModelBase
    {
        /// <summary>
        /// Fixed user-facing texts for the three cases where device parameters can't be shown:
        /// wrong device, aborted connection and communication error.
        /// </summary>
        public const string ParametersNotAvailableWrongDevice = "The connected device is invalid (not supported by this Dtm).";
        public const string ParametersNotAvailableConnectionAborted = "The connection to device was aborted.";
        public const string ParametersNotAvailableCommunicationError = "The connected device not found because of communication errors.";

        /// <summary>
        /// Typed copy of the base CommunicationController, assigned in OnInitialize; until then it
        /// is null, so any ProcessUiMessage case that calls through it would throw
        /// NullReferenceException.
        /// </summary>
        private CommunicationControllerBase _communicationController;


        /// <summary>
        /// Each key must equal the id passed as the first UiFunction argument: CreateFunctions
        /// reads entry 10 as the default function, and ProcessDtmMessage searches the built
        /// function list for id 201. Removing key 10 makes CreateFunctions throw
        /// KeyNotFoundException. The dictionary is public and mutable, but edits reach the frame
        /// only through CreateFunctions or UpdateFunctions.
        /// </summary>
        public Dictionary<int, UiFunction> FunctionByIdDictionary { get; } = new Dictionary<int, UiFunction>
        {
            // FUNCTION_ID_OpenDtmUi:
            [10] = new UiFunction(10, "Открыть окно ПИ-001", true, false),

            [201] = new UiFunction(201, "Выбрать адрес опроса", true, false),
        };


        /// <summary>
        /// Registers every message type the model sends or accepts. Each request type handled in
        /// ProcessUiMessage has its request and response registered here, so a new switch case
        /// there needs matching entries in this list.
        /// </summary>
        public GenericDeviceModel()
        {
            AddKnownUiMessageType(typeof(PrimaryVariableUpdateMessage));
            AddKnownUiMessageType(typeof(ProduceCommunicationNotificationMessage));
            AddKnownUiMessageType(typeof(ReadDataSynchronouslyRequestMessage));
            AddKnownUiMessageType(typeof(ReadDataSynchronouslyResponseMessage));
            AddKnownUiMessageType(typeof(ReadDataSynchronouslyEventMessage));

            AddKnownUiMessageType(typeof(ReadTagRequestMessage));
            AddKnownUiMessageType(typeof(ReadTagResponseMessage));

            AddKnownUiMessageType(typeof(SimpleUploadSimulationRequestMessage));
            AddKnownUiMessageType(typeof(SimpleUploadSimulationResponseMessage));
            AddKnownUiMessageType(typeof(SimpleUploadSimulationEventMessage));

            AddKnownUiMessageType(typeof(StartProduceCommunicationRequestMessage));
            AddKnownUiMessageType(typeof(StartProduceCommunicationResponseMessage));
            AddKnownUiMessageType(typeof(StopProduceCommunicationRequestMessage));
            AddKnownUiMessageType(typeof(StopProduceCommunicationResponseMessage));

            AddKnownUiMessageType(typeof(Tmt82MeasuredValuesUpdateMessage));

            AddKnownUiMessageType(typeof(WriteTagRequestMessage));
            AddKnownUiMessageType(typeof(WriteTagResponseMessage));

            // Only the four types added through AddKnownDtmMessageType are DTM-side; all the
            // others are UI-side. SetDeviceAddressRequestMessage is DTM-side, which matches its
            // handling in ProcessDtmMessage rather than ProcessUiMessage.
            AddKnownDtmMessageType(typeof(GoOnlineRequestMessage));
            AddKnownDtmMessageType(typeof(GoOnlineResponseMessage));

            // Shared messages:
            AddKnownDtmMessageType(typeof(SetDeviceAddressRequestMessage));
            AddKnownDtmMessageType(typeof(SetDeviceAddressResponseMessage));

            // Meldevio messages:
            AddKnownUiMessageType(typeof(UpdateConnectionStatusMessage));

            AddKnownUiMessageType(typeof(UpdateDeviceInfoMessage));
            AddKnownUiMessageType(typeof(UpdateAdditionalDeviceInfoMessage));

            AddKnownUiMessageType(typeof(ReadDeviceInfoRequestMessage));
            AddKnownUiMessageType(typeof(ReadDeviceInfoResponseMessage));
            AddKnownUiMessageType(typeof(ReadAdditionalDeviceInfoRequestMessage));
            AddKnownUiMessageType(typeof(ReadAdditionalDeviceInfoResponseMessage));
            AddKnownUiMessageType(typeof(UpdateIsAdditionalDeviceInfoLoadingMessage));
            AddKnownUiMessageType(typeof(UpdateIsDeviceInfoLoadingMessage));

            AddKnownUiMessageType(typeof(WriteAdditionalDeviceInfoRequestMessage));
            AddKnownUiMessageType(typeof(WriteAdditionalDeviceInfoResponseMessage));

            AddKnownUiMessageType(typeof(UpdateLastMessage));

            AddKnownUiMessageType(typeof(ReadMeasureRequestMessage));
            AddKnownUiMessageType(typeof(ReadMeasureResponseMessage));
            AddKnownUiMessageType(typeof(ReadMeasureSettingsRequestMessage));
            AddKnownUiMessageType(typeof(ReadMeasureSettingsResponseMessage));
            AddKnownUiMessageType(typeof(WriteMeasureSettingsRequestMessage));
            AddKnownUiMessageType(typeof(WriteMeasureSettingsResponseMessage));

            AddKnownUiMessageType(typeof(ChangeColdJunctionStateRequestMessage));
            AddKnownUiMessageType(typeof(ChangeColdJunctionStateResponseMessage));

            AddKnownUiMessageType(typeof(ReadSensorSettingsRequestMessage));
            AddKnownUiMessageType(typeof(ReadSensorSettingsResponseMessage));
            AddKnownUiMessageType(typeof(WriteSensorSettingsRequestMessage));
            AddKnownUiMessageType(typeof(WriteSensorSettingsResponseMessage));
            AddKnownUiMessageType(typeof(SetCurrentLoopValueRequestMessage));
            AddKnownUiMessageType(typeof(SetCurrentLoopValueResponseMessage));

            AddKnownUiMessageType(typeof(ReadAlarmLevelSettingsRequestMessage));
            AddKnownUiMessageType(typeof(ReadAlarmLevelSettingsResponseMessage));
            AddKnownUiMessageType(typeof(WriteAlarmLevelSettingsRequestMessage));
            AddKnownUiMessageType(typeof(WriteAlarmLevelSettingsResponseMessage));
            AddKnownUiMessageType(typeof(WriteAssemblyNumberRequestMessage));
            AddKnownUiMessageType(typeof(WriteAssemblyNumberResponseMessage));

            AddKnownUiMessageType(typeof(ChangePollingAddressRequestMessage));
            AddKnownUiMessageType(typeof(ChangePollingAddressResponseMessage));
            AddKnownUiMessageType(typeof(PollingAddressChangedMessage));
            AddKnownUiMessageType(typeof(WritePollingAddressRequestMessage));
            AddKnownUiMessageType(typeof(WritePollingAddressResponseMessage));

            AddKnownUiMessageType(typeof(ReadAdditionalDeviceStatusRequestMessage));
            AddKnownUiMessageType(typeof(ReadAdditionalDeviceStatusResponseMessage));
            AddKnownUiMessageType(typeof(UpdateDeviceStatusMessage));
            AddKnownUiMessageType(typeof(ReadPeakDetectorRequestMessage));
            AddKnownUiMessageType(typeof(ReadPeakDetectorResponseMessage));
            AddKnownUiMessageType(typeof(ResetPeakDetectorRequestMessage));
            AddKnownUiMessageType(typeof(ResetPeakDetectorResponseMessage));
            AddKnownUiMessageType(typeof(RebootDeviceRequestMessage));
            AddKnownUiMessageType(typeof(RebootDeviceResponseMessage));
            AddKnownUiMessageType(typeof(ResetDeviceToFactoryRequestMessage));
            AddKnownUiMessageType(typeof(ResetDeviceToFactoryResponseMessage));
            AddKnownUiMessageType(typeof(ReadWriteProtectionRequestMessage));
            AddKnownUiMessageType(typeof(ReadWriteProtectionResponseMessage));
            
            AddKnownUiMessageType(typeof(WritePasswordRequestMessage));
            AddKnownUiMessageType(typeof(WritePasswordResponseMessage));

            AddKnownUiMessageType(typeof(ReadColdJunctionStateRequestMessage));
            AddKnownUiMessageType(typeof(ReadColdJunctionStateResponseMessage));

            AddKnownUiMessageType(typeof(ReadRawPvRequestMessage));
            AddKnownUiMessageType(typeof(ReadRawPvResponseMessage));
            AddKnownUiMessageType(typeof(AdjustMeasurementRequestMessage));
            AddKnownUiMessageType(typeof(AdjustMeasurementResponseMessage));
            AddKnownUiMessageType(typeof(ResetMeasurmentsAdjustmentRequestMessage));
            AddKnownUiMessageType(typeof(ResetMeasurmentsAdjustmentResponseMessage));

            AddKnownUiMessageType(typeof(CheckIsConnectedRequestMessage));
            AddKnownUiMessageType(typeof(CheckIsConnectedResponseMessage));
            AddKnownUiMessageType(typeof(SetPvSimulationValueRequestMessage));
            AddKnownUiMessageType(typeof(SetPvSimulationValueResponseMessage));

            AddKnownUiMessageType(typeof(ReadKvdFunctionParametersRequestMessage));
            AddKnownUiMessageType(typeof(ReadKvdFunctionParametersResponseMessage));
            AddKnownUiMessageType(typeof(WriteKvdFunctionParametersRequestMessage));
            AddKnownUiMessageType(typeof(WriteKvdFunctionParametersResponseMessage));

            AddKnownUiMessageType(typeof(GetPollingAddressRangeRequestMessage));
            AddKnownUiMessageType(typeof(GetPollingAddressRangeResponseMessage));
            
            AddKnownUiMessageType(typeof(ChangeDeviceAddressRequestMessage));
            AddKnownUiMessageType(typeof(ChangeDeviceAddressResponseMessage));
        }


        /// <summary>
        /// No online-operation implementation and no child communication channel is supplied; both
        /// properties return null on every read.
        /// </summary>
        public override IOnlineOperation OnlineOperations => null;

        public override Fdt.Dtm.CommonComponent.Contract.Topology.ChildCommunicationChannel ChildCommunicationChannel => null;

        /// <summary>
        /// A fresh four-element array of known function ids is built on each read.
        /// </summary>
        protected override IEnumerable<int> OnlineFunctions
        {
            get
            {
                return new[] { KnownFunctions.ObserveFunction.Id, KnownFunctions.ProduceCommunicationFunction.Id, KnownFunctions.SyncTransactionFunction.Id, KnownFunctions.OnlineParameters.Id };
            }
        }


        /// <summary>
        /// The instance created here is the one OnInitialize casts back to
        /// CommunicationControllerBase; returning another type would make that cast throw
        /// InvalidCastException.
        /// </summary>
        protected override ICommunicationController CreateCommunicationController() { return new CommunicationControllerBase(this); }

        /// <summary>
        /// Only caches the typed controller; neither the dataset state nor the child topology is
        /// looked at.
        /// </summary>
        protected override void OnInitialize(DatasetState datasetState, FdtList<ChangedTopologyNodes> newChildTopology)
        {
            _communicationController = (CommunicationControllerBase) CommunicationController;
        }

        /// <summary>
        /// Copies every dictionary value into the list in the dictionary's enumeration order. The
        /// default function id comes from entry 10, so with the table as shown the default is
        /// function 10.
        /// </summary>
        protected override FunctionInfo CreateFunctions()
        {
            FdtList<FunctionItem> functionItems = new FdtList<FunctionItem>();

            foreach (var pair in FunctionByIdDictionary)
                functionItems.Add(pair.Value);

            var functionInfo = new FunctionInfo
            {
                FunctionItems = functionItems,
                DefaultFunctionId = FunctionByIdDictionary[10].FunctionId,
            };

            return functionInfo;
        }

        /// <summary>
        /// Both registration overrides only forward to the base class, so the registration
        /// behaviour is entirely the base's.
        /// </summary>
        public override void RegisterUserInterface(int functionId, Guid invokeId)
        {
            base.RegisterUserInterface(functionId, invokeId);
        }

        public override void UnregisterUserInterface(Guid invokeId)
        {
            base.UnregisterUserInterface(invokeId);
        }

        /// <summary>
        /// Matches the request by runtime type. Most cases hand the request's payload to one
        /// controller method and return that method's response unchanged; for example,
        /// ReadMeasureRequestMessage yields _communicationController.ReadMeasure(). A few cases are
        /// answered here without the controller.
        /// </summary>
        protected override DtmResponseMessage ProcessUiMessage(DtmRequestMessage requestMessage, ProgressCallback<FdtList<DtmResponseMessage>> progressCallback, DtmOperationContext asyncOperationContext, DtmOperationCancellationToken cancellationToken)
        {
            // Stays null for any request type without a case below, so such requests get a null
            // response.
            DtmResponseMessage responseMessage = null;
            
            switch (requestMessage)
            {
                case ReadDeviceInfoRequestMessage readDeviceInfoMessage:
                    responseMessage = _communicationController.ReadDeviceInfo();
                    break;
                
                case ReadAdditionalDeviceInfoRequestMessage readAdditionalDeviceInfoMsg:
                    responseMessage = _communicationController.ReadAdditionalDeviceInfo();
                    break;

                case WriteAdditionalDeviceInfoRequestMessage writeAdditionalDeviceInfoMsg:
                    responseMessage = _communicationController.WriteAdditionalDeviceInfo(writeAdditionalDeviceInfoMsg.AdditionalDeviceInfo);
                    break;

                case ReadMeasureRequestMessage readMeasureMsg:
                    responseMessage = _communicationController.ReadMeasure();
                    break;

                case ReadMeasureSettingsRequestMessage readMeasureSettingsMsg:
                    responseMessage = _communicationController.ReadMeasureSettings();
                    break;

                case WriteMeasureSettingsRequestMessage writeMeasureSettingsMsg:
                    responseMessage = _communicationController.WriteMeasureSettings(writeMeasureSettingsMsg.MeasureSettings);
                    break;

                // Only the Enable flag of the request is passed on; the controller builds the
                // response.
                case ChangeColdJunctionStateRequestMessage msg:
                    responseMessage = _communicationController.ChangeColdJunctionState(msg.Enable);
                    break;

                case ReadSensorSettingsRequestMessage readSensorSettingsMsg:
                    responseMessage = _communicationController.ReadSensorSettings();
                    break;

                case WriteSensorSettingsRequestMessage writeMsg:
                    responseMessage = _communicationController.WriteSensorSettings(writeMsg.SensorSettings);
                    break;

                case SetCurrentLoopValueRequestMessage setCurrentLoopValueMsg:
                    responseMessage = _communicationController.SetCurrentLoopValue(setCurrentLoopValueMsg.CurrentLoopValue);
                    break;

                case ReadAlarmLevelSettingsRequestMessage readAlarmLevelSettingsMsg:
                    responseMessage = _communicationController.ReadAlarmLevelSettings();
                    break;

                case WriteAlarmLevelSettingsRequestMessage writeMsg:
                    responseMessage = _communicationController.WriteAlarmLevelSettings(writeMsg.AlarmLevelSettings);
                    break;

                case WriteAssemblyNumberRequestMessage writeAssemblyNumber:
                    responseMessage = _communicationController.WriteAssemblyNumber(writeAssemblyNumber.AssemblyNumber);
                    break;

                // Answered at once with an empty response and without any device traffic; the
                // device write itself happens through WritePollingAddressRequestMessage.
                case ChangePollingAddressRequestMessage changePollingAddressMsg:
                    responseMessage = new ChangePollingAddressResponseMessage();
                    break;

                case WritePollingAddressRequestMessage writePollingAddressMsg:
                    responseMessage = _communicationController.WritePollingAddress(writePollingAddressMsg.PollingAddress);
                     break;

                case ReadAdditionalDeviceStatusRequestMessage readAdditionalDeviceStatusMessage:
                    responseMessage = _communicationController.ReadAdditionalDeviceStatus();
                    break;

                case ReadPeakDetectorRequestMessage readPeakDetectorMessage:
                    responseMessage = _communicationController.ReadPeakDetector();
                    break;

                case ResetPeakDetectorRequestMessage resetPeakDetectorMessage:
                    responseMessage = _communicationController.ResetPeakDetector();
                    break;

                case RebootDeviceRequestMessage rebootDeviceMessage:
                    responseMessage = _communicationController.RebootDevice();
                    break;

                case ResetDeviceToFactoryRequestMessage resetDeviceToFactoryMessage:
                    responseMessage = _communicationController.ResetDeviceToFactory();
                    break;

                case ReadWriteProtectionRequestMessage readWriteProtectionMessage:
                    responseMessage = _communicationController.ReadWriteProtection();
                    break;

                case WritePasswordRequestMessage writePasswordMsg:
                    responseMessage = _communicationController.WritePassword(writePasswordMsg.Password);
                    break;

                case ReadColdJunctionStateRequestMessage readColdJunctionStateMsg:
                    responseMessage = _communicationController.ReadColdJunctionState();
                    break;

                case ReadRawPvRequestMessage readRawPvMsg:
                    responseMessage = _communicationController.ReadRawPv();
                    break;

                case AdjustMeasurementRequestMessage adjustMeasurementMessage:
                    // The adjustment type, the raw reading and the reference (Etalon) value are
                    // passed through unchanged, in that order.
                    responseMessage = _communicationController.AdjustMeasurement(adjustMeasurementMessage.AdjustmentType, adjustMeasurementMessage.Raw, adjustMeasurementMessage.Etalon);
                    break;

                case ResetMeasurmentsAdjustmentRequestMessage resetMeasurmentsAdjustmentMessage:
                    responseMessage = _communicationController.ResetMeasurmentsAdjustment();
                    break;

                // Answered from the controller's IsConnected property rather than by a controller
                // method that builds a response.
                case CheckIsConnectedRequestMessage checkIsConnectedMessage:
                    responseMessage = new CheckIsConnectedResponseMessage(_communicationController.IsConnected);
                    break;

                case SetPvSimulationValueRequestMessage setPvSimulationValueMessage:
                    // Passes both the enable flag and the PV value; the controller decides how to
                    // use the value when simulation is off.
                    responseMessage = _communicationController.SetPvSimulationValue(setPvSimulationValueMessage.EnableSimulation, setPvSimulationValueMessage.PvValue);
                    break;

                case ReadKvdFunctionParametersRequestMessage readKvdFunctionParametersMsg:
                    responseMessage = _communicationController.ReadKvdFunctionParameters();
                    break;

                case WriteKvdFunctionParametersRequestMessage writeKvdFunctionParametersMsg:
                    responseMessage = _communicationController.WriteKvdFunctionParameters(writeKvdFunctionParametersMsg.KvdFunctionParameters);
                    break;

                // Reads the HART network data and uses only its first item. An empty item list
                // throws ArgumentOutOfRangeException, and an item of another type makes the cast
                // throw InvalidCastException.
                case GetPollingAddressRangeRequestMessage getPollingAddressRangeMessage:
                {
                    NetworkDataInfo networkInfo = NetworkData.GetNetworkDataInfo(HartBasicInfo.ProtocolId);
                    NetworkData<HartNetworkData> hartNetworkData = 
                        (NetworkData<HartNetworkData>)networkInfo.NetworkDataItems[0];
                    
                    responseMessage = new GetPollingAddressRangeResponseMessage(hartNetworkData.ProtocolSpecificNetworkData.PollingAddressRange.Value);
                    break;
                }
                
                // Edits the short address of the first HART device address and writes the whole
                // address info back to NetworkData. It then gives the controller the same
                // protocol-specific address object, so both hold the new value. For example,
                // Address 5 sets ShortAddress to 5 in both places.
                case ChangeDeviceAddressRequestMessage changeDeviceAddressRequestMessage:
                {
                    AddressInfo addressInfo = NetworkData.GetAddressInfo(HartBasicInfo.ProtocolId);
                    var hartDeviceAddress =
                        (DeviceAddress<HartDeviceAddress>) addressInfo.DeviceAddresses[0];
                    hartDeviceAddress.ProtocolSpecificDeviceAddress.ShortAddress = changeDeviceAddressRequestMessage.Address;
                    NetworkData.SetAddressInfo(addressInfo);

                    // This is the same object cached in _communicationController; the cast here
                    // reaches it through the base property.
                    var ctrl = (CommunicationControllerBase) CommunicationController;
                    ctrl.DeviceAddress = hartDeviceAddress.ProtocolSpecificDeviceAddress;

                    responseMessage = new ChangeDeviceAddressResponseMessage();
                    break;
                }
            }

            return responseMessage;
        }

        /// <summary>
        /// Handles only SetDeviceAddressRequestMessage and returns null for any other type.
        /// </summary>
        protected override DtmResponseMessage ProcessDtmMessage(DtmRequestMessage requestMessage, ProgressCallback<FdtList<DtmResponseMessage>> progressCallback, DtmOperationContext asyncOperationContext, DtmOperationCancellationToken cancellationToken)
        {
            switch (requestMessage)
            {
                case SetDeviceAddressRequestMessage setDeviceAddressMessage:
                {
                    // Finds function 201 in the list the frame currently holds. First throws
                    // InvalidOperationException if it is missing, for example after entry 201 is
                    // removed from the dictionary and UpdateFunctions runs. Cast is lazy, so only
                    // items up to the match are cast.
                    UiFunction uiFunction =
                        Functions.FunctionItems.Cast<UiFunction>()
                            .Where(item => item.FunctionId == 201).First();
                    IAsyncResult asyncResult =
                        DtmComponent.FrameApplication.FrameUi.BeginOpenDtmUiModal(uiFunction, null, null);
                    // End blocks until the modal window is closed, so the empty response is sent
                    // only after the user has finished with the address dialog.
                    DtmComponent.FrameApplication.FrameUi.EndOpenDtmUiModal(asyncResult);

                    return new SetDeviceAddressResponseMessage();
                }

                default:
                    return null;
            }
        }

        /// <summary>
        /// Handles three command ids, each synchronously through a Begin/End pair on the frame UI.
        /// Any other id throws. A warning is logged on every entry, before the id is checked.
        /// </summary>
        protected override FunctionResult ExecuteCommandFunction(int functionId, IEnumerable<FunctionArgument> parameters, Action<string, int> progress, DtmOperationContext context, DtmOperationCancellationToken cancellationToken)
        {
            Logger.LogWarning(this, "ExecuteCommandFunction entry.");

            if (functionId == KnownFunctions.OpenGuiModelessFunction.Id)
            {
                // Opens the modeless demo UI function; EndOpenDtmUi waits for the frame to finish
                // the open call before success is returned.
                UiFunction uiFunction = KnownDemoFunctions.WfcDemoModelessFunction.CreateNewUiFunction(true, true);
                IAsyncResult asyncResult = DtmComponent.FrameApplication
                                                        .FrameUi
                                                        .BeginOpenDtmUi(uiFunction, null, null);
                DtmComponent.FrameApplication.FrameUi.EndOpenDtmUi(asyncResult);

                return new FunctionResult();
            }
            else if (functionId == KnownFunctions.OpenGuiModalFunction.Id)
            {
                // Same pattern as above, but modal: EndOpenDtmUiModal returns only once the modal
                // window has gone.
                UiFunction uiFunction = KnownDemoFunctions.WfcDemoModalFunction.CreateNewUiFunction(true, true);
                IAsyncResult asyncResult = DtmComponent.FrameApplication
                                                        .FrameUi
                                                        .BeginOpenDtmUiModal(uiFunction, null, null);
                DtmComponent.FrameApplication.FrameUi.EndOpenDtmUiModal(asyncResult);

                return new FunctionResult();
            }
            else if (functionId == KnownFunctions.CloseGuiCommandFunction.Id)
            {
                // Closes each running UI invocation in turn and waits for each close to finish
                // before starting the next. With no running invocations nothing is closed and the
                // result is still success.
                Guid[] runningInvokeIds = GetRunningFunctionInvokeIds();
                foreach (var invokeId in runningInvokeIds)
                {
                    IAsyncResult asyncResult = DtmComponent.FrameApplication
                                                            .FrameUi
                                                            .BeginCloseDtmUi(new InvokeId(invokeId), null, null);
                    DtmComponent.FrameApplication.FrameUi.EndCloseDtmUi(asyncResult);
                }

                return new FunctionResult();
            }

            // For an id matching none of the three, the id is put into the message; id 42, for
            // instance, gives "The command function id=42 is unknown."
            throw new FdtInvalidDataObjectException($"The command function id={functionId} is unknown.");
        }

        /// <summary>
        /// Returns null for every function id.
        /// </summary>
        protected override FunctionResult ExecuteStaticFunction(int functionId, IEnumerable<FunctionArgument> parameters, Action<string, int> progress, DtmOperationContext context, DtmOperationCancellationToken cancellationToken)
        {
            return null;
        }

        /// <summary>
        /// Stops any produce-communication run first, cancelling and waiting for it and flushing
        /// cached notifications, and only then releases the base, so the background operation and
        /// its events don't run on against a released component.
        /// </summary>
        protected override void Release(bool deleteInstance)
        {
            StopProduceCommunication();
            base.Release(deleteInstance);
        }

        /// <summary>
        /// Rebuilds the function list from FunctionByIdDictionary and pushes it to the frame.
        /// Lookups such as the one for id 201 see changes only after this call.
        /// </summary>
        public void UpdateFunctions()
        {
            this.DtmComponent.Functions.SetFunctions(CreateFunctions());
        }

        #region ProduceComminication

        /// <summary>
        /// The current run, whether still running or finished but not yet disposed; null when no
        /// run exists. StopProduceCommunication is the only place that clears it.
        /// </summary>
        private DtmOperation _ProduceCommunicationOperation = null;
        /// <summary>
        /// Option copied from the start message: whether a failed request should stop further
        /// requests.
        /// </summary>
        private bool _StopProduceRequestsOnCommunicationError = false;
        /// <summary>
        /// Set by the response callback on an error when the option above is on. Both loops test it
        /// before each packet and each request.
        /// </summary>
        private bool _StopProduceRequestsOnCommunicationErrorRequested = false;
        /// <summary>
        /// When true, notification text is collected in _Notifications and delivered as one event
        /// on stop instead of one event per notification.
        /// </summary>
        private bool _CacheNotifications = false;

        /// <summary>
        /// Guards _Notifications, which the operation thread and StopProduceCommunication both
        /// touch.
        /// </summary>
        private readonly object _NotificationsSyncObj = new object();
        private StringBuilder _Notifications = new StringBuilder();

        /// <summary>
        /// In caching mode these ensure that at most one error event and one finish event are sent
        /// per run; StopProduceCommunication resets both.
        /// </summary>
        private bool _ErrorOccuredSent = false;
        private bool _FinishProduceCommunicationSent = false;

        /// <summary>
        /// Expects no run in progress. The check is a Debug.Assert, so it applies only in debug
        /// builds. Returns as soon as the operation has been started, while the run continues in
        /// the background.
        /// </summary>
        protected DtmResponseMessage ProcessStartProduceCommunicationRequestMessage(StartProduceCommunicationRequestMessage message)
        {
            Debug.Assert(this._ProduceCommunicationOperation == null, "Unexpected StartProduceCommunicationRequestMessage is received.");

            // Copies the settings into locals, which the operation delegate below captures.
            int packetCount = message.PacketCount;
            int packetSize = message.PacketSize;
            int requestDelay = message.RequestDelay;
            int packetDelay = message.PacketDelay;
            bool waitPacketRequests = message.WaitPacketRequests;
            this._StopProduceRequestsOnCommunicationError = message.StopProduceRequestsOnCommunicationError;
            // Clears any stop request left over from an earlier run, so a new run doesn't stop at
            // once.
            this._StopProduceRequestsOnCommunicationErrorRequested = false;
            this._CacheNotifications = message.CacheNotifications;

            // In caching mode one immediate event tells the UI that a run has started, because the
            // rest of the text stays in the buffer until stop.
            if (this._CacheNotifications)
            {
                DtmComponent.Functions.SendUiFunctionEvent(new ProduceCommunicationNotificationMessage("Producing communication in progress. Please wait...\n", false, false));
            }

            // One inner list per produced packet, filled by the loop and scanned afterwards for
            // the statistics; declared outside the delegate and captured by it.
            List<List<CommunicationRequestStatistic>> packets = new List<List<CommunicationRequestStatistic>>();

            // Runs packetCount packets of packetSize requests each. For example, 3 packets of 4
            // requests with RequestDelay 10 create 12 request records, with at least 10ms of sleep
            // after each, so at least 120ms in total.
            _ProduceCommunicationOperation = new DtmOperation("GenericDeviceModel.ProduceCommunication", (op, cancellationToken) =>
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("Start producing communication...");
                sb.AppendLine();
                sb.AppendFormat("\t{0} requests in packet ({1}ms delay between packets)", packetSize, packetDelay);
                sb.AppendLine();
                sb.AppendLine();
                SendProduceCommunicationNotification(sb.ToString());

                Stopwatch stw = Stopwatch.StartNew();
                // Both cancellation and the error-stop flag are checked before each packet, and
                // again before each request inside it, so a stop takes effect at the next request.
                for (int packet = 1; packet <= packetCount && !cancellationToken.IsCancellationRequested && !_StopProduceRequestsOnCommunicationErrorRequested; ++packet)
                {
                    sb = new StringBuilder();
                    sb.AppendFormat("[{0:HH:mm:ss.fff}] Produce Packet #{1}...", DateTime.Now, packet);
                    sb.AppendLine();
                    SendProduceCommunicationNotification(sb.ToString());

                    List<CommunicationRequestStatistic> packetRequests = new List<CommunicationRequestStatistic>();
                    packets.Add(packetRequests);

                    for (int request = 1; request <= packetSize && !cancellationToken.IsCancellationRequested && !_StopProduceRequestsOnCommunicationErrorRequested; ++request)
                    {
                        sb = new StringBuilder();
                        sb.AppendFormat("[{0:HH:mm:ss.fff}] --> Request #{1}.{2}", DateTime.Now, packet, request);
                        sb.AppendLine();
                        SendProduceCommunicationNotification(sb.ToString());

                        // Each record gets its packet and request number, which are used later to
                        // label the matching response line.
                        CommunicationRequestStatistic requestInfo = new CommunicationRequestStatistic(packet, request);
                        packetRequests.Add(requestInfo);

                        // A zero or negative delay skips the sleep entirely.
                        if (requestDelay > 0)
                        {
                            Thread.Sleep(requestDelay);
                        }
                    }

                    // When set, every request of this packet is waited for before the packet delay
                    // and the next packet.
                    if (waitPacketRequests)
                    {
                        sb = new StringBuilder();
                        sb.AppendLine();
                        sb.AppendFormat("[{0:HH:mm:ss.fff}] Wait for requests of packet #{1}...", DateTime.Now, packet);
                        sb.AppendLine();
                        sb.AppendLine();
                        SendProduceCommunicationNotification(sb.ToString());

                        foreach (var request in packetRequests)
                        {
                            request.Wait();
                        }
                    }

                    // No delay after the last packet: with 3 packets and PacketDelay 500, the run
                    // sleeps twice, 1000ms in total. The stop checks are repeated here so a
                    // cancelled run doesn't sleep first.
                    if (packetDelay > 0 && packet < packetCount && !cancellationToken.IsCancellationRequested && !_StopProduceRequestsOnCommunicationErrorRequested)
                    {
                        sb = new StringBuilder();
                        sb.AppendFormat("[{0:HH:mm:ss.fff}] Wait {1}ms before producing of next packet...", DateTime.Now, packetDelay);
                        sb.AppendLine();
                        sb.AppendLine();
                        SendProduceCommunicationNotification(sb.ToString());

                        Thread.Sleep(packetDelay);
                    }
                }

                sb = new StringBuilder();
                sb.AppendFormat("[{0:HH:mm:ss.fff}] Wait until all produced requests are finished...", DateTime.Now);
                sb.AppendLine();
                sb.AppendLine();
                SendProduceCommunicationNotification(sb.ToString());

                // requestCount counts every record created, while processedRequestCount counts
                // only records whose ProcessTime is above zero.
                int requestCount = 0;
                int processedRequestCount = 0;
                foreach (var packetRequests in packets)
                {
                    foreach (var request in packetRequests)
                    {
                        request.Wait();

                        if (request.ProcessTime > 0)
                            ++processedRequestCount;

                        ++requestCount;
                    }
                }

                stw.Stop();
                long totalProcessTime = stw.ElapsedMilliseconds;
                // The stopwatch spans the whole run, sleeps included, and not the sum of
                // per-request times. For example, 2500ms over 10 processed requests gives 250;
                // with no processed requests the average is 0, which avoids dividing by zero.
                int avgProcessTime = processedRequestCount > 0 ? (int)(totalProcessTime / processedRequestCount) : 0;

                sb = new StringBuilder();
                sb.Append("Statistic:");
                sb.AppendLine();
                sb.AppendFormat("\tTotal {0} requests in {1} packets", requestCount, packets.Count);
                sb.AppendLine();
                sb.Append("\tTotal requests process time ");
                // Under one second the time is printed in milliseconds, such as "850ms"; otherwise
                // the TimeSpan default format is used, such as "00:00:02.5000000".
                if (totalProcessTime < 1000)
                {
                    sb.AppendFormat("{0}ms", stw.ElapsedMilliseconds);
                }
                else
                {
                    sb.AppendFormat("{0}", stw.Elapsed);
                }
                sb.AppendLine();
                sb.AppendFormat("\tAVG request process time {0}ms", avgProcessTime);
                sb.AppendLine();
                sb.Append("Stop producing communication.");
                sb.AppendLine();
                sb.AppendLine();
                // Marks the run as finished; in caching mode this also triggers the single finish
                // event.
                SendProduceCommunicationNotification(sb.ToString(), false, true);
            });

            // Asynchronous start: this method returns its response while the delegate runs
            // elsewhere, so the loop's notifications arrive after the start response.
            DtmComponent.DtmOperation.Start(_ProduceCommunicationOperation, DtmOperationExecutionType.Asynchronous);

            return new StartProduceCommunicationResponseMessage();
        }

        /// <summary>
        /// Builds one response line per completed request, for example "&lt;-- Response #2.3.
        /// Request processed in 40ms.". On an error it adds the error text and raises the stop flag
        /// only if the run was started with StopProduceRequestsOnCommunicationError on.
        /// </summary>
        private void OnProduceCommunicationRequestCallback(CommunicationRequestStatistic request)
        {
            StringBuilder notification = new StringBuilder();

            notification.AppendFormat("[{0:HH:mm:ss.fff}] <-- Response #{1}.{2}. Request processed in {3}ms.",
                    DateTime.Now, request.PacketNumber, request.RequestNumber, request.ProcessTime);
            notification.AppendLine();

            if (request.IsErrorOccured)
            {
                notification.AppendFormat("\t\tError: {0}", request.ErrorMessage);
                notification.AppendLine();

                // Copies the option rather than setting true, so errors never stop a run whose
                // option is off.
                this._StopProduceRequestsOnCommunicationErrorRequested = this._StopProduceRequestsOnCommunicationError;
            }

            // The error flag travels with the notification, which in caching mode decides whether
            // an event is sent at all.
            SendProduceCommunicationNotification(notification.ToString(), request.IsErrorOccured);
        }

        protected DtmResponseMessage ProcessStopProduceCommunicationRequestMessage(StopProduceCommunicationRequestMessage message)
        {
            StopProduceCommunication();
            return new StopProduceCommunicationResponseMessage();
        }

        /// <summary>
        /// Does nothing when no run exists. Otherwise it cancels an unfinished run and waits for
        /// it, ignoring any exception Wait throws, then disposes it and clears the field, so a
        /// later start passes the Debug.Assert.
        /// </summary>
        private void StopProduceCommunication()
        {
            if (this._ProduceCommunicationOperation != null)
            {
                if (!_ProduceCommunicationOperation.IsCompleted)
                {
                    _ProduceCommunicationOperation.Cancel();
                    try { _ProduceCommunicationOperation.Wait(); } catch { }
                }
                _ProduceCommunicationOperation.Dispose();
                _ProduceCommunicationOperation = null;

                // This is the only place the buffer is delivered, so in caching mode the log
                // reaches the UI only when the run is stopped, explicitly or through Release.
                if (_CacheNotifications)
                {
                    ProduceCommunicationNotificationMessage messageToSend;
                    // The buffer is swapped and the flags are reset together under the lock, so
                    // text appended meanwhile goes to the new buffer and the next run starts with
                    // clear flags.
                    lock (_NotificationsSyncObj)
                    {
                        messageToSend = new ProduceCommunicationNotificationMessage(_Notifications.ToString(), false, false);
                        this._Notifications = new StringBuilder();
                        this._ErrorOccuredSent = false;
                        this._FinishProduceCommunicationSent = false;
                    }
                    // Sent after leaving the lock, so the lock isn't held during the send.
                    DtmComponent.Functions.SendUiFunctionEvent(messageToSend);

                }
            }
        }

        /// <summary>
        /// Without caching, every call sends one event carrying its text and flags. With caching,
        /// the text is appended to the buffer and an event is sent without text, only for the first
        /// error, the first finish, or an error and finish together; all other calls return without
        /// sending.
        /// </summary>
        private void SendProduceCommunicationNotification(string notification, bool errorOccured = false, bool finishProduceCommunication = false)
        {
            if (_CacheNotifications)
            {
                lock (_NotificationsSyncObj)
                {
                    _Notifications.Append(notification);
                }
                // From here on the caching path sends a null text, so any event that follows
                // carries only the flags.
                notification = null;

                // Example: a first error sends (null, true, false); a second error returns
                // silently; the final finish call sends (null, false, true) once. An error and
                // finish together always send and set both flags.
                if (errorOccured && finishProduceCommunication)
                {
                    _ErrorOccuredSent = true;
                    _FinishProduceCommunicationSent = true;
                }
                else if (errorOccured && !_ErrorOccuredSent)
                {
                    _ErrorOccuredSent = true;
                }
                else if (finishProduceCommunication && !_FinishProduceCommunicationSent)
                {
                    _FinishProduceCommunicationSent = true;
                }
                else
                {
                    return;
                }
            }

            ProduceCommunicationNotificationMessage uiMessage = new ProduceCommunicationNotificationMessage(notification, errorOccured, finishProduceCommunication);
            DtmComponent.Functions.SendUiFunctionEvent(uiMessage);
        }

        /// <summary>
        /// Adds a marker, set off by blank lines, to the produce-communication stream; in caching
        /// mode it only goes into the buffer.
        /// </summary>
        internal void SendProduceCommunicationNotificationOnBeginDisconnectRequest()
        {
            StringBuilder message = new StringBuilder();
            message.AppendLine();
            message.AppendLine();
            message.AppendFormat("[{0:HH:mm:ss.fff}] ### Call BeginDisconnect...", DateTime.Now);
            message.AppendLine();
            message.AppendLine();

            SendProduceCommunicationNotification(message.ToString());
        }

        /// <summary>
        /// Same as the marker above, for the end of the disconnect call.
        /// </summary>
        internal void SendProduceCommunicationNotificationOnEndDisconnectRequest()
        {
            StringBuilder message = new StringBuilder();
            message.AppendLine();
            message.AppendLine();
            message.AppendFormat("[{0:HH:mm:ss.fff}] ### EndDisconnect is called.", DateTime.Now);
            message.AppendLine();
            message.AppendLine();

            SendProduceCommunicationNotification(message.ToString());
        }
        #endregion

        /// <summary>
        /// Builds a response with a null argument whatever the request holds.
        /// </summary>
        internal ReadTagResponseMessage ProcessReadTag(ReadTagRequestMessage requestMessage)
        {
            ReadTagResponseMessage responseMessage = new ReadTagResponseMessage(null);
            return responseMessage;
        }

        /// <summary>
        /// Like ProcessReadTag: builds a response with a null argument regardless of the request.
        /// </summary>
        internal WriteTagResponseMessage ProcessWriteTag(WriteTagRequestMessage requestMessage)
        {
            WriteTagResponseMessage responseMessage = new WriteTagResponseMessage(null);
            return responseMessage;
        }
    }
}
