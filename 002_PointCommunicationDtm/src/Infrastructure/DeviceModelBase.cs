/*
 * Acts as the device model of a DTM. It implements several FDT interfaces itself and hands itself
 * out as the user-interface connector, command function, DTM message connector and ports. Its
 * asynchronous Begin calls wrap work in DtmOperation objects started through
 * DtmComponent.DtmOperation, and the matching End calls collect the result and dispose the
 * operation. Initialize must run first: it assigns DtmComponent, which the logger, the function
 * list and dataset access all read, then builds the communication controller, prepares the demo
 * dataset, calls the derived OnInitialize, and publishes the function list with online functions
 * disabled. UI requests go first to the demo handlers and then to the connect and disconnect
 * handlers, and responses keep the request order. Demo values persist as DataContract-serialized
 * bytes under the instance-data key "DemoDataset".
 */
namespace PointCommunication.Dtm.Infrastructure
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Threading;

    using Fdt;
    using Fdt.Communication;
    using Fdt.Communication.Hart;
    using Fdt.Dtm;
    using Fdt.Dtm.AccessControl;
    using Fdt.Dtm.CommonComponent.Contract;
    using Fdt.Dtm.CommonComponent.Contract.Configuration;
    using Fdt.Dtm.CommonComponent.Contract.DtmOperations;
    using Fdt.Dtm.CommonComponent.Contract.Topology;
    using Fdt.Dtm.CommonComponent.Contract.UserInterface;
    using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;
    using Fdt.Dtm.CommonComponent.Infrastructure.Topology.Dtm;
    using Fdt.Dtm.DataAccess;
    using Fdt.Dtm.Functions;
    using Fdt.Dtm.IO;
    using Fdt.Dtm.Network;
    using Fdt.Dtm.Network.Hart;
    using Fdt.Dtm.ProcessImage;
    using Fdt.Frame;
    using Fdt.Frame.Storage;
    using Fdt.Frame.Ui;
    using Fdt.Hart;

    using PointCommunication.Dtm.Infrastructure.DataTypes;
    using PointCommunication.Dtm.Infrastructure.Messages;

    using ConnectRequestMessage = PointCommunication.Dtm.Infrastructure.Messages.ConnectRequestMessage;

    /// <summary>
    /// Implementation of the DeviceModel.
    /// </summary>
    public abstract partial class DeviceModelBase : IDeviceModel, IUserInterfaceConnector, ICommandFunction, IDtmMessageConnector, IStaticFunction, IPorts
    {
        #region Constants

        /// <summary>
        /// Localizable text for "Initializing Device Model..." progress message. 
        /// </summary>
        private const string InitializingDeviceModelProgressMessage = "Initializing Device Model...";

        /// <summary>
        /// Localizable text for "Parameters are available only if the DTM is online." because of "No connection".
        /// </summary>
        public const string ParametersNotAvailableNoConnection = "Parameters are available only if the DTM is online.";
      
        #endregion

        #region Fields

        /// <summary>
        /// The message types known by the DTM user interface.
        /// </summary>
        private readonly List<Type> _KnownUiMessageTypes;

        /// <summary>
        /// The message types known by the DTM message connector.
        /// </summary>
        private readonly List<Type> _KnownDtmMessageTypes;

        /// <summary>
        /// The collection of relevant command functions, affix set in the derived class.
        /// </summary>
        private FunctionInfo _Functions = null;

        /// <summary>
        /// Collection of running function ids by invoke id.
        /// </summary>
        private readonly Dictionary<Guid, int> _RunningFunctions = new Dictionary<Guid, int>();

        /// <summary>
        /// False (not allowed) if a connection exists and a function (e.g. Settings) is running which would be affected by disconnect.
        /// </summary>
        private bool _UseOfOnlineFunctionAllowed = false;

        /// <summary>
        /// Error message sent to the DTM UI when the use of the connection is not allowed.
        /// </summary>
        private string _UseOfOnlineFunctionAllowedErrorMessage = String.Empty;

        /// <summary>
        /// Created in the constructor with this model as its owner and exposed as NetworkData.
        /// CreateDemoDataset reads the HART network data info from it and raises its
        /// address-info-changed event.
        /// </summary>
        private readonly NetworkDataContainer _NetworkDataContainer;
        /// <summary>
        /// Assigned in Initialize rather than in the constructor, so InstanceData returns null
        /// until Initialize has run.
        /// </summary>
        private IInstanceData _InstanceDataDummy;
        /// <summary>
        /// Assigned in Initialize next to the instance data dummy, so DeviceData also returns null
        /// before Initialize.
        /// </summary>
        private IDeviceData _DeviceDataDummy;
        /// <summary>
        /// These three dummies are built in the constructor and never replaced, so Reporting,
        /// HardwareInformation and ChildDtmEvents are usable before Initialize; the first two
        /// receive this model.
        /// </summary>
        private readonly IReporting _ReportingDummy;
        private readonly IHardwareInformation _HardwareInformationDummy;
        private readonly IChildDtmEvents _ChildDtmEventsDummy;

        /// <summary>
        /// Written into every newly created demo dataset and compared after loading one; a loaded
        /// dataset holding another value makes Initialize fail with FdtOperationFailedException.
        /// </summary>
        private const int DemoConstVariableValue = 345;

        /// <summary>
        /// Keeps the most recent frame progress operation, so that a new ShowFrameProgress request
        /// can cancel one that is still running and the frame's cancel callback can reach it.
        /// </summary>
        private DtmOperation _FrameProgressOperation;

        #endregion

        #region Abstract members

        public abstract IOnlineOperation OnlineOperations { get; }

        public abstract ChildCommunicationChannel ChildCommunicationChannel { get; }

        /// <summary>
        /// Ids of the functions which need a connection to the device.
        /// </summary>
        protected abstract IEnumerable<int> OnlineFunctions { get; }

        /// <summary>
        /// Called once from Initialize, before the dataset is processed. The connect, disconnect
        /// and IsCommunicationAllowed code casts the result to CommunicationController, so any
        /// other implementation makes those paths throw InvalidCastException.
        /// </summary>
        protected abstract ICommunicationController CreateCommunicationController();

        /// <summary>
        /// Runs at the 50 percent step, after the demo dataset has been created or loaded and
        /// before CreateFunctions, so Functions is still null while this runs.
        /// </summary>
        protected abstract void OnInitialize(DatasetState datasetState, FdtList<ChangedTopologyNodes> newChildTopology);

        /// <summary>
        /// Runs at the 90 percent step. Its result goes through the Functions setter, which
        /// publishes it to DtmComponent.Functions, and is then republished with its online items
        /// disabled.
        /// </summary>
        protected abstract FunctionInfo CreateFunctions();

        /// <summary>
        /// Receives only the function ids that ExecuteDemoCommandFunction does not claim. A null
        /// result makes the command operation fail with FdtInvalidDataObjectException.
        /// </summary>
        protected abstract FunctionResult ExecuteCommandFunction(int functionId, IEnumerable<FunctionArgument> parameters, Action<string, int> progress, DtmOperationContext context, DtmOperationCancellationToken cancellationToken);

        /// <summary>
        /// Receives only the ids that ExecuteDemoStaticFunction does not claim; a null result fails
        /// the operation in the same way as for command functions.
        /// </summary>
        protected abstract FunctionResult ExecuteStaticFunction(int functionId, IEnumerable<FunctionArgument> parameters, Action<string, int> progress, DtmOperationContext context, DtmOperationCancellationToken cancellationToken);

        #endregion

        #region Construction
        
        /// <summary>
        /// Registers only UI message types. The DTM message type list stays empty unless a derived
        /// class calls AddKnownDtmMessageType. DtmComponent is still null here, so nothing in the
        /// constructor may log or touch the component.
        /// </summary>
        protected DeviceModelBase()
        {
            _NetworkDataContainer = new NetworkDataContainer(this);
            _ReportingDummy = new ReportingDummy(this);
            _HardwareInformationDummy = new HardwareInformationDummy(this);
            _ChildDtmEventsDummy = new ChildDtmEventsDummy();

            // Both lists are handed out by reference through the two KnownMessageTypes properties,
            // so later additions appear there too.
            _KnownUiMessageTypes = new List<Type>();
            _KnownDtmMessageTypes = new List<Type>();

            // Registration order has no effect on handling, which is decided by the type checks in
            // ProcessDemoUiMessage and ProcessUiMessage. A type listed here that neither handler
            // matches yields a null response.
            AddKnownUiMessageType(typeof(ConnectRequestMessage));
            AddKnownUiMessageType(typeof(ConnectResponseMessage));
            AddKnownUiMessageType(typeof(CancelConnectRequestMessage));
            AddKnownUiMessageType(typeof(CancelConnectResponseMessage));
            AddKnownUiMessageType(typeof(ConnectionProgressEventMessage));
            AddKnownUiMessageType(typeof(DisconnectRequestMessage));
            AddKnownUiMessageType(typeof(DisconnectResponseMessage));
            AddKnownUiMessageType(typeof(GetDtmCategoryRequestMessage));
            AddKnownUiMessageType(typeof(GetDtmCategoryResponseMessage));
            AddKnownUiMessageType(typeof(GetDtmCategoryEventMessage));
            AddKnownUiMessageType(typeof(ReadCommunicationSettingsRequestMessage));
            AddKnownUiMessageType(typeof(ReadCommunicationSettingsResponseMessage));
            AddKnownUiMessageType(typeof(StartCustomTaskRequestMessage));
            AddKnownUiMessageType(typeof(StartCustomTaskResponseMessage));
            AddKnownUiMessageType(typeof(TriggerVariableUpdateRequestMessage));
            AddKnownUiMessageType(typeof(TriggerVariableUpdateResponseMessage));
            AddKnownUiMessageType(typeof(UseOfOnlineFunctionAllowedMessage));
            AddKnownUiMessageType(typeof(VariableUpdateMessage));
            AddKnownUiMessageType(typeof(WriteIncomingCommunicationSettingsRequestMessage));
            AddKnownUiMessageType(typeof(WriteIncomingCommunicationSettingsResponseMessage));
            AddKnownUiMessageType(typeof(WriteOutgoingCommunicationSettingsRequestMessage));
            AddKnownUiMessageType(typeof(WriteOutgoingCommunicationSettingsResponseMessage));
            AddKnownUiMessageType(typeof(WriteVariableRequestMessage));
            AddKnownUiMessageType(typeof(WriteVariableResponseMessage));
            AddKnownUiMessageType(typeof(ShowFrameMessageBoxRequestMessage));
            AddKnownUiMessageType(typeof(ShowFrameMessageBoxResponseMessage));
            AddKnownUiMessageType(typeof(ShowFrameProgressRequestMessage));
            AddKnownUiMessageType(typeof(ShowFrameProgressResponseMessage));
            AddKnownUiMessageType(typeof(GetChildNodesRequestMessage));
            AddKnownUiMessageType(typeof(GetChildNodesResponseMessage));
            AddKnownUiMessageType(typeof(OpenDynamicFunctionRequestMessage));
            AddKnownUiMessageType(typeof(OpenDynamicFunctionResponseMessage));
        }

        #endregion

        #region Methods

        /// <summary>
        /// Runs the set-up steps in a fixed order and reports progress at 0, 5, 50, 90 and 100
        /// percent. Each step depends on the one before it: the controller exists before the
        /// dataset is handled, the dataset before OnInitialize, and the functions are created last.
        /// progressCallback is called without a null check, so it must be supplied.
        /// </summary>
        public void Initialize(IDtmComponent dtmComponent, DatasetState datasetState, FdtList<ChangedTopologyNodes> newChildTopology, ProgressCallback progressCallback)
        {
            // Checked before anything else, because Logger, the Functions setter and all dataset
            // access read DtmComponent.
            if (dtmComponent == null) throw new ArgumentNullException("dtmComponent");

            DtmComponent = dtmComponent;
            // The data dummies start their operations through the component, so they are created
            // once it is assigned.
            _InstanceDataDummy = new InstanceDataDummy(DtmComponent);
            _DeviceDataDummy = new DeviceDataDummy(DtmComponent);
            // Logging is only possible from here on, because Logger reads DtmComponent.Logger.
            Logger.LogInfo(this, "Device model initialization started.");

            progressCallback(new ProgressInfo(0) { Message = InitializingDeviceModelProgressMessage }, null);

            // Must be assigned before ProcessDemoDataset and before any connect or disconnect
            // message arrives, since those paths read it.
            CommunicationController = CreateCommunicationController();;

            Logger.LogInfo(this, "Process DTM dataset. DatasetState='{0}'.", datasetState);
            progressCallback(new ProgressInfo(5) { Message = InitializingDeviceModelProgressMessage }, null);
            // For a default instance this writes the dataset FormatId and saves a fresh demo
            // dataset. For a reading DTM it loads and checks the stored one. Any other unhandled
            // state throws and aborts Initialize.
            ProcessDemoDataset(datasetState);

            Logger.LogInfo(this, "Device model custom initialization...");
            progressCallback(new ProgressInfo(50) { Message = InitializingDeviceModelProgressMessage }, null);
            // The derived initialization sees a DemoDataset that is already created or loaded in
            // the default-instance and reading states.
            OnInitialize(datasetState, newChildTopology);

            Logger.LogInfo(this, "Device model functions initialization...");
            progressCallback(new ProgressInfo(90) { Message = InitializingDeviceModelProgressMessage }, null);
            // The setter publishes the new list to DtmComponent.Functions at once.
            Functions = CreateFunctions();
            // Leaves the online items disabled and sets the online-use state to false with the "no
            // connection" text. The UI event is only sent if a function is already registered.
            DisableOnlineFunctions();

            progressCallback(new ProgressInfo(100) { Message = InitializingDeviceModelProgressMessage }, null);
            Logger.LogInfo(this, "Device model is successfully initialized.");
        }

        /// <summary>
        /// Starts asynchronous operation to release DTM resources in "CommissionControl" and "Running" states.
        /// </summary>
        /// <remarks>
        /// This method is called in the following cases:
        /// - State switch from "Running" (or "CommissionControl") to "Configuring" state.
        /// - The DTM is removed from the commissioning system (as a system DTM or as a child of a device DTM).
        /// </remarks>
        public IAsyncResult BeginRelease(bool deleteInstance, ProgressCallback progress, AsyncCallback callback, object asyncState)
        {
            // The operation runs Release, which waits for every operation whose group is not
            // "Release". Starting it in the "Release" group keeps it out of its own wait, so it
            // does not wait for itself to finish.
            var operation = new DtmOperation("DeviceModel.Release", context => Release(deleteInstance), callback, asyncState);
            DtmComponent.DtmOperation.Start("Release", operation);
            return operation;
        }

        /// <summary>
        /// Waits until the <see cref="BeginRelease"/> operation is completed and re-throws exceptions with the original stack trace.
        /// </summary>
        public void EndRelease(IAsyncResult asyncResult)
        {
            // Accepts only the result of BeginRelease; any other IAsyncResult fails this cast with
            // InvalidCastException.
            var operation = (DtmOperation)asyncResult;
            try
            {
                operation.Wait();
            }
            finally
            {
                // Disposed even when Wait throws, so the same asyncResult cannot be passed here
                // twice.
                operation.Dispose();
            }
        }

        #endregion

        #region IDeviceModel

        /// <summary>
        /// Creates new instance of <see cref="IDeviceModelRoleAccess"/> to access protected methods and events via defined role.
        /// </summary>
        public IDeviceModelRoleAccess CreateDeviceModelRoleAccess(Guid roleId)
        {
            throw new NotImplementedException();
        }

        public IAsyncResult BeginCloseDeviceModelRoleAccess(Guid roleId, AsyncCallback callback, object asyncState)
        {
            throw new NotImplementedException();
        }

        public void EndCloseDeviceModelRoleAccess(IAsyncResult asyncResult)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// One object serves every role, so the connector and the command function share the
        /// running-function registry and the online-use state.
        /// </summary>
        public IUserInterfaceConnector UserInterfaceConnector { get { return this; } }

        public ICommandFunction CommandFunction { get { return this; } }

        #endregion

        #region IDtmComponent

        // Affix the property in the derived class.
        public virtual IDeviceData DeviceData
        {
            // Null before Initialize has created the device data dummy.
            get { return _DeviceDataDummy; }
        }

        // Affix the property in the derived class
        public ICommunicationController CommunicationController { get; private set; }

        /// <summary>
        /// Called if a potential deadlock has been diagnosed.
        /// </summary>
        /// <remarks>
        /// This method is called when the DTM tried to enter a synchronization context but did not succeed within a
        /// defined timeout (see <see cref="IDtmComponent.ContextTimeout"/>).
        /// </remarks>
        public void PossibleDeadlockDetected(DtmDiagnosticInformation diagnosticInformation)
        {
        }

        /// <summary>
        /// Returns the same container for the lifetime of the model.
        /// </summary>
        public INetworkData NetworkData
        {
            get { return _NetworkDataContainer; }
        }

        // Affix the property in the derived class.
        public virtual IInstanceData InstanceData
        {
            get { return _InstanceDataDummy; }
        }

        /// <summary>
        /// Process data, process image, network validation, both custom configurations and
        /// comparison all return null from this model.
        /// </summary>
        public IProcessData ProcessData
        {
            get { return null; }
        }

        public IProcessImage ProcessImage
        {
            get { return null; }
        }

        public INetworkInfoValidation NetworkInfoValidation
        {
            get { return null; }
        }

        public IDeviceCustomConfiguration DeviceCustomConfiguration
        {
            get { return null; }
        }

        public IInstanceCustomConfiguration InstanceCustomConfiguration
        {
            get { return null; }
        }

        public IComparison Comparison
        {
            get { return null; }
        }

        /// <summary>
        /// Available before Initialize because the reporting dummy is created in the constructor.
        /// </summary>
        public IReporting Reporting
        {
            get { return _ReportingDummy; }
        }

        public IHardwareInformation HardwareInformation
        {
            get { return _HardwareInformationDummy; }
        }

        #endregion

        #region IDtmComponent2

        /// <summary>
        /// The explicitly implemented IDtmMessageConnector members below are reached through this
        /// property; the public members with the same names belong to the UI connector.
        /// </summary>
        public IDtmMessageConnector DtmMessageConnector { get { return this; } }

        public IChildDtmEvents ChildDtmEvents
        {
            get { return _ChildDtmEventsDummy; }
        }

        /// <summary>
        /// Port requests are served by BeginGetPortInfo and EndGetPortInfo on this same object.
        /// </summary>
        public IPorts Ports { get { return this; } }
        #endregion

        #region IDtmMessageConnector

        /// <summary>
        /// Handles DTM messages one by one, in request order, through ProcessDtmMessage. The base
        /// version returns null for every request, so derived classes override it to answer. An
        /// exception from any message ends the whole batch.
        /// </summary>
        IAsyncResult IDtmMessageConnector.BeginProcessMessages(IEnumerable<DtmRequestMessage> requestMessages, ProgressCallback<FdtList<DtmResponseMessage>> progressCallback, AsyncCallback callback, object asyncState)
        {
            var operation = new DtmOperation<IEnumerable<DtmResponseMessage>>("DeviceModel.ProcessDtmMessages", (op, cancellationToken) =>
            {
                var responseMessages = new List<DtmResponseMessage>();

                foreach (var requestMessage in requestMessages)
                {
                    var responseMessage = ProcessDtmMessage(requestMessage, progressCallback, op, cancellationToken);
                    // Debug.Assert is only active in debug builds; in a release build a null
                    // response is added to the list unchanged.
                    Debug.Assert(responseMessage != null, "Unknown message type.");
                    responseMessages.Add(responseMessage);
                }

                return responseMessages;
            }, callback, asyncState);

            // Started without a group name, so a later Release waits for it.
            DtmComponent.DtmOperation.Start(operation);
            return operation;
        }

        void IDtmMessageConnector.CancelProcessMessages(IAsyncResult asyncResult)
        {
            if (asyncResult == null) throw new ArgumentNullException("asyncResult");

            // Only results of the DTM BeginProcessMessages or the UI BeginProcessMessages have
            // this operation type; others fail the cast.
            var operation = (DtmOperation<IEnumerable<DtmResponseMessage>>)asyncResult;
            operation.Cancel();
        }

        IEnumerable<DtmResponseMessage> IDtmMessageConnector.EndProcessMessages(IAsyncResult asyncResult)
        {
            if (asyncResult == null) throw new ArgumentNullException("asyncResult");

            var operation = (DtmOperation<IEnumerable<DtmResponseMessage>>)asyncResult;
            try
            {
                return operation.GetResult();
            }
            finally
            {
                // Disposed even when GetResult throws, so the result can be fetched only once.
                operation.Dispose();
            }
        }

        /// <summary>
        /// The explicit implementation returns the DTM list; the public KnownMessageTypes below
        /// returns the UI list.
        /// </summary>
        IEnumerable<Type> IDtmMessageConnector.KnownMessageTypes
        {
            get { return _KnownDtmMessageTypes; }
        }
        #endregion

        #region IUserInterfaceConnector

        /// <summary>
        /// Handles UI messages in request order. Each request goes to ProcessDemoUiMessage first
        /// and only falls through to ProcessUiMessage when that returns null. For example, a
        /// ConnectRequestMessage is not matched by the demo handler, so ProcessUiMessage answers
        /// it.
        /// </summary>
        public IAsyncResult BeginProcessMessages(IEnumerable<DtmRequestMessage> requestMessages, ProgressCallback<FdtList<DtmResponseMessage>> progressCallback, AsyncCallback callback, object asyncState)
        {
            var operation = new DtmOperation<IEnumerable<DtmResponseMessage>>("DeviceModel.ProcessUiMessages", (op, cancellationToken) =>
            {
                var responseMessages = new List<DtmResponseMessage>();

                foreach (var requestMessage in requestMessages)
                {
                    // Because the demo handler runs first, an override of ProcessUiMessage cannot
                    // intercept any type that the demo handler already answers.
                    var responseMessage = ProcessDemoUiMessage(requestMessage, progressCallback, cancellationToken) ?? ProcessUiMessage(requestMessage, progressCallback, op, cancellationToken);
                    Debug.Assert(responseMessage != null, "Unknown message type.");
                    responseMessages.Add(responseMessage);
                }

                return responseMessages;
            }, callback, asyncState);

            DtmComponent.DtmOperation.Start(operation);
            return operation;
        }

        /// <summary>
        /// Cancellation only signals the token; ProcessStartCustomTask checks it, while handlers
        /// that ignore the token run to completion.
        /// </summary>
        public void CancelProcessMessages(IAsyncResult asyncResult)
        {
            if (asyncResult == null) throw new ArgumentNullException("asyncResult");

            var operation = (DtmOperation<IEnumerable<DtmResponseMessage>>)asyncResult;
            operation.Cancel();
        }

        public IEnumerable<DtmResponseMessage> EndProcessMessages(IAsyncResult asyncResult)
        {
            if (asyncResult == null) throw new ArgumentNullException("asyncResult");

            var operation = (DtmOperation<IEnumerable<DtmResponseMessage>>)asyncResult;
            try
            {
                // Wrapped in try/finally so the operation is disposed whether GetResult returns or
                // throws.
                return operation.GetResult();
            }
            finally
            {
                operation.Dispose();
            }
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException when the invoke id is already registered. After
        /// adding, HasRunningFunctions is true, so the current online-use state is always pushed to
        /// the UI that has just opened.
        /// </summary>
        public virtual void RegisterUserInterface(int functionId, Guid invokeId)
        {
            _RunningFunctions.Add(invokeId, functionId);
            Logger.LogVerbose(this, "RegisterUserInterface FunctionId={0}, InvokeId={1}. RunningFunctions.Count={2}", functionId, invokeId, _RunningFunctions.Count);

            SendUseOfOnlineFunctionAllowedMessage();
        }

        /// <summary>
        /// Removing an unknown invoke id does nothing. No state message is sent on unregistering.
        /// </summary>
        public virtual void UnregisterUserInterface(Guid invokeId)
        {
            _RunningFunctions.Remove(invokeId);
            Logger.LogVerbose(this, "UnregisterUserInterface InvokeId={0}. RunningFunctions.Count={1}", invokeId, _RunningFunctions.Count);
        }

        /// <summary>
        /// Returns the live list filled by the constructor and by AddKnownUiMessageType.
        /// </summary>
        public IEnumerable<Type> KnownMessageTypes
        {
            get { return _KnownUiMessageTypes; }
        }
        #endregion

        #region ICommandFunction

        /// <summary>
        /// Runs a command function on a DtmOperation. The demo handler is tried first, and any id
        /// it does not claim goes to the derived ExecuteCommandFunction.
        /// </summary>
        IAsyncResult ICommandFunction.BeginExecute(int functionId, FdtList<FunctionArgument> parameters, ProgressCallback progress, AsyncCallback callback, object asyncState)
        {

            var operation = new DtmOperation<FunctionResult>("DeviceModel.ExecuteCommandFunction", (op, cancellationToken) =>
                {
                    // Turns (message, percent) into a ProgressInfo and passes the asyncState of
                    // the Begin call. progress is not checked, so a null progress only fails when
                    // a function reports progress.
                    Action<string, int> progressInternal = (message, percent) =>
                    {
                        var progressInfo = new ProgressInfo(percent) { Message = message };
                        progress(progressInfo, asyncState);
                    };

                    var result = ExecuteDemoCommandFunction(functionId, parameters, progressInternal, op, cancellationToken) ?? ExecuteCommandFunction(functionId, parameters, progressInternal, op, cancellationToken);
                    // Turns a null result from both handlers into an
                    // FdtInvalidDataObjectException, which ends the operation with that error.
                    if (result == null) throw new FdtInvalidDataObjectException(string.Format("The command function id={0} has returned invalid result. The result is null.", functionId));
                    return result;
                }, 
                callback, 
                asyncState);

            DtmComponent.DtmOperation.Start(operation);
            return operation;
        }

        void ICommandFunction.CancelExecute(IAsyncResult asyncResult)
        {
            if (asyncResult == null) throw new ArgumentNullException("asyncResult");

            // Command and static executions share this operation type, so the cast accepts a
            // result from either BeginExecute.
            var operation = (DtmOperation<FunctionResult>)asyncResult;
            operation.Cancel();
        }

        FunctionResult ICommandFunction.EndExecute(IAsyncResult asyncResult)
        {
            if (asyncResult == null) throw new ArgumentNullException("asyncResult");

            var operation = (DtmOperation<FunctionResult>)asyncResult;
            try
            {
                return operation.GetResult();
            }
            finally
            {
                operation.Dispose();
            }
        }

        #endregion

        #region IStaticFunction

        /// <summary>
        /// Mirrors the command path: the demo static function is tried first, then the derived
        /// ExecuteStaticFunction, and a null from both fails the operation.
        /// </summary>
        IAsyncResult IStaticFunction.BeginExecute(int functionId, FdtList<FunctionArgument> parameters, ProgressCallback progress, AsyncCallback callback, object asyncState)
        {
            var operation = new DtmOperation<FunctionResult>("DeviceModel.ExecuteStaticFunction", (op, cancellationToken) =>
            {
                Action<string, int> progressInternal = (message, percent) =>
                {
                    var progressInfo = new ProgressInfo(percent) { Message = message };
                    progress(progressInfo, asyncState);
                };

                var result = ExecuteDemoStaticFunction(functionId, parameters, progressInternal, op, cancellationToken) ?? ExecuteStaticFunction(functionId, parameters, progressInternal, op, cancellationToken);
                if (result == null) throw new FdtInvalidDataObjectException(string.Format("The static function id={0} has returned invalid result. The result is null.", functionId));
                return result;
            },
                callback,
                asyncState);

            DtmComponent.DtmOperation.Start(operation);
            return operation;
        }

        void IStaticFunction.Init(Guid staticFunctionTag, string dtmRootPath, ITrace trace, Fdt.Frame.TraceEventType traceLevel)
        {
            // This method should register the callback functions for accessing the DTM file system. This is not shown in this example.
        }

        IAsyncResult IStaticFunction.BeginRelease(ProgressCallback progress, AsyncCallback callback, object asyncState)
        {
            var operation = new DtmOperation("ReleaseStaticFunction", context =>
                {}, callback, asyncState);

            DtmComponent.DtmOperation.Start(operation);
            return operation;
        }

        void IStaticFunction.CancelExecute(IAsyncResult asyncResult)
        {
            if (asyncResult == null) throw new ArgumentNullException("asyncResult");

            // Also accepts a command-function result, because both paths create
            // DtmOperation<FunctionResult>.
            var operation = (DtmOperation<FunctionResult>)asyncResult;
            operation.Cancel();
        }

        FunctionResult IStaticFunction.EndExecute(IAsyncResult asyncResult)
        {
            if (asyncResult == null) throw new ArgumentNullException("asyncResult");

            // The finally block disposes the operation after its result or its exception is taken.
            var operation = (DtmOperation<FunctionResult>)asyncResult;
            try
            {
                return operation.GetResult();
            }
            finally
            {
                operation.Dispose();
            }
        }

        #endregion

        #region IPorts

        /// <summary>
        /// The method group GetPortInfo serves as the operation body; the base version yields an
        /// empty PortInfo.
        /// </summary>
        public IAsyncResult BeginGetPortInfo(AsyncCallback callback, object asyncState)
        {
            var operation = new DtmOperation<PortInfo>("DeviceModel.GetPortInfo", GetPortInfo, callback, asyncState);

            DtmComponent.DtmOperation.Start(operation);
            return operation;
        }

        public PortInfo EndGetPortInfo(IAsyncResult asyncResult)
        {
            if (asyncResult == null) throw new ArgumentNullException("asyncResult");

            var operation = (DtmOperation<PortInfo>)asyncResult;
            try
            {
                // Disposed after the result is read, so each port request needs its own Begin
                // call.
                return operation.GetResult();
            }
            finally
            {
                operation.Dispose();
            }
        }

        #endregion

        /// <summary>
        /// Gets the DTM component the device model belongs to.
        /// </summary>
        public IDtmComponent DtmComponent { get; private set; }

        /// <summary>
        /// Gets the instance of the IDtmLogger.
        /// </summary>
        public IDtmLogger Logger
        {
            // Reads DtmComponent on every access, so any logging member used before Initialize,
            // such as HasRunningFunctions, throws NullReferenceException.
            get { return DtmComponent.Logger; }
        }

        /// <summary>
        /// Determines whether the function with the specified identifier is running.
        /// </summary>
        /// <param name="functionId">Function ID.</param>
        /// <returns>True if the function is running.</returns>
        public bool IsFunctionRunning(int functionId)
        {
            // Searches the values, not the keys. The same function id may be registered under
            // several invoke ids, and any one of them makes this true.
            return _RunningFunctions.Any(runningFunction => runningFunction.Value == functionId);
        }

        public bool HasRunningFunctions()
        {
            // True as soon as one invoke id is registered, whatever its function.
            var hasRunningFunctions = _RunningFunctions.Any();
            Logger.LogVerbose(this, "HasRunningFunctions={0}", hasRunningFunctions);
            return hasRunningFunctions;
        }

        public bool HasRunningOnlineFunctions()
        {
            // Enumerates the derived OnlineFunctions once for each running entry, so its cost
            // depends on the derived implementation.
            var hasRunningOnlineFunctions = _RunningFunctions.Any(runningFunction => OnlineFunctions.Contains(runningFunction.Value));
            Logger.LogVerbose(this, "HasRunningFunctions={0}", hasRunningOnlineFunctions);
            return hasRunningOnlineFunctions;
        }

        public Guid[] GetRunningFunctionInvokeIds()
        {
            // ToArray returns a new array, so the caller can iterate it while registrations
            // change.
            return _RunningFunctions.Keys.ToArray();
        }

        /// <summary>
        /// Sets value and optionally sends event message.
        /// </summary>
        public void SetUseOfOnlineFunctionAllowed(bool value, string errorMessage = null)
        {
            Logger.LogVerbose(this, "SetUseOfOnlineFunctionAllowed={0} (ErrorMessage={1})", value, errorMessage);
            // A null message is stored and sent as an empty string.
            errorMessage = errorMessage ?? string.Empty;

            // The state is stored even when no UI is registered. RegisterUserInterface later sends
            // the stored values, so a UI opened afterwards still receives them.
            _UseOfOnlineFunctionAllowed = value;
            _UseOfOnlineFunctionAllowedErrorMessage = errorMessage;

            SendUseOfOnlineFunctionAllowedMessage();
        }

        /// <summary>
        /// Enables the online items in every case, but sets the online-use state from isOnline. For
        /// example, isOnline false leaves the items enabled while the state becomes false with the
        /// "Parameters are available only if the DTM is online." text.
        /// </summary>
        internal void EnableOnlineFunctions(bool isOnline = true)
        {
            Logger.LogVerbose(this, "EnableOnlineFunctions...");

            // Functions must already exist, so this may only be called after Initialize has
            // created the function list.
            SetOnlineFunctionsEnabled(Functions.FunctionItems, true);
            // The list is published again after its Enabled flags have been changed in place.
            DtmComponent.Functions.SetFunctions(Functions);

            SetUseOfOnlineFunctionAllowed(isOnline, isOnline ? string.Empty : ParametersNotAvailableNoConnection);
        }

        internal void DisableOnlineFunctions(string errorMessage = null)
        {
            // The log shows the default text when no message is passed, matching what is stored
            // below.
            Logger.LogVerbose(this, "DisableOnlineFunctions... (ErrorMessage={0})", errorMessage ?? ParametersNotAvailableNoConnection);

            // Online items are disabled before the state changes, so the published list and the
            // state message agree.
            SetOnlineFunctionsEnabled(Functions.FunctionItems, false);
            DtmComponent.Functions.SetFunctions(Functions);

            SetUseOfOnlineFunctionAllowed(false, errorMessage ?? ParametersNotAvailableNoConnection);
        }

        /// <remarks>
        /// This method is called when the state is switched from "Running" (or "CommissionControl") to "Configuring" state.
        /// </remarks>
        protected virtual void Release(bool deleteInstance)
        {
            // Blocks until every operation outside the "Release" group has finished, including
            // message processing, function executions and frame progress.
            DtmComponent.DtmOperation.WaitAll(groupName => groupName != "Release");
        }

        protected ITypeConfiguration GetActiveTypeConfiguration()
        {
            // Looks up the configuration of the currently active device type; ProcessDemoDataset
            // takes the dataset format id from it.
            return DtmComponent.RuntimeInformation.GetDeviceType(DtmComponent.RuntimeInformation.ActiveDeviceType);
        }

        /// <summary>
        /// False (online and communication not allowed) if disconnect is not allowed (ConnectFlag not Online).
        /// </summary>
        protected bool IsCommunicationAllowed
        {
            // Read from the concrete controller through CommunicationControllerInternal, so it
            // needs the controller created in Initialize.
            get { return CommunicationControllerInternal.CommunicationAllowed; }
        }

        /// <summary>
        /// False (not allowed) if a connection exists and a function (e.g. Settings) is running which would be affected by disconnect.
        /// </summary>
        protected bool UseOfOnlineFunctionAllowed
        {
            get { return _UseOfOnlineFunctionAllowed; }
        }

        protected void SendUseOfOnlineFunctionAllowedMessage()
        {
            // With no registered UI the state is only stored. The message carries three values:
            // whether communication is allowed, the online-use flag, and its error text.
            if (HasRunningFunctions())
            {
                DtmComponent.Functions.SendUiFunctionEvent(new UseOfOnlineFunctionAllowedMessage(IsCommunicationAllowed, _UseOfOnlineFunctionAllowed, _UseOfOnlineFunctionAllowedErrorMessage));
            }
        }

        protected void AddKnownUiMessageType(Type messageType)
        {
            // Duplicates are not filtered; the same type can appear twice in KnownMessageTypes.
            _KnownUiMessageTypes.Add(messageType);
        }

        protected void AddKnownDtmMessageType(Type messageType)
        {
            _KnownDtmMessageTypes.Add(messageType);
        }

        /// <summary>
        /// Assigning publishes the value to DtmComponent.Functions, so it can only be set after
        /// Initialize has assigned DtmComponent. A null value is published as null.
        /// </summary>
        protected FunctionInfo Functions
        {
            get { return _Functions; }
            set 
            {
                _Functions = value;
                DtmComponent.Functions.SetFunctions(_Functions);
            }
        }

        /// <summary>
        /// Processes the connect, cancel connect and disconnect messages. Returns null for other request message types.
        /// </summary>
        protected virtual DtmResponseMessage ProcessUiMessage(DtmRequestMessage requestMessage, ProgressCallback<FdtList<DtmResponseMessage>> progressCallback, DtmOperationContext asyncOperationContext, DtmOperationCancellationToken cancellationToken)
        {
            // Returns null for any other type. BeginProcessMessages then asserts in debug builds
            // and adds the null response.
            DtmResponseMessage responseMessage = null;
            if (requestMessage is ConnectRequestMessage)
            {
                responseMessage = ProcessConnectRequestMessage((ConnectRequestMessage)requestMessage);
            }
            else if (requestMessage is CancelConnectRequestMessage)
            {
                responseMessage = ProcessCancelConnectRequestMessage((CancelConnectRequestMessage)requestMessage);
            }
            else if (requestMessage is DisconnectRequestMessage)
            {
                responseMessage = ProcessDisconnectRequestMessage((DisconnectRequestMessage)requestMessage);
            }

            return responseMessage;
        }

        protected virtual DtmResponseMessage ProcessDtmMessage(DtmRequestMessage requestMessage, ProgressCallback<FdtList<DtmResponseMessage>> progressCallback, DtmOperationContext asyncOperationContext, DtmOperationCancellationToken cancellationToken)
        {
            // The base answers no DTM message; derived classes override this and register their
            // types with AddKnownDtmMessageType.
            return null;
        }

        protected virtual PortInfo GetPortInfo(DtmOperationContext context, DtmOperationCancellationToken cancellationToken)
        {
            // A PortInfo with default contents; a derived class overrides this to report real
            // ports.
            return new PortInfo();
        }

        #region Persistent data

        /// <summary>
        /// Deserializes object from instance data subset.
        /// </summary>
        /// <param name="key">Instance data subset key.</param>
        /// <param name="dataType">Data type of the saved object.</param>
        /// <returns>The deserialized object.</returns>
        protected IExtensibleDataObject LoadPersistentData(string key, Type dataType)
        {
            // A missing key and a deserialization failure both throw InvalidOperationException;
            // the inner exception holds the cause of a failed deserialization.
            Logger.LogVerbose(this, "LoadPersistentData... (Key={0})", key);

            IExtensibleDataObject data;
            IDataSubset subset;
            if (DtmComponent.Dataset.InstanceData.TryGetValue(key, out subset))
            {
                // The whole subset is read into one array before deserialization.
                var bytes = subset.ReadData();
                try
                {
                    // The stream is read-only, so deserialization cannot change the subset bytes.
                    using (var stream = new MemoryStream(bytes, false))
                    {
                        // dataType must match the root type the data was written with;
                        // SavePersistentData writes it under data.GetType(). For example, a
                        // DemoDeviceDataset saved earlier loads with typeof(DemoDeviceDataset).
                        var serializer = new DataContractSerializer(dataType);
                        data = (IExtensibleDataObject)serializer.ReadObject(stream);
                    }
                }
                catch (Exception ex)
                {
                    // Wraps any failure, including a wrong type or damaged bytes, so callers only
                    // need to handle InvalidOperationException.
                    throw new InvalidOperationException("Failed to deserialize persistent data object.", ex);
                }
            }
            // Error => the subset does not exist.
            else
            {
                throw new InvalidOperationException("Failed to find persistent data object key in DTM dataset.");
            }

            return data;
        }


        /// <summary>
        /// Serializes object and saves it to instance data subset.
        /// </summary>
        /// <param name="key">Instance data subset key.</param>
        /// <param name="data">The serializable object.</param>
        protected void SavePersistentData(string key, IExtensibleDataObject data)
        {
            // Serializes before opening a transaction, so a serialization error leaves no
            // transaction open. It then overwrites the subset or adds a new one under the key.
            Logger.LogVerbose(this, "SavePersistentData... (Key={0})", key);

            byte[] bytes;
            try
            {
                using (var stream = new MemoryStream())
                {
                    // A null data value throws inside this try and is wrapped in
                    // InvalidOperationException.
                    var serializer = new DataContractSerializer(data.GetType());
                    serializer.WriteObject(stream, data);
                    bytes = stream.ToArray();
                }
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Failed to serialize persistent data object.", ex);
            }

            // The method only writes when the lock is granted at once; otherwise it throws before
            // writing and nothing changes in the dataset.
            var lockResult = DtmComponent.Dataset.StartTransaction();
            if (!lockResult.IsLocked)
            {
                throw new NotImplementedException("Asynchronous saving of persistent data object is not implemented.");
            }

            try
            {
                var instanceData = DtmComponent.Dataset.InstanceData;
                IDataSubset subset;
                // An existing subset is overwritten in place; a new key is added with the
                // serialized bytes.
                if (instanceData.TryGetValue(key, out subset))
                {
                    subset.WriteData(bytes);
                }
                else
                {
                    instanceData.Add(key, bytes);
                }
            }
            finally
            {
                // In the finally block, so the transaction is closed even when the write throws.
                DtmComponent.Dataset.CloseTransaction(true);
            }
        }

        #endregion

        #region Demo code

        private CommunicationController CommunicationControllerInternal
        {
            // The cast fails with InvalidCastException when CreateCommunicationController returned
            // another type.
            get { return (CommunicationController)CommunicationController; }
        }

        /// <summary>
        /// Prepares DemoDataset according to how the dataset is opened. Only the default-instance
        /// and reading states touch the stored data.
        /// </summary>
        private void ProcessDemoDataset(DatasetState datasetState)
        {
            switch (datasetState)
            {
                case DatasetState.ForDefaultInstance:
                {
                    // The FormatId change needs its own locked transaction; a refused lock fails
                    // Initialize with the lock message.
                    var result = DtmComponent.Dataset.StartTransaction();
                    if (!result.IsLocked) throw new FdtOperationFailedException("Locking of StartTransaction failed. Error Message : " + result.Message);

                    var typeConfiguration = GetActiveTypeConfiguration();
                    DtmComponent.Dataset.FormatId = typeConfiguration.DatasetFormatId.Value;
                    // Closed before SavePersistentData, which opens a transaction of its own.
                    DtmComponent.Dataset.CloseTransaction(true);

                    // Builds the demo values and raises the address change before they are saved.
                    CreateDemoDataset();
                    SavePersistentData("DemoDataset", (DemoDeviceDataset)DemoDataset);
                    break;
                }
                
                case DatasetState.ForReadingDtm:
                {
                    // A missing "DemoDataset" key or unreadable bytes throw
                    // InvalidOperationException out of Initialize.
                    DemoDataset = (DemoDeviceDataset)LoadPersistentData("DemoDataset", typeof(DemoDeviceDataset));
                    // Checks the value written by CreateDemoDataset.
                    if (DemoDataset.DemoConstVariable != DemoConstVariableValue)
                    {
                        throw new FdtOperationFailedException("The DemoConstVariable data of the loaded DemoDeviceDataset is not equal to the saved data.");
                    }

                    break;
                }

                // In these two states this method leaves DemoDataset unassigned.
                case DatasetState.ForWritingDataset:
                    break;
                    
                case DatasetState.ForRepetition:
                    break;

                // Any other state throws and aborts Initialize before OnInitialize runs.
                default:
                    throw new ArgumentOutOfRangeException("datasetState");
            }
        }


        /// <summary>
        /// Walks the function tree recursively. A UiFunction is switched only when its id is in
        /// OnlineFunctions, a FunctionGroup is searched further, and other items are left alone.
        /// For example, a group holding a UiFunction whose id is online has that function changed,
        /// while offline siblings keep their flag.
        /// </summary>
        private void SetOnlineFunctionsEnabled(IEnumerable<FunctionItem> functions, bool enabled)
        {
            foreach (var item in functions)
            {
                if (item is UiFunction)
                {
                    if (OnlineFunctions.Contains(((UiFunction)item).FunctionId))
                    {
                        item.Enabled = enabled;
                    }
                }
                else if (item is FunctionGroup)
                {
                    SetOnlineFunctionsEnabled(((FunctionGroup)item).FunctionItems, enabled);
                }
            }
        }

        #region System DTM functions

        /// <summary>
        /// Turns the connect outcome into a response message and never throws. ConnectCount is read
        /// after the attempt, so the response shows the count as it stands afterwards.
        /// </summary>
        private DtmResponseMessage ProcessConnectRequestMessage(ConnectRequestMessage message)
        {
            Logger.LogVerbose(this, "ProcessConnect...");
            ConnectResponseMessage responseMessage;
            // With no parent channel no connection is tried; the response is an error whose text
            // names the "Running" state.
            if (DtmComponent.ParentCommunicationChannel == null)
            {
                Logger.LogVerbose(this, "ProcessConnect - ParentCommunicationChannel == null");
                responseMessage = new ConnectResponseMessage(CommunicationControllerInternal.ConnectCount, true, "Connecting is not allowed in \"Running\" state.", default(Guid));
            }
            else
            {
                try
                {
                    ConnectResponse response;
                    CommunicationControllerInternal.Connect(true, out response);
                    responseMessage = new ConnectResponseMessage(CommunicationControllerInternal.ConnectCount, false, null, response.CommunicationReference);
                }
                catch (Exception ex)
                {
                    // Any exception from Connect becomes an error response with its message and an
                    // empty Guid as reference.
                    responseMessage = new ConnectResponseMessage(CommunicationControllerInternal.ConnectCount, true, ex.Message, default(Guid));
                }
            }
            return responseMessage;
        }

        private DtmResponseMessage ProcessCancelConnectRequestMessage(CancelConnectRequestMessage message)
        {
            // The response carries no result, whatever CancelConnect did.
            CommunicationControllerInternal.CancelConnect();
            return new CancelConnectResponseMessage();
        }

        /// <summary>
        /// Follows the connect pattern. In addition, it only calls Disconnect when the controller
        /// has connections or is online. For example, with ConnectCount 0 and IsOnline false it
        /// answers success with an empty Guid and makes no call.
        /// </summary>
        private DtmResponseMessage ProcessDisconnectRequestMessage(DisconnectRequestMessage message)
        {
            DisconnectResponseMessage responseMessage;
            if (DtmComponent.ParentCommunicationChannel == null)
            {
                responseMessage = new DisconnectResponseMessage(CommunicationControllerInternal.ConnectCount, true, "Disconnecting is not allowed in \"Running\" state.", default(Guid));
            }
            else
            {
                if (CommunicationControllerInternal.ConnectCount > 0 || CommunicationControllerInternal.IsOnline)
                {
                    try
                    {
                        // Set before Disconnect so the request's choice applies to this
                        // disconnect.
                        CommunicationControllerInternal.AbortPendingTransactionsOnDisconnect = message.AbortPendingTransactions;
                        DisconnectResponse response;
                        CommunicationControllerInternal.Disconnect(true, true, out response);
                        responseMessage = new DisconnectResponseMessage(CommunicationControllerInternal.ConnectCount, false, null, response.CommunicationReference);
                    }
                    catch (Exception ex)
                    {
                        // A failed disconnect is reported as an error response with the current
                        // ConnectCount and is not rethrown.
                        responseMessage = new DisconnectResponseMessage(CommunicationControllerInternal.ConnectCount, true, ex.Message, default(Guid));
                    }
                }
                else
                {
                    responseMessage = new DisconnectResponseMessage(CommunicationControllerInternal.ConnectCount, false, null, default(Guid));
                }
            }
            return responseMessage;
        }

        #endregion

        #region Demo DTM functions
        /// <summary>
        /// Assigned only by ProcessDemoDataset through CreateDemoDataset or loading, and then
        /// changed in place by the write handlers.
        /// </summary>
        public DemoDeviceDataset DemoDataset { get; private set; }

        /// <summary>
        /// Builds a HART address set holding one demo device on the first network data item, fills
        /// the dataset with initial values, and raises the address change for this DTM.
        /// </summary>
        private void CreateDemoDataset()
        {
            // Create demo devices
            var hartProtocolId = HartBasicInfo.ProtocolId;
            var addresInfo = new AddressInfo(hartProtocolId);
            // Indexing [0] needs at least one HART network data item; an empty list throws
            // ArgumentOutOfRangeException.
            var networkData = (NetworkData)NetworkData.GetNetworkDataInfo(HartBasicInfo.ProtocolId).NetworkDataItems[0];
            // The address values are fixed demo values tied to the id of that network data item.
            var hartDeviceAddress = new DeviceAddress<HartDeviceAddress>(networkData.Id, new HartDeviceAddress(1, "shortTag", "longTag", HartDeviceAddress.AddressingModeSelection.Undefined,new HartLongAddress()));
            addresInfo.DeviceAddresses = new FdtList<DeviceAddress>(hartDeviceAddress);

            // DemoConstVariable receives the constant that is checked again when the dataset is
            // loaded.
            DemoDataset = new DemoDeviceDataset
                {
                    DemoConstVariable = DemoConstVariableValue,
                    Variable1 = "My initial string",
                    Variable2 = 10,
                    Variable3 = new EddEnum(2, new List<string> { "My string 1", "My string 2", "My string 3", "My string 4" }),
                    DeviceAddresses = addresInfo
                };

            var dtmSystemTag = DtmComponent.RuntimeInformation.DtmSystemTag;
            // Raised with the DTM system tag and the HART protocol id, after DemoDataset has been
            // assigned.
            _NetworkDataContainer.RaiseAddressInfoChangedEvent(dtmSystemTag, hartProtocolId, null);
        }

        /// <summary>
        /// Answers the demo UI requests by type and returns null for any other type, so
        /// BeginProcessMessages passes those on to ProcessUiMessage.
        /// </summary>
        private DtmResponseMessage ProcessDemoUiMessage(DtmRequestMessage requestMessage, ProgressCallback<FdtList<DtmResponseMessage>> progressCallback, DtmOperationCancellationToken cancellationToken)
        {
            DtmResponseMessage responseMessage = null;
            if (requestMessage is WriteVariableRequestMessage)
            {
                responseMessage = ProcessWriteVariable((WriteVariableRequestMessage)requestMessage);
            }
            else if (requestMessage is StartCustomTaskRequestMessage)
            {
                responseMessage = ProcessStartCustomTask(progressCallback, cancellationToken);
            }
            else if (requestMessage is TriggerVariableUpdateRequestMessage)
            {
                responseMessage = ProcessReadVariable();
            }
            else if (requestMessage is ReadCommunicationSettingsRequestMessage)
            {
                responseMessage = ProcessReadCommunicationSettings();
            }
            else if (requestMessage is WriteIncomingCommunicationSettingsRequestMessage)
            {
                responseMessage = ProcessWriteIncomingCommunicationSettings(requestMessage);
            }
            else if (requestMessage is WriteOutgoingCommunicationSettingsRequestMessage)
            {
                responseMessage = ProcessWriteOutgoingCommunicationSettings(requestMessage);
            }
            else if (requestMessage is ShowFrameMessageBoxRequestMessage)
            {
                responseMessage = ProcessShowFrameMessageBox(requestMessage);
            }
            else if (requestMessage is ShowFrameProgressRequestMessage)
            {
                responseMessage = ProcessShowFrameProgress(requestMessage);

            }
            else if(requestMessage is OpenDynamicFunctionRequestMessage)
            {
                responseMessage = ProcessOpenDynamicFunctionRequestMessage((OpenDynamicFunctionRequestMessage)requestMessage);
            }

            return responseMessage;
        }

        private void UpdateVariables()
        {
            // Takes the three current values into a new container at this moment.
            var varialbleContainer = new VariableContainer(DemoDataset.Variable1, DemoDataset.Variable2, DemoDataset.Variable3);
            // Sent as a UI function event, separate from any response message.
            DtmComponent.Functions.SendUiFunctionEvent(new VariableUpdateMessage(varialbleContainer));
        }

        private DtmResponseMessage ProcessReadVariable()
        {
            // The values reach the UI as a VariableUpdateMessage event; the response itself is
            // empty.
            UpdateVariables();
            return new TriggerVariableUpdateResponseMessage();
        }

        private DtmResponseMessage ProcessWriteVariable(WriteVariableRequestMessage message)
        {
            // The in-memory values are changed before saving, so if SavePersistentData throws they
            // stay changed while the stored data keeps its old values.
            DemoDataset.Variable1 = message.VarialbleContainer.Variable1;
            DemoDataset.Variable2 = message.VarialbleContainer.Variable2;
            DemoDataset.Variable3 = message.VarialbleContainer.Variable3;

            SavePersistentData("DemoDataset", DemoDataset);

            // The update event is sent only after a successful save.
            UpdateVariables();
            return new WriteVariableResponseMessage();
        }

        /// <summary>
        /// Runs 100 steps of 50 ms each, about five seconds, and reports 1 to 100 percent. For
        /// example, a cancel during step 30 ends the loop at step 31, and the response reports
        /// Cancelled as true.
        /// </summary>
        private DtmResponseMessage ProcessStartCustomTask(ProgressCallback<FdtList<DtmResponseMessage>> progressCallback, DtmOperationCancellationToken cancellationToken)
        {
            // Checked before the loop, because every step reports through this callback.
            if (progressCallback == null) throw new ArgumentNullException("progressCallback");

            for (var i = 1; i < 101; i++)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }

                // Blocks the operation's thread for each step.
                Thread.Sleep(50);
                progressCallback(new ProgressInfo<FdtList<DtmResponseMessage>>(i), null);
            }

            // Reflects the token after the loop, so a cancel that arrives after step 100 still
            // reports true.
            return new StartCustomTaskResponseMessage { Cancelled = cancellationToken.IsCancellationRequested };
        }


        private DtmResponseMessage ProcessReadCommunicationSettings()
        {
            // Reads the stored flags from DemoDataset without touching the device.
            var useIncomingSequentialCommunication = DemoDataset.UseIncomingSequentialCommunication;
            var useOutgoingSequentialCommunication = DemoDataset.UseOutgoingSequentialCommunication;
            return new ReadCommunicationSettingsResponseMessage(useIncomingSequentialCommunication, useOutgoingSequentialCommunication);
        }


        private DtmResponseMessage ProcessWriteIncomingCommunicationSettings(DtmRequestMessage message)
        {
            // The cast holds because ProcessDemoUiMessage only routes this type here.
            var requestMessage = (WriteIncomingCommunicationSettingsRequestMessage)message;
            DemoDataset.UseIncomingSequentialCommunication = requestMessage.UseSequentialCommunication;
            // The whole dataset is saved again, not just this flag.
            SavePersistentData("DemoDataset", DemoDataset);
            return new WriteIncomingCommunicationSettingsResponseMessage();
        }

        private DtmResponseMessage ProcessWriteOutgoingCommunicationSettings(DtmRequestMessage message)
        {
            var requestMessage = (WriteOutgoingCommunicationSettingsRequestMessage)message;
            // Stored the same way as the incoming flag.
            DemoDataset.UseOutgoingSequentialCommunication = requestMessage.UseSequentialCommunication;
            SavePersistentData("DemoDataset", DemoDataset);
            return new WriteOutgoingCommunicationSettingsResponseMessage();
        }

        private DtmResponseMessage ProcessShowFrameMessageBox(DtmRequestMessage message)
        {
            var requestMessage = (ShowFrameMessageBoxRequestMessage)message;
            var frameUi = DtmComponent.FrameApplication.FrameUi;
            // Without a frame UI no message box is shown, but the response is the same.
            if (frameUi != null)
                frameUi.ShowMessageBox(requestMessage.MessageText);
            return new ShowFrameMessageBoxResponseMessage();
        }

        /// <summary>
        /// Starts the progress display as a separate operation and answers at once, without waiting
        /// for it to finish.
        /// </summary>
        private DtmResponseMessage ProcessShowFrameProgress(DtmRequestMessage message)
        {
            var requestMessage = (ShowFrameProgressRequestMessage)message;

            var frameUiInterface = DtmComponent.FrameApplication.FrameUi;

            if (frameUiInterface != null)
            {
                // Stop pending progress.
                if (_FrameProgressOperation != null && !_FrameProgressOperation.IsCompleted)
                {
                    // A failed cancel is ignored, and the new progress operation starts anyway.
                    try
                    {
                        _FrameProgressOperation.Cancel();
                    }
                    catch (FdtCancelFailedException)
                    {
                    }
                }

                // The cancel callback reads the field when the frame calls it, so it cancels
                // whichever operation the field holds at that moment.
                _FrameProgressOperation = new DtmOperation("FrameProgress", (context, cancellationToken) =>
                {
                    // The callback returns true after asking the operation to cancel.
                    var frameProgress = frameUiInterface.ShowProgress("Frame Progress Example", () =>
                    {
                        _FrameProgressOperation.Cancel();
                        return true;
                    });

                    // Shows 0 to 99 percent at 50 ms per step; the token is checked after each
                    // update.
                    for (var i = 0; i < 100; i++)
                    {
                        frameProgress.UpdateProgress(new ProgressInfo(i));
                        Thread.Sleep(50);

                        if (cancellationToken.IsCancellationRequested)
                        {
                            break;
                        }
                    }

                    ((IDisposable)frameProgress).Dispose();
                });

                // Started without a completion callback; only the field keeps a reference to it.
                DtmComponent.DtmOperation.Start(_FrameProgressOperation);
            }

            DtmResponseMessage responseMessage = new ShowFrameProgressResponseMessage();
            return responseMessage;
        }

        #endregion

        #region Demo functions

        /// <summary>
        /// Executes a demo command function.
        /// </summary>
        /// <param name="functionId">Function identifier.</param>
        /// <param name="parameters">Command function parameters.</param>
        /// <param name="progress">Used for notification of progress.</param>
        /// <param name="context">The operation context which provides access to callback identifier.</param>
        /// <param name="cancellationToken">The cancellation token if operation cancelled.</param>
        /// <returns>Result of the command function.</returns>        
        private FunctionResult ExecuteDemoCommandFunction(int functionId, IEnumerable<FunctionArgument> parameters, Action<string, int> progress, DtmOperationContext context, DtmOperationCancellationToken cancellationToken)
        {
            // Reports one progress step per parameter, with integer percentages. For example, with
            // three parameters the steps are 33, 66 and 100. With no parameters the loop does not
            // run, nothing is divided by zero, and an empty result is returned.
            if (functionId == KnownDemoFunctions.DemoCommandFunction.Id)
            {
                var index = 1;
                // The parameters are enumerated twice, once here and once in the loop.
                // Enumerable.Count throws ArgumentNullException on a null collection.
                var count = parameters.Count();
                foreach (var parameter in parameters)
                {
                    // A cancel throws before the next parameter instead of returning a partial
                    // result.
                    cancellationToken.ThrowIfCancellationRequested();

                    var percent = 100 * index / count;
                    var message = string.Format("Input Parameter {0}: Id={1}, Value={2}", index, parameter.Id, parameter.Value);
                    progress(message, percent);
                    // Each parameter takes half a second.
                    Thread.Sleep(500);

                    index++;
                }

                var result = new FunctionResult();
                return result;
            }

            // Null tells the caller that this id is not a demo function, so the derived handler
            // runs.
            return null;
        }

        private FunctionResult ExecuteDemoStaticFunction(int functionId, IEnumerable<FunctionArgument> parameters, Action<string, int> progress, DtmOperationContext context, DtmOperationCancellationToken cancellationToken)
        {
            // Reports 0, 20, 40, 60, 80 and 100 percent, six steps of half a second, and checks
            // for cancellation before each.
            if (functionId == KnownDemoFunctions.DemoStaticFunction.Id)
            {
                // static function implementation
                for (var i = 0; i < 101; i += 20)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    progress("The '" + KnownDemoFunctions.DemoStaticFunction.Name + "' static function is in progress", i);
                    Thread.Sleep(500);
                }

                // The result holds one fixed argument, (1, "1").
                var result = new FunctionResult { ResultParameters = new FdtList<FunctionArgument> { new FunctionArgument(1, "1") } };
                return result;
            }

            return null;
        }
        #endregion

        #region Demo dynamic functions (WFC)

        /// <summary>
        /// A simple array with a wrapper around this array to dynamically assess if a function given it functionid is already opened.
        /// </summary>
        private static readonly DtmFunction[] DynamicFunctionPool =
        {
            default(DtmFunction), // this is a "null-pattern" value since functionid == 0
            KnownDemoFunctions.WfcDemoDynamicFunction1, // functionid == 1
            KnownDemoFunctions.WfcDemoDynamicFunction2, // functionid == 2
            KnownDemoFunctions.WfcDemoDynamicFunction3,
            KnownDemoFunctions.WfcDemoDynamicFunction4,
            KnownDemoFunctions.WfcDemoDynamicFunction5,
            KnownDemoFunctions.WfcDemoDynamicFunction6,
            KnownDemoFunctions.WfcDemoDynamicFunction7,
            KnownDemoFunctions.WfcDemoDynamicFunction8,
            KnownDemoFunctions.WfcDemoDynamicFunction9
        };

        #endregion
        #endregion
    }
}
