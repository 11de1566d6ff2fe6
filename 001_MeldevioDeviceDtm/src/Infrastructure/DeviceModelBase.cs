using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Windows;
using Debug = System.Diagnostics.Debug;
using Meldevio.Device.Dtm.Infrastructure.Messages;
using Meldevio.Dtm.Configuration;
using Fdt;
using Fdt.Communication;
using Fdt.Demo.Infrastructure;
using Fdt.Dtm.AccessControl;
using Fdt.Dtm.CommonComponent.Contract;
using Fdt.Dtm.CommonComponent.Contract.Configuration;
using Fdt.Dtm.CommonComponent.Contract.DtmOperations;
using Fdt.Dtm.CommonComponent.Contract.Topology;
using Fdt.Dtm.CommonComponent.Contract.UserInterface;
using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;
using Fdt.Dtm.DataAccess;
using Fdt.Dtm.Functions;
using Fdt.Dtm.Network;
using Fdt.Frame;
using Fdt.Frame.Storage;
using Fdt.Frame.Ui;
using Fdt.Hart;
using Fdt.Dtm;
using Fdt.Dtm.IO;
using Fdt.Dtm.Network.Hart;
using Fdt.Dtm.ProcessImage;

namespace Meldevio.Device.Dtm.Infrastructure
{
    /// <summary>
    /// An implementation of the device model base.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Necessary for demo implementation")]
    public abstract partial class DeviceModelBase : IDeviceModel, IUserInterfaceConnector, ICommandFunction, IDtmMessageConnector, IStaticFunction, IPorts
    {
        #region Constants

        private const string InitializingDeviceModelProgressMessage = "Initializing Device Model...";

        /// <summary>The message for the log and error messages if parameters are not available because they demand communication with the device.</summary>
        public const string ParametersNotAvailableNoConnection = "Parameters are available only if the DTM is online.";

        #endregion
        #region Fields

        /// <summary>The list of the known UI message types. 
        ///          These types are used in the serialization of the UI messages at the IPC call. 
        ///          Note the known UI message types are defined per device type.
        /// </summary>
        /// <unittest exception="false" />
        private readonly List<Type> _KnownUiMessageTypes;

        /// <summary>
        /// The list of the known DTM messages types.
        /// These types are used in the serialization of the DTM messages at the IPC call. 
        /// </summary>
        private readonly List<Type> _KnownDtmMessageTypes;

        /// <summary>The functions of this device model.</summary>
        private FunctionInfo _Functions = null;

        /// <summary>The collection of all running functions.</summary>
        /// <unitTest ignore="true" reason="Internal object."/>
        private readonly Dictionary<Guid, int> _RunningFunctions = new Dictionary<Guid, int>();

        /// <summary>
        /// Indicates whether Use of Online Function is Allowed.
        /// </summary>
        private bool _UseOfOnlineFunctionAllowed = false;

        /// <summary>
        /// The error message returned  when the Use of Online Function is Not Allowed.
        /// </summary>
        private string _UseOfOnlineFunctionAllowedErrorMessage = string.Empty;

        /// <summary>
        /// A NetworkDataContainer instance that has the network data.
        /// </summary>
        private NetworkDataContainer _NetworkDataContainer;

        /// <summary>The instance data dummy.</summary>
        private IInstanceData _InstanceDataDummy;

        /// <summary>The device data dummy.</summary>
        private IDeviceData _DeviceDataDummy;

        /// <summary>The reporting dummy</summary>
        private readonly IReporting _ReportingDummy;

        /// <summary>
        /// The hardware information dummy.
        /// </summary>
        private readonly IHardwareInformation _HardwareInformationDummy;

        /// <summary>
        /// The child DTMs events dummy.
        /// </summary>
        private readonly IChildDtmEvents _ChildDtmEventsDummy;

        private const int DemoConstVariableValue = 345;

        #endregion
        #region Construction / Destruction

        /// <summary>Constructor</summary>
        /// <unitTest>Tested by TestInitialize and all.</unitTest>
        protected DeviceModelBase()
        {

            _ReportingDummy = new ReportingDummy(this);
            _HardwareInformationDummy = new HardwareInformationDummy(this);
            _ChildDtmEventsDummy = new ChildDtmEventsDummy();

            _KnownUiMessageTypes = new List<Type>();
            _KnownDtmMessageTypes = new List<Type>();

            // Register well-known message types (MS-FDT-TYPESIZE-0002)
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
        #region Properties

        /// <summary>
        /// The ID of the operation to update the frame progress (used for <see cref="ShowFrameProgressRequestMessage"/> demo).
        /// </summary>
        private DtmOperation _FrameProgressOperation;

        /// <summary>
        /// Gets the online operations for a device type.
        /// </summary>
        /// <value>
        /// The online operations for a device type.
        /// </value>
        /// <unittest exception="false" />
        public abstract IOnlineOperation OnlineOperations { get; }

        /// <summary>
        /// Gets the communication channel to the devices belonging to sub-topology of the device type.
        /// </summary>
        /// <value>
        /// The communication channel to the devices held by the sub-topology of the device type.
        /// </value>
        public abstract ChildCommunicationChannel ChildCommunicationChannel { get; }

        /// <summary>Returns an enumeration of the EDD ids of DTM functions which are available only under the device online mode.</summary>
        /// <value>The enumeration of the EDD ids.</value>
        /// <unitTest ignore="false" />
        protected abstract IEnumerable<int> OnlineFunctions { get; }

        #endregion
        #region Methods

        /// <summary>Creates an instance of the <see cref="ICommunicationController"/> type (MS-FDT-BH-0043). </summary>
        /// <returns>The created instance.</returns>
        protected abstract ICommunicationController CreateCommunicationController();

        /// <summary>Initializes the additional objects in the derived device model.</summary>
        /// <param name="datasetState">The state of the DTM data set.</param>
        /// <param name="newChildTopology">The changed topology node from prior child topology.</param>
        protected abstract void OnInitialize(DatasetState datasetState, FdtList<ChangedTopologyNodes> newChildTopology);

        /// <summary>
        /// Creates the function definition of the DTM device model.
        /// </summary>
        /// <returns>The function definition.</returns>
        protected abstract FunctionInfo CreateFunctions();

        /// <summary>
        /// Executes the command function.
        /// </summary>
        /// <param name="functionId">The id of the function to execute.</param>
        /// <param name="parameters">Function parameters.</param>
        /// <param name="progress">The progress callback.</param>
        /// <param name="context">The operation context.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The execution result.</returns>
        protected abstract FunctionResult ExecuteCommandFunction(int functionId, IEnumerable<FunctionArgument> parameters, Action<string, int> progress, DtmOperationContext context, DtmOperationCancellationToken cancellationToken);

        /// <summary>
        /// Executes the static function.
        /// </summary>
        /// <param name="functionId">The id of the function to execute.</param>
        /// <param name="parameters">The function parameters.</param>
        /// <param name="progress">The progress callback.</param>
        /// <param name="context">The operation context.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The execution result.</returns>
        protected abstract FunctionResult ExecuteStaticFunction(int functionId, IEnumerable<FunctionArgument> parameters, Action<string, int> progress, DtmOperationContext context, DtmOperationCancellationToken cancellationToken);

        #region IDeviceModel Members

        /// <see cref="IDeviceModel.Initialize"/>
        /// <unitTest />
        public void Initialize(IDtmComponent dtmComponent, DatasetState datasetState, FdtList<ChangedTopologyNodes> newChildTopology, ProgressCallback progressCallback)
        {
            if (dtmComponent == null)
                throw new ArgumentNullException("dtmComponent");

            DtmComponent = dtmComponent;

            // The data dummies start their operations through the component, so they are created
            // once it is assigned.
            _InstanceDataDummy = new InstanceDataDummy(DtmComponent);
            _DeviceDataDummy = new DeviceDataDummy(DtmComponent);
            
            // The network data is built for the device type that is active when Initialize is
            // called.
            _NetworkDataContainer = new NetworkDataContainer(DtmComponent.RuntimeInformation.ActiveDeviceType);

            Logger.LogInfo(this, "Device model initialization started.");
            // DTMPG-1104
            progressCallback(new ProgressInfo(0) { Message = InitializingDeviceModelProgressMessage }, null);
            
            CommunicationController = CreateCommunicationController();
            
            // Process the DTM dataset. In the case of "New" state, a new dataset has to be created
            // with tags for the constant (identification) information.
            Logger.LogInfo(this, "Process DTM dataset. DatasetState='{0}'.", datasetState);
            progressCallback(new ProgressInfo(5) { Message = InitializingDeviceModelProgressMessage }, null);

            // Only a new dataset needs its format id set. A loaded dataset already carries one.
            if (datasetState == DatasetState.New)
            {
                // The dataset can only be written inside a locked transaction. If the lock is not
                // granted, initialization stops with an exception rather than writing unlocked.
                var lockResult = DtmComponent.Dataset.StartTransaction();
                if (!lockResult.IsLocked)
                {
                    throw new FdtOperationFailedException("Locking of StartTransaction failed.");
                }
                var typeConfigInfo = GetActiveTypeConfiguration();
                DtmComponent.Dataset.FormatId = typeConfigInfo.DatasetFormatId.Value;
                // Closes the transaction with true, the same flag used after every write in this
                // class.
                DtmComponent.Dataset.CloseTransaction(true);
            }

            // Custom initialization.
            Logger.LogInfo(this, "Device model custom initialization...");
            progressCallback(new ProgressInfo(50) { Message = InitializingDeviceModelProgressMessage }, null);
            // Derived classes initialize after the communication controller exists and the dataset
            // format is set, and before the functions are created.
            OnInitialize(datasetState, newChildTopology);

            // Create functions.
            Logger.LogInfo(this, "Device model functions initialization...");
            progressCallback(new ProgressInfo(90) { Message = InitializingDeviceModelProgressMessage }, null);
            // The Functions setter also publishes the new function set to the DTM component.
            Functions = CreateFunctions();

            // Start with disabling of the online functions in accordance with MS-FDT-COM-0027.
            // Once an element has been established, the DTM enables the online functions if all conditions are met.
            DisableOnlineFunctions();

            // Done
            progressCallback(new ProgressInfo(100) { Message = InitializingDeviceModelProgressMessage }, null);

            Logger.LogInfo(this, "Device model is successfully initialized.");
        }

        /// <see cref="IDeviceModel.BeginRelease"/>
        /// <unitTest />
        public IAsyncResult BeginRelease(bool deleteInstance, ProgressCallback progress, AsyncCallback callback, object asyncState)
        {
            // The release runs as an exclusive asynchronous operation named "Release". Release
            // relies on that name to leave itself out of its WaitAll.
            var asyncResult = new DtmOperation("DeviceModel.Release", (context) => Release(deleteInstance), callback, asyncState);
            DtmComponent.DtmOperation.Start("Release", asyncResult, DtmOperationExecutionType.ExclusiveAsynchronous);
            return asyncResult;
        }

        /// <see cref="IDeviceModel.EndRelease"/>
        /// <unitTest />
        public void EndRelease(IAsyncResult asyncResult)
        {
            DtmOperation dtmAsyncResult = (DtmOperation)asyncResult;
            // Blocks the caller until the release operation has finished.
            try
            {
                dtmAsyncResult.Wait();
            }
            finally
            {
                dtmAsyncResult.Dispose();
            }
        }

        /// <see cref="IDeviceModel.CreateDeviceModelRoleAccess"/>
        /// <unitTest />
        /// <unitTest exception="false" />
        public IDeviceModelRoleAccess CreateDeviceModelRoleAccess(Guid roleId)
        {
            throw new NotImplementedException();
        }

        /// <see cref="IDeviceModel.BeginCloseDeviceModelRoleAccess"/>
        /// <unitTest />
        /// <unitTest exception="false" />
        public IAsyncResult BeginCloseDeviceModelRoleAccess(Guid roleId, AsyncCallback callback, object asyncState)
        {
            throw new NotImplementedException();
        }

        /// <see cref="IDeviceModel.EndCloseDeviceModelRoleAccess"/>
        /// <unitTest />
        /// <unitTest exception="false" />
        public void EndCloseDeviceModelRoleAccess(IAsyncResult asyncResult)
        {
            throw new NotImplementedException();
        }

        #endregion
        #region IUserInterface Members

        /// <see cref="IDeviceModel.UserInterfaceConnector"/>
        /// <unitTest />
        public IUserInterfaceConnector UserInterfaceConnector
        {
            get { return this; }
        }

        #endregion

        #region ICommandFunctions Members

        /// <see cref="IDeviceModel.CommandFunction"/>
        /// <unitTest />
        /// <unitTest exception="false" />
        public ICommandFunction CommandFunction
        {
            get { return this; }
        }

        #endregion

        #region IDeviceData Members

        /// <see cref="IDeviceModel.DeviceData"/>
        /// <unitTest />
        /// <unitTest exception="false" />
        public virtual IDeviceData DeviceData
        {
            get { return _DeviceDataDummy;}
        }

        #endregion

        #region ICommuniactionController Members

        /// <see cref="IDeviceModel.CommunicationController"/>
        /// <unitTest />
        public ICommunicationController CommunicationController { get; private set; }

        /// <see cref="IDeviceModel.PossibleDeadlockDetected"/>
        /// <unitTest />
        /// <unitTest exception="true" />
        public void PossibleDeadlockDetected(DtmDiagnosticInformation diagnosticInformation)
        {
            // NOTE: Deadlock detection feature is optional.
        }

        #endregion

        #region INetworkData Members

        /// <see cref="IDeviceModel.NetworkData"/>
        /// <unitTest />
        /// <unitTest exception="false" />
        public INetworkData NetworkData
        {
            get { return _NetworkDataContainer; }
        }

        #endregion

        #region IInstanceData Members

        /// <see cref="IDeviceModel.InstanceData"/>
        /// <unitTest />
        /// <unitTest exception="false" />
        public virtual IInstanceData InstanceData
        {
            get { return _InstanceDataDummy; }
        }

        #endregion

        #region IProcessData Members

        /// <see cref="IDeviceModel.ProcessData"/>
        /// <unitTest />
        public IProcessData ProcessData
        {
            get { return null; }
        }

        #endregion

        #region IProcessImage Members

        /// <see cref="IDeviceModel.ProcessImage"/>
        /// <unitTest />
        public IProcessImage ProcessImage
        {
            get { return null; }
        }

        #endregion

        #region INetworkInfoValidation Members

        /// <see cref="IDeviceModel.NetworkInfoValidation"/>
        /// <unitTest />
        public INetworkInfoValidation NetworkInfoValidation
        {
            get { return null; }
        }

        #endregion

        #region IDeviceCustomConfiguration Members

        /// <see cref="IDeviceModel.DeviceCustomConfiguration"/>
        /// <unitTest />
        public IDeviceCustomConfiguration DeviceCustomConfiguration
        {
            get { return null; }
        }

        #endregion

        #region IInstanceCustomConfiguration Members

        /// <see cref="IDeviceModel.InstanceCustomConfiguration"/>
        /// <unitTest />
        public IInstanceCustomConfiguration InstanceCustomConfiguration
        {
            get { return null; }
        }

        #endregion

        #region IComparison Members

        /// <see cref="IDeviceModel.Comparison"/>
        /// <unitTest />
        public IComparison Comparison
        {
            get { return null; }
        }

        #endregion

        #region IReporting Members

        /// <see cref="IDeviceModel.Reporting"/>
        /// <unitTest />
        /// <unitTest exception="false" />
        public IReporting Reporting
        {
            get { return _ReportingDummy; }
        }

        #endregion

        #region IHardwareInformation Members

        /// <see cref="IDeviceModel.HardwareInformation"/>
        /// <unitTest />
        public IHardwareInformation HardwareInformation
        {
            get { return _HardwareInformationDummy; }
        }

        #endregion

        #region IDtmMessageConnector

        /// <see cref="IDeviceModel.DtmMessageConnector"/>
        /// <unitTest />
        ////[G1443] Provide ability to map IDeviceModel to corresponding .NET communication interfaces (MS-FDT-BH-0114)
        public IDtmMessageConnector DtmMessageConnector
        {
            get { return this; }
        }
        #endregion

        #region IChildDtmEvents Members

        /// <see cref="IDeviceModel.ChildDtmEvents"/>
        /// <unitTest />
        public IChildDtmEvents ChildDtmEvents
        {
            get { return _ChildDtmEventsDummy; }
        }
        #endregion

        #region IPorts Members

        /// <see cref="IDeviceModel.Ports"/>
        /// <unitTest />
        /// <unitTest exception="false" />
        public IPorts Ports { get { return this; } }

        #endregion

        #region IUserInterfaceConnector Members

        /// <see cref="IUserInterfaceConnector.BeginProcessMessages"/>
        /// <unitTest />
        public IAsyncResult BeginProcessMessages(IEnumerable<DtmRequestMessage> requestMessages, ProgressCallback<FdtList<DtmResponseMessage>> progressCallback, AsyncCallback callback, object asyncState)
        {
            var asyncResult = new DtmOperation<IEnumerable<DtmResponseMessage>>("ProcessUiMessages", (op, cancellationToken) =>
            {
                var responseMessages = new List<DtmResponseMessage>();
                foreach (var requestMessage in requestMessages)
                {
                    // Cancellation is checked only between messages. Messages not yet reached get
                    // no response, so the result can be shorter than the request list.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        DtmComponent.Logger.LogWarning(this, requestMessage.GetType() + " cancelled.");
                        break;
                    }

                    var responseMessage = ProcessDemoUiMessage(requestMessage, progressCallback, cancellationToken) ?? ProcessUiMessage(requestMessage, progressCallback, op, cancellationToken);
                    // Both return null for a message type they do not handle. The
                    // assertion only fires in debug builds, and in release builds a null entry
                    // goes into the response list.
                    Debug.Assert(responseMessage != null, "Unknown message type.");
                    responseMessages.Add(responseMessage);
                }

                return responseMessages;
            }, callback, asyncState);

            DtmComponent.DtmOperation.Start(asyncResult, DtmOperationExecutionType.ExclusiveAsynchronous);
            return asyncResult;
        }

        /// <see cref="IUserInterfaceConnector.CancelProcessMessages"/>
        /// <unitTest />
        public void CancelProcessMessages(IAsyncResult asyncResult)
        {
            // The UI path cancels through the static DtmOperation.Cancel, while the DTM message
            // path casts and cancels the typed operation directly.
            DtmOperation.Cancel(asyncResult);
        }

        /// <see cref="IUserInterfaceConnector.EndProcessMessages"/>
        /// <unitTest />
        public IEnumerable<DtmResponseMessage> EndProcessMessages(IAsyncResult asyncResult)
        {
            return DtmOperation<IEnumerable<DtmResponseMessage>>.End(asyncResult);
        }

        /// <see cref="IUserInterfaceConnector.RegisterUserInterface"/>
        /// <unitTest exception="false" />
        public virtual void RegisterUserInterface(int functionId, Guid invokeId)
        {
            // Dictionary.Add throws if the same invokeId is registered twice. A single function id
            // can be registered under several invoke ids.
            _RunningFunctions.Add(invokeId, functionId);

            Logger.LogVerbose(this, "RegisterUserInterface FunctionId={0}, InvokeId={1}. RunningFunctions.Count={2}", functionId, invokeId, _RunningFunctions.Count);

            // Each newly registered UI gets the current online-allowed state at once. The message
            // is sent only while at least one function is registered.
            SendUseOfOnlineFunctionAllowedMessage();
        }

        /// <see cref="IUserInterfaceConnector.UnregisterUserInterface"/>
        /// <unitTest exception="false" />
        public virtual void UnregisterUserInterface(Guid invokeId)
        {
            // Removing an invokeId that was never registered does nothing.
            _RunningFunctions.Remove(invokeId);

            Logger.LogVerbose(this, "UnregisterUserInterface InvokeId={0}. RunningFunctions.Count={1}", invokeId, _RunningFunctions.Count);
        }

        /// <see cref="IUserInterfaceConnector.KnownMessageTypes"/>
        /// <unitTest />
        public IEnumerable<Type> KnownMessageTypes
        {
            get { return _KnownUiMessageTypes; }
        }

        #endregion

        #region IDtmMessageConnector

        /// <see cref="IDtmMessageConnector.BeginProcessMessages"/>
        /// <unitTest />
        IAsyncResult IDtmMessageConnector.BeginProcessMessages(IEnumerable<DtmRequestMessage> requestMessages, ProgressCallback<FdtList<DtmResponseMessage>> progressCallback, AsyncCallback callback, object asyncState)
        {
            var asyncResult = new DtmOperation<IEnumerable<DtmResponseMessage>>("DeviceModel.ProcessDtmMessages", (op, cancellationToken) =>
            {
                var responseMessages = new List<DtmResponseMessage>();
                foreach (var requestMessage in requestMessages)
                {
                    // Unlike the UI path, this loop does not check the cancellation token between
                    // messages; only the handler receives it.
                    var responseMessage = ProcessDtmMessage(requestMessage, progressCallback, op, cancellationToken);
                    Debug.Assert(responseMessage != null, "Unknown message type.");
                    responseMessages.Add(responseMessage);
                }

                return responseMessages;
            }, callback, asyncState);

            DtmComponent.DtmOperation.Start(asyncResult, DtmOperationExecutionType.ExclusiveAsynchronous);
            return asyncResult;
        }

        /// <see cref="IDtmMessageConnector.CancelProcessMessages"/>
        /// <unitTest />
        void IDtmMessageConnector.CancelProcessMessages(IAsyncResult asyncResult)
        {
            if (asyncResult == null)
                throw new ArgumentNullException(nameof(asyncResult));
            ((DtmOperation<IEnumerable<DtmResponseMessage>>) asyncResult).Cancel();
        }

        /// <see cref="IDtmMessageConnector.EndProcessMessages"/>
        /// <unitTest />
        IEnumerable<DtmResponseMessage> IDtmMessageConnector.EndProcessMessages(IAsyncResult asyncResult)
        {
            return DtmOperation<IEnumerable<DtmResponseMessage>>.End(asyncResult);
        }

        /// <see cref="IDtmMessageConnector.KnownMessageTypes"/>
        /// <unitTest />
        IEnumerable<Type> IDtmMessageConnector.KnownMessageTypes
        {
            get { return _KnownDtmMessageTypes; }
        }
        #endregion

        #region ICommandFunction Members

        /// <see cref="ICommandFunction.BeginExecute"/>
        /// <unitTest />
        IAsyncResult ICommandFunction.BeginExecute(int functionId, FdtList<FunctionArgument> parameters, ProgressCallback progress, AsyncCallback callback, object asyncState)
        {
            var asyncResult = new DtmOperation<FunctionResult>("DeviceModel.ExecuteCommandFunction", (op, cancellationToken) =>
            {
                var commandProgress = new Action<string, int>((message, percent) =>
                {
                    var progressInfo = new ProgressInfo(percent) { Message = message };
                    progress(progressInfo, asyncState);
                });

                // The demo handler gets the first chance. It returns null for ids it does not own,
                // and then the derived class handles the function.
                var functionResult = 
                    
                    ExecuteDemoCommandFunction(functionId, parameters, commandProgress, op, cancellationToken) ??
                    
                    ExecuteCommandFunction(functionId, parameters, commandProgress, op, cancellationToken);

                // A null result from both handlers is turned into an exception, so EndExecute
                // never returns null.
                if (functionResult == null)
                    throw new FdtInvalidDataObjectException($"The command function id={functionId} has returned invalid result. The result is null.");
                return functionResult;
            }, callback, asyncState);

            DtmComponent.DtmOperation.Start(asyncResult, DtmOperationExecutionType.ExclusiveAsynchronous);
            return asyncResult;
        }

        /// <see cref="ICommandFunction.CancelExecute"/>
        /// <unitTest />
        void ICommandFunction.CancelExecute(IAsyncResult asyncResult)
        {
            if (asyncResult == null)
                throw new ArgumentNullException(nameof(asyncResult));
            ((DtmOperation<FunctionResult>) asyncResult).Cancel();
        }

        /// <see cref="ICommandFunction.EndExecute"/>
        /// <unitTest />
        FunctionResult ICommandFunction.EndExecute(IAsyncResult asyncResult)
        {
            if (asyncResult == null)
                throw new ArgumentNullException(nameof(asyncResult));
            var dtmAsyncResult = (DtmOperation<FunctionResult>) asyncResult;

            try
            {
                return dtmAsyncResult.GetResult();
            }
            finally
            {
                // The operation is disposed even when GetResult throws, so each operation can be
                // ended only once.
                dtmAsyncResult.Dispose();
            }
        }
        #endregion

        #region IStaticFunction Members

        /// <see cref="IStaticFunction.BeginExecute"/>
        /// <unitTest />
        /// <unitTest exception="false" />
        IAsyncResult IStaticFunction.BeginExecute(int functionId, FdtList<FunctionArgument> parameters, ProgressCallback progress, AsyncCallback callback, object asyncState)
        {
            var asyncResult = new DtmOperation<FunctionResult>("DeviceModel.ExecuteStaticFunction", (op, cancellationToken) =>
            {
                var commandProgress = new Action<string, int>((message, percent) =>
                {
                    var progressInfo = new ProgressInfo(percent) { Message = message };
                    progress(progressInfo, asyncState);
                });

                // Same order as for command functions: the demo static function first, then the
                // derived class.
                var functionResult =
                    
                    ExecuteDemoStaticFunction(functionId, parameters, commandProgress, op, cancellationToken) ??
                    
                    ExecuteStaticFunction(functionId, parameters, commandProgress, op, cancellationToken);

                if (functionResult == null)
                    throw new FdtInvalidDataObjectException($"The static function id={functionId} has returned invalid result. The result is null.");
                return functionResult;
            }, callback, asyncState);

            DtmComponent.DtmOperation.Start(asyncResult, DtmOperationExecutionType.ExclusiveAsynchronous);
            return asyncResult;
        }

        /// <see cref="IStaticFunction.Init"/>
        /// <unitTest />
        void IStaticFunction.Init(Guid staticFunctionTag, string dtmRootPath, ITrace trace, TraceEventType traceLevel)
        {
        }

        /// <see cref="IStaticFunction.BeginRelease"/>
        /// <unitTest />
        /// <unitTest exception="false" />
        IAsyncResult IStaticFunction.BeginRelease(ProgressCallback progress, AsyncCallback callback, object asyncState)
        {
            var asyncResult = new DtmOperation("ReleaseStaticFunction", context =>
            {
            }, callback, asyncState);

            DtmComponent.DtmOperation.Start(asyncResult, DtmOperationExecutionType.ExclusiveAsynchronous);
            return asyncResult;
        }

        /// <see cref="IStaticFunction.CancelExecute"/>
        /// <unitTest />
        /// <unitTest exception="false" />
        void IStaticFunction.CancelExecute(IAsyncResult asyncResult)
        {
            if (asyncResult == null)
                throw new ArgumentNullException(nameof(asyncResult));
            ((DtmOperation<FunctionResult>) asyncResult).Cancel();
        }

        /// <see cref="IStaticFunction.EndExecute"/>
        /// <unitTest />
        /// <unitTest exception="false" />
        FunctionResult IStaticFunction.EndExecute(IAsyncResult asyncResult)
        {
            if (asyncResult == null)
                throw new ArgumentNullException(nameof(asyncResult));
            var dtmAsyncResult = (DtmOperation<FunctionResult>) asyncResult;

            try
            {
                return dtmAsyncResult.GetResult();
            }
            finally
            {
                // Disposed after the result has been read or has thrown. The async result cannot
                // be used after this.
                dtmAsyncResult.Dispose();
            }
        }

        #endregion

        #region IPorts Members

        /// <see cref="IPorts.BeginGetPortInfo"/>
        /// <unitTest />
        /// <unitTest exception="false" />
        public IAsyncResult BeginGetPortInfo(AsyncCallback callback, object asyncState)
        {
            var asyncResult = new DtmOperation<PortInfo>("DeviceModel.GetPortInfo", GetPortInfo, callback, asyncState);
            DtmComponent.DtmOperation.Start(asyncResult, DtmOperationExecutionType.ExclusiveAsynchronous);
            return asyncResult;
        }

        /// <see cref="IPorts.EndGetPortInfo"/>
        /// <unitTest />
        /// <unitTest exception="false" />
        public PortInfo EndGetPortInfo(IAsyncResult asyncResult)
        {
            if (asyncResult == null)
                throw new ArgumentNullException(nameof(asyncResult));
            var dtmAsyncResult = (DtmOperation<PortInfo>)asyncResult;

            try
            {
                return dtmAsyncResult.GetResult();
            }
            finally
            {
                // Disposed once the port info has been read, whether or not GetResult threw.
                dtmAsyncResult.Dispose();
            }
        }

        #endregion
        #endregion
        #region Accessors

        /// <see cref="IDeviceModel.DtmComponent"/>
        /// <unitTest />
        public IDtmComponent DtmComponent { get; private set; }
        
        /// <summary>
        /// Gets the logger of this DTM component.
        /// </summary>
        /// <unitTest />
        public IDtmLogger Logger
        {
            get { return DtmComponent.Logger; }
        }

        /// <summary>
        /// Returns a value indicating whether any instance of the specified EDD function is running currently.
        /// </summary>
        /// <param name="functionId">The EDD id of the function to be checked.</param>
        /// <returns>true if any instance of the function is running, false otherwise.</returns>
        /// <unittest>DeviceModelBaseTest.IsFunctionRunning</unittest>
        public bool IsFunctionRunning(int functionId)
        {
            // True when any registered invoke id maps to this function id.
            return _RunningFunctions.Any(runningFunction => runningFunction.Value == functionId);
        }

        /// <summary>
        /// Returns a value indicating whether any function is currently running.
        /// </summary>
        /// <returns>true if any function is running, false otherwise.</returns>
        /// <unittest>DeviceModelBaseTest.HasRunningFunctions</unittest>
        public bool HasRunningFunctions()
        {
            bool value = _RunningFunctions.Any();
            Logger.LogVerbose(this, "HasRunningFunctions={0}", value);
            return value;
        }

        /// <summary>
        /// Returns a value indicating whether any online function is currently running.
        /// </summary>
        /// <returns>true if any online function is running, false otherwise.</returns>
        /// <unittest>DeviceModelBaseTest.HasRunningOnlineFunctions</unittest>
        public bool HasRunningOnlineFunctions()
        {
            // OnlineFunctions is evaluated once for each running function, so a derived getter
            // that builds a new sequence is rebuilt on every check.
            bool value = _RunningFunctions.Any(runningFunction => OnlineFunctions.Contains(runningFunction.Value));
            Logger.LogVerbose(this, "HasRunningFunctions={0}", value);
            return value;
        }

        /// <summary>
        /// Returns a snapshot of the invokeIds of the currently running functions.
        /// </summary>
        /// <returns>The invokeIds of the currently running functions.</returns>
        public Guid[] GetRunningFunctionInvokeIds()
        {
            // Copies the keys into an array, so callers can iterate while functions register or
            // unregister.
            return _RunningFunctions.Keys.ToArray();
        }

        /// <summary>
        /// Indicates whether Use of Online Function is Allowed.
        /// </summary>
        /// <param name="value">The value to set.</param>
        /// <param name="errorMessage">The error message to use.</param>
        /// <unitTest>DeviceModelBaseTest.SetUseOfOnlineFunctionAllowed</unitTest>
        public void SetUseOfOnlineFunctionAllowed(bool value, string errorMessage = null)
        {
            Logger.LogVerbose(this, "SetUseOfOnlineFunctionAllowed={0} (ErrorMessage={1})", value, errorMessage);
            // A null error message is stored as an empty string, so the message sent to the UI
            // never carries null.
            errorMessage = errorMessage ?? string.Empty;
            _UseOfOnlineFunctionAllowed = value;
            _UseOfOnlineFunctionAllowedErrorMessage = errorMessage;
            // The new state reaches the UIs only if a function is running. Otherwise the state is
            // just stored and sent when the next UI registers.
            SendUseOfOnlineFunctionAllowedMessage();
        }

        /// <summary>
        /// Enables all online functions of the DTM.
        /// </summary>
        /// <param name="isOnline"></param>
        /// <unitTest>DeviceModelBaseTest.EnableOnlineFunctions</unitTest>
        internal void EnableOnlineFunctions(bool isOnline = true)
        {
            Logger.LogVerbose(this, "EnableOnlineFunctions...");
            // Only functions whose ids are in OnlineFunctions are changed. The function set is
            // then published again so the frame sees the change.
            SetOnlineFunctionsEnabled(Functions.FunctionItems, true);
            DtmComponent.Functions.SetFunctions(Functions);
            // With isOnline false the online functions are enabled in the menu, but their use is
            // still reported as not allowed, with the no-connection text.
            SetUseOfOnlineFunctionAllowed(isOnline, isOnline ? string.Empty : ParametersNotAvailableNoConnection);
        }

        /// <summary>
        /// Disables all online functions of the DTM.
        /// </summary>
        /// <param name="errorMessage"></param>
        /// <unitTest>DeviceModelBaseTest.DisableOnlineFunctions</unitTest>
        internal void DisableOnlineFunctions(string errorMessage = null)
        {
            Logger.LogVerbose(this, "DisableOnlineFunctions... (ErrorMessage={0})", errorMessage ?? ParametersNotAvailableNoConnection);
            SetOnlineFunctionsEnabled(Functions.FunctionItems, false);
            DtmComponent.Functions.SetFunctions(Functions);
            // With no error message given, the standard no-connection text is both logged and
            // stored.
            SetUseOfOnlineFunctionAllowed(false, errorMessage ?? ParametersNotAvailableNoConnection);
        }

        /// <summary>
        /// Frees all resources used by DTM object.
        /// </summary>
        /// <param name="deleteInstance"></param>
        /// <unitTest><para>ReleaseTest.Release_CancelAsyncOperation_CancelsAsyncOperation</para><para>ReleaseTest.Release_ChildTopology_ReleasesChildTopology</para></unitTest>
        protected virtual void Release(bool deleteInstance)
        {
            // Waits for every running operation except those in the "Release" group. The release
            // operation itself is started in that group, so it does not wait on itself.
            DtmComponent.DtmOperation.WaitAll(groupName => groupName != "Release");
        }

        /// <summary>
        /// Retrieves the DTM type configuration for the active device.
        /// </summary>
        /// <returns>DTM type configuration for the active device.</returns>
        /// <unitTest exception="false" />
        protected ITypeConfiguration GetActiveTypeConfiguration()
        {
            return DtmComponent.RuntimeInformation.GetDeviceType(DtmComponent.RuntimeInformation.ActiveDeviceType);
        }

        /// <summary>
        /// Returns whether communication with the device is allowed (true) or it is still some communication
        /// ongoing like a connecting operation (false).
        /// </summary>
        /// <unitTest>DeviceModelBaseTest.UseOfOnlineFunctionAllowed</unitTest>
        protected bool IsCommunicationAllowed
        {
            // Always false, so every UseOfOnlineFunctionAllowedMessage reports communication as
            // not allowed.
            get { return false; }
        }

        /// <summary>
        /// Indicates whether Use of Online Function is Allowed.
        /// </summary>
        /// <unitTest>DeviceModelBaseTest.UseOfOnlineFunctionAllowed</unitTest>
        protected bool UseOfOnlineFunctionAllowed
        {
            get { return _UseOfOnlineFunctionAllowed; }
        }

        /// <summary>
        /// Sends a UseOfOnlineFunctionAllowedMessage if any function is running.
        /// </summary>
        /// <unitTest>DeviceModelBaseTest.SendUseOfOnlineFunctionAllowedMessage</unitTest>
        protected void SendUseOfOnlineFunctionAllowedMessage()
        {
            if (HasRunningFunctions())
            {
                DtmComponent.Functions.SendUiFunctionEvent(new UseOfOnlineFunctionAllowedMessage(IsCommunicationAllowed, _UseOfOnlineFunctionAllowed, _UseOfOnlineFunctionAllowedErrorMessage));
            }
        }

        /// <summary>Registers the user-defined message type to the device model for ability to
        ///          use this message type for the sending via IPC.</summary>
        /// <remarks>This method must be called in the constructor, because
        ///          an inheritor adds well-known message types in its constructor (MS-FDT-BH-0016).</remarks>
        /// <param name="messageType">The message type to add.</param>
        /// <unitTest>DeviceModelBaseTest.AddKnownUiMessageType</unitTest>
        protected void AddKnownUiMessageType(Type messageType)
        {
            // Duplicates are not filtered; the list keeps each type as often as it is added.
            _KnownUiMessageTypes.Add(messageType);
        }

        /// <summary>Registers the user-defined message type to the device model for ability to
        ///          use this message type for the sending via IPC.</summary>
        /// <remarks>This method must be called in the constructor, because
        ///          an inheritor adds well-known message types in its constructor (MS-FDT-BH-0016).</remarks>
        /// <param name="messageType">The message type to add.</param>
        /// <unitTest>DeviceModelBaseTest.AddKnownDtmMessageType</unitTest>
        protected void AddKnownDtmMessageType(Type messageType)
        {
            // The DTM message list starts empty; derived classes add their own types here.
            _KnownDtmMessageTypes.Add(messageType);
        }


        /// <summary>
        /// Creates an UI function structure from EDD file. 
        /// Function descriptions (localized) are taken from language specific description file.
        /// </summary>
        /// <value>The function structure.</value>
        /// <unitTest>DeviceModelBaseTest.Functions</unitTest>
        protected FunctionInfo Functions
        {
            get { return _Functions; }
            set { 
                // Every assignment also publishes the value to the DTM component, so the value
                // must be assigned only after DtmComponent is set.
                _Functions = value;
                DtmComponent.Functions.SetFunctions(_Functions);
            }
        }

        /// <summary>Processes an incoming UI message.</summary>
        /// <param name="requestMessage">The incoming message.</param>
        /// <param name="progressCallback">The callback for the progress of the operation.</param>
        /// <param name="asyncOperationContext">The context to access other operations.</param>
        /// <param name="cancellationToken">Is used to determine that the operation was cancelled.</param>
        /// <returns>The response UI message or null if the incoming message type is unknown.</returns>
        /// <unitTest>DeviceModelBaseTest.ProcessUiMessage</unitTest>
        protected virtual DtmResponseMessage ProcessUiMessage(DtmRequestMessage requestMessage, ProgressCallback<FdtList<DtmResponseMessage>> progressCallback, DtmOperationContext asyncOperationContext, DtmOperationCancellationToken cancellationToken)
        {
            // Stays null for any message type other than connect, cancel connect and disconnect.
            DtmResponseMessage responseMessage = null;

            // check for messages from HMI
            if (requestMessage is ConnectRequestMessage)
            {
                responseMessage = ProcessConnectRequestMessage(((ConnectRequestMessage) requestMessage));
            }
            else if (requestMessage is CancelConnectRequestMessage)
            {
                responseMessage = ProcessCancelConnectRequestMessage(((CancelConnectRequestMessage)requestMessage));
            }
            else if (requestMessage is DisconnectRequestMessage)
            {
                responseMessage = ProcessDisconnectRequestMessage(((DisconnectRequestMessage)requestMessage));
            }

            return responseMessage;
        }

        /// <summary>Processes an incoming DTM message.</summary>
        /// <param name="requestMessage">The incoming message.</param>
        /// <param name="progressCallback">The callback for the progress of the operation.</param>
        /// <param name="asyncOperationContext">The context to access other operations.</param>
        /// <param name="cancellationToken">Is used to determine that the operation was cancelled.</param>
        /// <returns>The response DTM message or null if the incoming message type is unknown.</returns>
        /// <unitTest exception="false" />
        protected virtual DtmResponseMessage ProcessDtmMessage(DtmRequestMessage requestMessage, ProgressCallback<FdtList<DtmResponseMessage>> progressCallback, DtmOperationContext asyncOperationContext, DtmOperationCancellationToken cancellationToken)
        {
            return null;
        }

        /// <summary>Gets the status port infos from the communication controller of the DTM.</summary>
        /// <param name="context">The context to access other operations.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The status informations from the communication controller.</returns>
        /// <unitTest exception="false" />
        protected virtual PortInfo GetPortInfo(DtmOperationContext context, DtmOperationCancellationToken cancellationToken)
        {
            return new PortInfo();
        }

        /// <summary>Loads the persistent data from dataset and deserialize it to a data contract type.
        ///          Data contract instance can be used by calling <see cref="SavePersistentData"/>.</summary>
        /// <param name="key">The session relevant key of the data.</param>
        /// <param name="dataType">The type identifies the data contract.</param>
        /// <returns>The deserialized data contract instance.</returns>
        protected IExtensibleDataObject LoadPersistentData(string key, Type dataType)
        {
            Logger.LogVerbose(this, "LoadPersistentData... (Key={0})", key);

            IExtensibleDataObject data;
            IDataSubset dataSubset;
            // A missing key is an error rather than an empty result: this method never returns
            // null.
            if (DtmComponent.Dataset.InstanceData.TryGetValue(key, out dataSubset))
            {
                var serializedData = dataSubset.ReadData();

                try
                {
                    // The stream is opened read-only over the stored bytes, so deserializing does
                    // not modify them.
                    using (var stream = new MemoryStream(serializedData, false))
                    {
                        var dcs = new DataContractSerializer(dataType);
                        // The cast assumes that the type read is an IExtensibleDataObject; any
                        // failure is wrapped in an InvalidOperationException below.
                        data = (IExtensibleDataObject)dcs.ReadObject(stream);
                    }
                }
                catch (Exception e)
                {
                    throw new InvalidOperationException("Failed to deserialize persistent data object.", e);
                }
            }
            else
            {
                throw new InvalidOperationException("Failed to find persistent data object key in DTM dataset.");
            }

            return data;
        }

        /// <summary>Serializes the given data contract instance to a persistent storage.</summary>
        /// <param name="key">The session relevant key of the data.</param>
        /// <param name="data">The data contract instance.</param>
        protected void SavePersistentData(string key, IExtensibleDataObject data)
        {
            Logger.LogVerbose(this, "SavePersistentData... (Key={0})", key);

            // Serialize the demo dataset
            byte[] serializedData;
            try
            {
                using (var stream = new MemoryStream())
                {
                    // Serializes using the runtime type of the instance, which must match the type
                    // later passed to LoadPersistentData.
                    var dcs = new DataContractSerializer(data.GetType());
                    dcs.WriteObject(stream, data);
                    serializedData = stream.ToArray();
                }
            }
            catch (Exception e)
            {
                throw new InvalidOperationException("Failed to serialize persistent data object.", e);
            }

            // Save the data
            var lockResult = DtmComponent.Dataset.StartTransaction();
            if (!lockResult.IsLocked)
            {
                // If the lock is not granted at once, the save fails. Nothing is queued for later.
                throw new NotImplementedException("Asynchronous saving of persistent data object is not implemented.");
            }
            try
            {
                var instanceData = DtmComponent.Dataset.InstanceData;

                IDataSubset dataSubset;
                // Overwrites an existing subset, or adds the key the first time it is saved.
                if (instanceData.TryGetValue(key, out dataSubset))
                {
                    dataSubset.WriteData(serializedData);
                }
                else
                {
                    instanceData.Add(key, serializedData);
                }
            }
            finally
            {
                // The transaction is closed even when the write throws, so the dataset lock is
                // always released.
                DtmComponent.Dataset.CloseTransaction(true);
            }
        }

        /// <summary>
        /// Creates and saves the demo dataset for a new instance, or loads and validates it for a
        /// loaded one.
        /// </summary>
        private void ProcessDemoDataset(DatasetState datasetState)
        {
            switch (datasetState)
            {
                case DatasetState.New:
                    // Sets the dataset format in its own transaction first. SavePersistentData
                    // then opens a second transaction for the demo data.
                    var lockResult = DtmComponent.Dataset.StartTransaction();
                    if (!lockResult.IsLocked)
                    {
                        throw new FdtOperationFailedException(String.Format("Locking of StartTransaction failed. Error Message : {0}", lockResult.Message));
                    }
                    var typeConfigInfo = GetActiveTypeConfiguration();
                    DtmComponent.Dataset.FormatId = typeConfigInfo.DatasetFormatId.Value;
                    DtmComponent.Dataset.CloseTransaction(true);
                    CreateDemoDataset();
                    SavePersistentData("DemoDataset", DemoDataset);
                    break;
                case DatasetState.Load:
                    DemoDataset = (DemoDeviceDataset) LoadPersistentData("DemoDataset", typeof (DemoDeviceDataset));
                    // A loaded dataset must carry the same constant that CreateDemoDataset writes
                    // (345). Any other value means the stored data does not match and loading
                    // fails.
                    if (!(DemoDataset.DemoConstVariable == DemoConstVariableValue))
                    {
                        throw new FdtOperationFailedException("The DemoConstVariable data of the loaded DemoDeviceDataset is not equal to the saved data.");
                    }
                    break;
                // Load20 and Restore states leave DemoDataset unset.
                case DatasetState.Load20:
                    break;
                case DatasetState.Restore:
                    break;
                default:
                    throw new ArgumentOutOfRangeException("datasetState");
            }
        }

        /// <summary>
        /// Enables or disables the online functions in the specified function item.
        /// </summary>
        /// <param name="functions">A collection of function items. This might 
        /// be either the main function collection of a specific derived
        /// class, or a sub-group. Note that this function is called
        /// recursively. </param>
        /// <param name="enabled">The new status of functions identified as 
        /// being online functions. All other functions in the function group
        /// are not touched. </param>
        private void SetOnlineFunctionsEnabled(IEnumerable<FunctionItem> functions, bool enabled)
        {
            foreach (FunctionItem functionItem in functions)
            {
                // Only UiFunction items carry a function id. Groups are searched recursively, and
                // other item kinds are skipped.
                if (functionItem is UiFunction)
                {
                    // Functions not listed in OnlineFunctions keep their current Enabled value.
                    if (OnlineFunctions.Contains(((UiFunction)functionItem).FunctionId))
                        functionItem.Enabled = enabled;
                }
                else if (functionItem is FunctionGroup)
                {
                    SetOnlineFunctionsEnabled(((FunctionGroup)functionItem).FunctionItems, enabled);
                }
            }
        }

        /// <summary>Processes an incoming ConnectRequestMessage.</summary>
        /// <remarks>Note the algorithm has to ensure the response message ConnectResponseMessage.Address
        ///          is valid address.</remarks>
        /// <param name="message">The incoming message.</param>
        /// <returns>The response DTM message.</returns>
        private DtmResponseMessage ProcessConnectRequestMessage(ConnectRequestMessage message)
        {
            Logger.LogVerbose(this, "ProcessConnect...");
            ConnectResponseMessage responseMessage = null;

            // Without a parent communication channel, the connect request is answered with
            // InvalidState.
            if (DtmComponent.ParentCommunicationChannel == null)
            {
                Logger.LogVerbose(this, "ProcessConnect - ParentCommunicationChannel == null");
                responseMessage = new ConnectResponseMessage(ConnectResponseMessage.EnumConnectResult.InvalidState, true, "Connecting is not allowed in \"Running\" state.");
            }
            else
            {
                try
                {
                }
                catch (Exception)
                {
                }
            }

            return responseMessage;
        }

        /// <summary>
        /// Processes an incoming CancelConnectRequestMessage.
        /// </summary>
        /// <param name="message">The incoming message.</param>
        /// <returns>The response DTM message.</returns>
        private DtmResponseMessage ProcessCancelConnectRequestMessage(CancelConnectRequestMessage message)
        {
            return new CancelConnectResponseMessage();
        }

        /// <summary>
        /// Processes an incoming DisconnectRequestMessage.
        /// </summary>
        /// <param name="message">The incoming message.</param>
        /// <returns>The response DTM message.</returns>
        private DtmResponseMessage ProcessDisconnectRequestMessage(DisconnectRequestMessage message)
        {
            DisconnectResponseMessage responseMessage = null;

            return responseMessage;
        }

        #region DemoDataset
        public DemoDeviceDataset DemoDataset { get; private set; }

        /// <summary>
        /// Builds the initial demo dataset that is saved for a new instance. DemoConstVariable is
        /// later used to validate the dataset on load.
        /// </summary>
        private void CreateDemoDataset()
        {
            var hartBasicFamilyId = HartBasicInfo.ProtocolId;
            // Uses the first network data item that the container provides for the HART protocol.
            var hartBasicNetworkData = (Fdt.Dtm.Network.NetworkData)NetworkData.GetNetworkDataInfo(HartBasicInfo.ProtocolId).NetworkDataItems[0];
            // The demo device uses HART polling address 1 with fixed short and long tags.
            var hartBasicDeviceAddress = new DeviceAddress<HartDeviceAddress>(hartBasicNetworkData.Id, new HartDeviceAddress(1, "shortTag", "longTag"));
            var deviceAddressInfo = new AddressInfo(hartBasicFamilyId) {DeviceAddresses = new FdtList<DeviceAddress>(hartBasicDeviceAddress)};

            DemoDataset = new DemoDeviceDataset
            {
                DemoConstVariable = DemoConstVariableValue,
                Variable1 = "My initial string",
                Variable2 = 10,
                Variable3 = new EddEnum(2, new List<string> { "My string 1", "My string 2", "My string 3", "My string 4" }),
                DeviceAddresses = deviceAddressInfo
            };

            var dtmSystemTag = DtmComponent.RuntimeInformation.DtmSystemTag;

        }

        private DtmResponseMessage ProcessDemoUiMessage(DtmRequestMessage requestMessage, ProgressCallback<FdtList<DtmResponseMessage>> progressCallback, DtmOperationCancellationToken cancellationToken)
        {
            // Returns null for any message type that is not one of the demo requests below.
            DtmResponseMessage responseMessage = null;

            // check for messages from HMI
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
            else if (requestMessage is OpenDynamicFunctionRequestMessage)
            {
                responseMessage = ProcessOpenDynamicFunctionRequestMessage((OpenDynamicFunctionRequestMessage)requestMessage);
            }
            return responseMessage;
        }

        private void UpdateVariables()
        {
            var variableContainer = new VariableContainer(DemoDataset.Variable1, DemoDataset.Variable2, DemoDataset.Variable3);
            DtmComponent.Functions.SendUiFunctionEvent(new VariableUpdateMessage(variableContainer));
        }

        private DtmResponseMessage ProcessReadVariable()
        {
            UpdateVariables();
            return new TriggerVariableUpdateResponseMessage();
        }

        private DtmResponseMessage ProcessWriteVariable(WriteVariableRequestMessage message)
        {
            // The three values are saved to the dataset first and only then pushed to the UIs, so
            // the UIs never see values that were not persisted.
            DemoDataset.Variable1 = message.VarialbleContainer.Variable1;
            DemoDataset.Variable2 = message.VarialbleContainer.Variable2;
            DemoDataset.Variable3 = message.VarialbleContainer.Variable3;
            SavePersistentData("DemoDataset", DemoDataset);
            UpdateVariables();
            return new WriteVariableResponseMessage();
        }

        private DtmResponseMessage ProcessStartCustomTask(ProgressCallback<FdtList<DtmResponseMessage>> progressCallback, DtmOperationCancellationToken cancellationToken)
        {
            if (progressCallback == null)
                throw new ArgumentNullException(nameof(progressCallback));

            // One hundred steps of 50 ms each, about 5 seconds in all. Cancellation is checked
            // before each step.
            for (int progress = 1; progress <= 100; progress++)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }
                Thread.Sleep(50);
                progressCallback(new ProgressInfo<FdtList<DtmResponseMessage>>(progress), null);
            }

            // The response reports whether the loop stopped because of a cancel request.
            return new StartCustomTaskResponseMessage {Cancelled = cancellationToken.IsCancellationRequested};
        }

        private DtmResponseMessage ProcessReadCommunicationSettings()
        {
            var useIncomingSequentialCommunicationQuery = DemoDataset.UseIncomingSequentialCommunication;
            var useOutgoingSequentialCommunicationQuery = DemoDataset.UseOutgoingSequentialCommunication;
            return new ReadCommunicationSettingsResponseMessage(useIncomingSequentialCommunicationQuery, useOutgoingSequentialCommunicationQuery);
        }

        private DtmResponseMessage ProcessWriteIncomingCommunicationSettings(DtmRequestMessage message)
        {
            var writeMessage = (WriteIncomingCommunicationSettingsRequestMessage)message;
            DemoDataset.UseIncomingSequentialCommunication = writeMessage.UseSequentialCommunication;
            SavePersistentData("DemoDataset", DemoDataset);
            return new WriteIncomingCommunicationSettingsResponseMessage();
        }

        private DtmResponseMessage ProcessWriteOutgoingCommunicationSettings(DtmRequestMessage message)
        {
            var writeMessage = (WriteOutgoingCommunicationSettingsRequestMessage)message;
            DemoDataset.UseOutgoingSequentialCommunication = writeMessage.UseSequentialCommunication;
            SavePersistentData("DemoDataset", DemoDataset);
            return new WriteOutgoingCommunicationSettingsResponseMessage();
        }

        private DtmResponseMessage ProcessShowFrameMessageBox(DtmRequestMessage message)
        {
            var messageBoxMesage = (ShowFrameMessageBoxRequestMessage)message;

            var frameUiInterface = DtmComponent.FrameApplication.FrameUi;
            // A frame without a UI interface still gets a normal response; the message box is just
            // not shown.
            if (frameUiInterface != null)
                frameUiInterface.ShowMessageBox(messageBoxMesage.MessageText);
            return new ShowFrameMessageBoxResponseMessage();
        }

        private DtmResponseMessage ProcessShowFrameProgress(DtmRequestMessage message)
        {
            var frameProgressMessage = (ShowFrameProgressRequestMessage)message;

            var frameUiInterface = DtmComponent.FrameApplication.FrameUi;
            if (frameUiInterface != null)
            {
                // Only one frame progress demo runs at a time. A new request first cancels a
                // previous operation that is still running.
                if (_FrameProgressOperation != null && !_FrameProgressOperation.IsCompleted)
                {
                    try
                    {
                        // Cancel can throw if the operation finishes between the IsCompleted check
                        // and this call, so that failure is ignored.
                        _FrameProgressOperation.Cancel();
                    }
                    catch (FdtCancelFailedException)
                    {
                        // Probably finished already
                    }
                }

                // The progress loop runs as its own exclusive asynchronous operation, so the
                // response message below is returned without waiting for it.
                _FrameProgressOperation = new DtmOperation("FrameProgress", (context, cancellationToken) =>
                {
                    var progressUi = frameUiInterface.ShowProgress("Frame Progress Example",
                                 () =>
                                 {
                                     // The frame's cancel callback cancels the operation itself,
                                     // and the loop below sees it through the token on its next
                                     // check. Returning true accepts the cancel request.
                                     _FrameProgressOperation.Cancel();
                                     return true;
                                 });
                    for (int i = 0; i < 100; i++)
                    {
                        progressUi.UpdateProgress(new ProgressInfo(i));
                        Thread.Sleep(50);
                        if (cancellationToken.IsCancellationRequested)
                        {
                            break;
                        }
                    }
                    // The progress UI is disposed whether the loop ran to the end or stopped on
                    // cancel.
                    progressUi.Dispose();
                });
                DtmComponent.DtmOperation.Start(_FrameProgressOperation, DtmOperationExecutionType.ExclusiveAsynchronous);
            }

            DtmResponseMessage responseMessage = new ShowFrameProgressResponseMessage();
            return responseMessage;
        }

        private FunctionResult ExecuteDemoCommandFunction(int functionId, IEnumerable<FunctionArgument> parameters, Action<string, int> progress, DtmOperationContext context, DtmOperationCancellationToken cancellationToken)
        {
            if (functionId == KnownDemoFunctions.DemoCommandFunction.Id)
            {
                var count = 1;
                var total = parameters.Count();
                foreach (FunctionArgument param in parameters)
                {
                    // Cancellation ends the operation with an exception here, unlike the custom
                    // task, which returns a Cancelled flag.
                    cancellationToken.ThrowIfCancellationRequested();

                    // Integer percentage of arguments handled so far; with 3 arguments it reports
                    // 33, 66, 100. An empty argument list never enters the loop, so the division
                    // by zero is never reached.
                    int percentage = 100 * count / total;
                    string message = $"Input Parameter {count}: Id={param.Id}, Value={param.Value}";
                    progress(message, percentage);
                    Thread.Sleep(500);

                    count++;
                }

                FunctionResult functionResult = new FunctionResult();
                return functionResult;
            }

            return null;
        }

        private FunctionResult ExecuteDemoStaticFunction(int functionId, IEnumerable<FunctionArgument> parameters, Action<string, int> progress, DtmOperationContext context, DtmOperationCancellationToken cancellationToken)
        {
            if (functionId == KnownDemoFunctions.DemoStaticFunction.Id)
            {
                // Steps of 20 up to and including 100 give six progress reports: 0, 20, 40, 60,
                // 80, 100.
                for (int i = 0; i < 101; i += 20)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    progress($"The '{KnownDemoFunctions.DemoStaticFunction.Name}' static function is in progress", i);
                    Thread.Sleep(500);
                }

                // The demo static function returns a single result argument, id 1 with value "1".
                var functionResult = new FunctionResult { ResultParameters = new FdtList<FunctionArgument> { new FunctionArgument(1, "1") } };

                return functionResult;
            }

            return null;
        }
        #endregion

        #region DynamicFunction
        /// <summary>
        /// Index 0 holds the default value, so the demo dynamic functions 1 to 9 sit at indexes 1
        /// to 9.
        /// </summary>
        private static readonly DtmFunction[] DynamicFunctionPool = new[]{default(DtmFunction), KnownDemoFunctions.WfcDemoDynamicFunction1, KnownDemoFunctions.WfcDemoDynamicFunction2, KnownDemoFunctions.WfcDemoDynamicFunction3, KnownDemoFunctions.WfcDemoDynamicFunction4, KnownDemoFunctions.WfcDemoDynamicFunction5, KnownDemoFunctions.WfcDemoDynamicFunction6, KnownDemoFunctions.WfcDemoDynamicFunction7, KnownDemoFunctions.WfcDemoDynamicFunction8, KnownDemoFunctions.WfcDemoDynamicFunction9, };
        #endregion
        #endregion
    }
}
