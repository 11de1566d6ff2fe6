// Stand-in for the frame application that hosts DTMs. It creates a DTM's [DtmDeviceModel] class
// for a device type, gives it a DTM component (logger, operations, functions, dataset, parent
// channel), adds device DTMs below a communication DTM, takes DTMs online and offline, and carries
// UI request messages and UI events the way a UI function's messaging does. Message boxes are
// printed and answered with their first button; opening a DTM UI is only recorded.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using TypeInfo = Fdt.Dtm.CommonComponent.Contract.Topology.TypeInfo;
using Fdt.Communication;
using Fdt.Dtm;
using Fdt.Dtm.CommonComponent.Contract;
using Fdt.Dtm.CommonComponent.Contract.Configuration;
using Fdt.Dtm.CommonComponent.Contract.DtmOperations;
using Fdt.Dtm.CommonComponent.Contract.Topology;
using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;
using Fdt.Dtm.Functions;
using Fdt.Dtm.Ui;
using Fdt.Frame.Storage;

namespace Fdt.Frame.StandIn
{
    public class FrameApplication : IFrameApplication, IFrameUi, ITopology
    {
        private readonly Dictionary<Guid, DtmInstance> _dtms = new Dictionary<Guid, DtmInstance>();
        private readonly DtmOperationController _operations = new DtmOperationController();

        /// <summary>
        /// Where the frame writes what it shows: message boxes, opened DTM UIs, log lines.
        /// </summary>
        public Action<string> Output { get; set; } = Console.WriteLine;

        /// <summary>
        /// Verbose log lines of the DTMs are written only when this is set.
        /// </summary>
        public bool Verbose { get; set; }

        /// <summary>
        /// The texts of every message box shown so far.
        /// </summary>
        public List<string> MessageBoxes { get; } = new List<string>();

        /// <summary>
        /// The DTM UI functions opened so far, as "label: function id".
        /// </summary>
        public List<string> OpenedUis { get; } = new List<string>();

        public IFrameUi FrameUi => this;

        public ITopology Topology => this;

        internal void Write(string text)
        {
            lock (_dtms)
            {
                Output?.Invoke(text);
            }
        }

        /// <summary>
        /// Creates the [DtmDeviceModel] class of the assembly and initializes it as a new DTM
        /// instance of the given device type.
        /// </summary>
        public DtmInstance CreateDtm(Assembly dtmAssembly, Guid deviceType, string label = null)
        {
            var modelType = dtmAssembly.GetTypes().Single(type => type.GetCustomAttribute<DtmDeviceModelAttribute>() != null);
            var model = (IDeviceModel)Activator.CreateInstance(modelType);
            var dtm = new DtmInstance(this, model, deviceType, label ?? modelType.Namespace);
            lock (_dtms)
            {
                _dtms.Add(dtm.DtmSystemTag, dtm);
            }
            model.Initialize(dtm, DatasetState.ForDefaultInstance, new FdtList<ChangedTopologyNodes>(), (progress, state) => { });
            return dtm;
        }

        /// <summary>
        /// Adds a device DTM below a channel of a communication DTM through the parent's
        /// sub-topology: validate, add, then let the parent set the children's addresses.
        /// Returns false when the parent refuses the child.
        /// </summary>
        public bool AddChild(DtmInstance parent, DtmInstance child, string channelId = "channel0")
        {
            var subTopology = parent.Model.ChildCommunicationChannel.SubTopology;
            var typeInfo = new TypeInfo(child.DeviceType);
            if (!subTopology.EndValidateAddChild(subTopology.BeginValidateAddChild(channelId, typeInfo, child.DtmSystemTag, Guid.Empty, null, null)))
            {
                return false;
            }
            subTopology.EndChildAdded(subTopology.BeginChildAdded(channelId, typeInfo, child.DtmSystemTag, Guid.Empty, null, null));
            child.SetParent(parent, channelId);
            subTopology.EndSetChildrenAddresses(subTopology.BeginSetChildrenAddresses(channelId, new FdtList<DeviceAddressInfo>(), SetDeviceAddressMethod.Default, null, null, null));
            return true;
        }

        /// <summary>
        /// Removes a device DTM from a channel of its communication DTM through the parent's
        /// sub-topology: validate, tell the parent the child is removed, then drop the link.
        /// Returns false when the parent refuses the removal.
        /// </summary>
        public bool RemoveChild(DtmInstance parent, DtmInstance child, string channelId = "channel0")
        {
            var subTopology = parent.Model.ChildCommunicationChannel.SubTopology;
            if (!subTopology.EndValidateRemoveChild(subTopology.BeginValidateRemoveChild(channelId, child.DtmSystemTag, null, null)))
            {
                return false;
            }
            subTopology.EndChildRemoved(subTopology.BeginChildRemoved(channelId, child.DtmSystemTag, null, null));
            child.SetParent(null, null);
            return true;
        }

        /// <summary>
        /// Creates the [DtmStaticFunctionProvider] class of the assembly and initializes it with a
        /// parent channel on a channel of the given communication DTM.
        /// </summary>
        public IDtmStaticFunction2 CreateStaticFunctionProvider(Assembly dtmAssembly, DtmInstance parent, string channelId = "channel0")
        {
            var providerType = dtmAssembly.GetTypes().Single(type => type.GetCustomAttribute<DtmStaticFunctionProviderAttribute>() != null);
            var provider = (IDtmStaticFunction2)Activator.CreateInstance(providerType);
            var operations = new DtmOperationController();
            var parentChannel = new ParentChannel(operations);
            parentChannel.Connect(parent, channelId);
            provider.Initialize(Guid.NewGuid(), AppContext.BaseDirectory, new FrameLogger(this, providerType.Name), operations, parentChannel,
                new Fdt.Dtm.Network.AddressInfo(Fdt.Hart.HartBasicInfo.ProtocolId), new FdtList<Fdt.Dtm.Network.NetworkDataItem>());
            return provider;
        }

        /// <summary>
        /// Starts the DTM's communication and waits until the operations it started are done.
        /// </summary>
        public void GoOnline(DtmInstance dtm)
        {
            dtm.Model.CommunicationController.StartCommunication(ConnectMode.Online, DeviceTypeCheckMode.Allow);
            dtm.Operations.WaitAll(group => true);
        }

        public void GoOffline(DtmInstance dtm)
        {
            var controller = dtm.Model.CommunicationController;
            controller.EndStopCommunication(controller.BeginStopCommunication((progress, state) => { }, null, null));
            dtm.Operations.WaitAll(group => true);
        }

        /// <summary>
        /// Opens the UI side of a DTM function: registers it with the DTM and returns the
        /// messaging a UI function of that id would get.
        /// </summary>
        public UiSession OpenUserInterface(DtmInstance dtm, int functionId)
        {
            var session = new UiSession(this, dtm, functionId);
            dtm.AddSession(session);
            dtm.Model.UserInterfaceConnector.RegisterUserInterface(functionId, session.InvokeId);
            return session;
        }

        #region IFrameUi

        public void ShowMessageBox(string text)
        {
            ShowMessageBox(text, string.Empty, MessageBoxButton.OK);
        }

        public MessageBoxResult ShowMessageBox(string text, string caption, MessageBoxButton button)
        {
            lock (MessageBoxes)
            {
                MessageBoxes.Add(text);
            }
            var answer = button switch
            {
                MessageBoxButton.YesNo or MessageBoxButton.YesNoCancel => MessageBoxResult.Yes,
                _ => MessageBoxResult.OK
            };
            Write($"[message box] {caption}: {text} -> {answer}");
            return answer;
        }

        public IFrameProgress ShowProgress(string title, Func<bool> cancel)
        {
            return new FrameProgress(this, title);
        }

        public IAsyncResult BeginOpenDtmUiModal(UiFunction function, AsyncCallback callback, object asyncState)
        {
            var operation = new DtmOperation("FrameUi.OpenDtmUiModal", context =>
            {
                lock (OpenedUis)
                {
                    OpenedUis.Add(function.Label + ": " + function.FunctionId);
                }
                Write($"[open modal UI] function {function.FunctionId} '{function.Label}'");
            }, callback, asyncState);
            _operations.Start(operation, DtmOperationExecutionType.Synchronous);
            return operation;
        }

        public void EndOpenDtmUiModal(IAsyncResult asyncResult)
        {
            DtmOperation.End(asyncResult);
        }

        #endregion

        #region ITopology

        public IAsyncResult BeginGetDtm(Guid dtmSystemTag, AsyncCallback callback, object asyncState)
        {
            var operation = new DtmOperation<IDtmProxy>("Topology.GetDtm", context =>
            {
                lock (_dtms)
                {
                    if (!_dtms.TryGetValue(dtmSystemTag, out var dtm)) throw new FdtInvalidReferenceException("No DTM with the system tag " + dtmSystemTag + ".");
                    return new DtmProxy(dtm);
                }
            }, callback, asyncState);
            _operations.Start(operation, DtmOperationExecutionType.Synchronous);
            return operation;
        }

        public IDtmProxy EndGetDtm(IAsyncResult asyncResult)
        {
            return DtmOperation<IDtmProxy>.End(asyncResult);
        }

        public ChildTopologyNodes GetChildNodes(ChannelReference channel)
        {
            var nodes = new ChildTopologyNodes();
            lock (_dtms)
            {
                nodes.DtmSystemTags.AddRange(_dtms.Values.Where(dtm => dtm.Parent?.DtmSystemTag == channel.DtmSystemTag && dtm.ChannelId == channel.ChannelId).Select(dtm => dtm.DtmSystemTag));
            }
            return nodes;
        }

        #endregion

        private sealed class FrameProgress(FrameApplication frame, string title) : IFrameProgress
        {
            public void UpdateProgress(ProgressInfo progressInfo) => frame.Write($"[progress] {title}: {progressInfo.Percent}%");

            public void Dispose() => frame.Write($"[progress] {title}: closed");
        }

        /// <summary>
        /// A DTM as another DTM sees it: DTM messages go to its message connector.
        /// </summary>
        private sealed class DtmProxy(DtmInstance dtm) : IDtmProxy, IDtmMessaging
        {
            public IDtmMessaging DtmMessaging => this;

            public IAsyncResult BeginSendMessages(FdtList<DtmRequestMessage> requestMessages, ProgressCallback<FdtList<DtmResponseMessage>> progress, AsyncCallback callback, object asyncState)
            {
                return dtm.Model.DtmMessageConnector.BeginProcessMessages(requestMessages, progress, callback, asyncState);
            }

            public FdtList<DtmResponseMessage> EndSendMessages(IAsyncResult asyncResult)
            {
                var responses = new FdtList<DtmResponseMessage>();
                responses.AddRange(dtm.Model.DtmMessageConnector.EndProcessMessages(asyncResult));
                return responses;
            }

            public void Dispose()
            {
            }
        }
    }

    /// <summary>
    /// The DTM component the frame gives one DTM instance.
    /// </summary>
    public class DtmInstance : IDtmComponent, IDtmFunctions, IRuntimeInformation, IDataset, IInstanceDataStore, ITransactionLock, IChannels
    {
        private readonly FrameApplication _frame;
        private readonly List<UiSession> _sessions = new List<UiSession>();
        private readonly Dictionary<string, DataSubset> _instanceData = new Dictionary<string, DataSubset>();

        internal DtmInstance(FrameApplication frame, IDeviceModel model, Guid deviceType, string label)
        {
            _frame = frame;
            Model = model;
            DeviceType = deviceType;
            DtmSystemGuiLabel = label;
            DtmSystemTag = Guid.NewGuid();
            Logger = new FrameLogger(frame, label);
            ParentChannel = new ParentChannel(Operations);
        }

        public IDeviceModel Model { get; }

        public Guid DeviceType { get; }

        public DtmInstance Parent { get; private set; }

        public string ChannelId { get; private set; }

        public DtmOperationController Operations { get; } = new DtmOperationController();

        /// <summary>
        /// The functions the DTM published last.
        /// </summary>
        public FunctionInfo PublishedFunctions { get; private set; }

        /// <summary>
        /// The channels the DTM published last.
        /// </summary>
        public List<CommunicationChannelConfiguration> PublishedChannels { get; private set; }

        internal ParentChannel ParentChannel { get; }

        internal void SetParent(DtmInstance parent, string channelId)
        {
            Parent = parent;
            ChannelId = channelId;
            ParentChannel.Connect(parent, channelId);
        }

        internal void AddSession(UiSession session)
        {
            lock (_sessions)
            {
                _sessions.Add(session);
            }
        }

        internal void RemoveSession(UiSession session)
        {
            lock (_sessions)
            {
                _sessions.Remove(session);
            }
        }

        #region IDtmComponent

        public IDtmLogger Logger { get; }

        public IDtmOperationController DtmOperation => Operations;

        public IParentCommunicationChannel ParentCommunicationChannel => ParentChannel;

        public IFrameApplication FrameApplication => _frame;

        public IDtmFunctions Functions => this;

        public IRuntimeInformation RuntimeInformation => this;

        public IDataset Dataset => this;

        public IChannels Channels => this;

        #endregion

        #region IDtmFunctions

        public void SetFunctions(FunctionInfo functions)
        {
            PublishedFunctions = functions;
        }

        public void SendUiFunctionEvent(DtmEventMessage eventMessage)
        {
            List<UiSession> sessions;
            lock (_sessions)
            {
                sessions = _sessions.ToList();
            }
            foreach (var session in sessions)
            {
                session.Deliver(eventMessage);
            }
        }

        #endregion

        #region IRuntimeInformation

        public string DtmSystemGuiLabel { get; }

        public Guid DtmSystemTag { get; }

        public Guid ActiveDeviceType => DeviceType;

        public ITypeConfiguration GetDeviceType(Guid deviceType) => new TypeConfiguration(deviceType);

        private sealed class TypeConfiguration(Guid deviceType) : IDeviceTypeConfiguration
        {
            public Guid? DatasetFormatId => deviceType;

            public DeviceTypeCategory Category => DeviceTypeCategory.SinglePoint;
        }

        #endregion

        #region IDataset

        public ITransactionLock StartTransaction() => this;

        public void CloseTransaction(bool commit)
        {
        }

        public Guid FormatId { get; set; }

        public IInstanceDataStore InstanceData => this;

        bool ITransactionLock.IsLocked => true;

        string ITransactionLock.Message => string.Empty;

        bool IInstanceDataStore.TryGetValue(string key, out IDataSubset subset)
        {
            lock (_instanceData)
            {
                var found = _instanceData.TryGetValue(key, out var dataSubset);
                subset = dataSubset;
                return found;
            }
        }

        void IInstanceDataStore.Add(string key, byte[] data)
        {
            lock (_instanceData)
            {
                _instanceData.Add(key, new DataSubset { Data = data });
            }
        }

        private sealed class DataSubset : IDataSubset
        {
            public byte[] Data { get; set; }

            public byte[] ReadData() => Data;

            public void WriteData(byte[] data) => Data = data;
        }

        #endregion

        public void SetCommunicationChannels(List<CommunicationChannelConfiguration> channels)
        {
            PublishedChannels = channels;
        }
    }

    /// <summary>
    /// Writes a DTM's log lines through the frame; verbose lines only when the frame asks for them.
    /// </summary>
    internal sealed class FrameLogger(FrameApplication frame, string label) : IDtmLogger
    {
        public void LogVerbose(object sender, string format, params object[] args)
        {
            if (frame.Verbose) Log("verbose", sender, format, args);
        }

        public void LogInfo(object sender, string format, params object[] args) => Log("info", sender, format, args);

        public void LogWarning(object sender, string format, params object[] args) => Log("warning", sender, format, args);

        public void LogError(object sender, Exception exception, string format, params object[] args)
        {
            Log("error", sender, format + " " + exception, args);
        }

        private void Log(string level, object sender, string format, object[] args)
        {
            var text = args == null || args.Length == 0 ? format : string.Format(format, args);
            frame.Write($"[{level}] {label} {sender?.GetType().Name}: {text}");
        }
    }

    /// <summary>
    /// The parent channel of a DTM. Below a communication DTM it carries connect, transactions and
    /// disconnect to the parent's child communication with the child's channel id; a DTM without
    /// a parent DTM gets a channel whose connect and disconnect simply succeed.
    /// </summary>
    internal sealed class ParentChannel(DtmOperationController operations) : IParentCommunicationChannel, IParentCommunication
    {
        private string _channelId;

        public bool UseSequentialCommunication { get; set; }

        public IParentCommunication Communication => this;

        private IChildCommunication Parent { get; set; }

        internal void Connect(DtmInstance parent, string channelId)
        {
            Parent = parent?.Model.ChildCommunicationChannel.Communication;
            _channelId = channelId;
        }

        public IAsyncResult BeginConnect(ConnectRequest request, AbortCallback abortCallback, ProgressCallback progress = null, AsyncCallback callback = null, object asyncState = null)
        {
            if (Parent != null) return Parent.BeginConnect(_channelId, request, progress, abortCallback, callback, asyncState);
            return Completed(new ConnectResponse(), callback, asyncState);
        }

        public ConnectResponse EndConnect(IAsyncResult asyncResult)
        {
            if (Parent != null) return Parent.EndConnect(asyncResult);
            return DtmOperation<ConnectResponse>.End(asyncResult);
        }

        public void CancelConnect(IAsyncResult asyncResult)
        {
            if (Parent != null) Parent.CancelConnect(asyncResult);
        }

        public IAsyncResult BeginCommunicationRequest(FdtList<TransactionRequest> requests, Guid communicationReference, ProgressCallback<FdtList<TransactionResponse>> progress, AsyncCallback callback, object asyncState)
        {
            if (Parent == null) throw new FdtOperationFailedException("The DTM has no parent DTM to communicate through.");
            return Parent.BeginCommunicationRequest(_channelId, requests, communicationReference, progress, callback, asyncState);
        }

        public FdtList<TransactionResponse> EndCommunicationRequest(IAsyncResult asyncResult)
        {
            return Parent.EndCommunicationRequest(asyncResult);
        }

        public IAsyncResult BeginDisconnect(DisconnectRequest request, ProgressCallback progress = null, AsyncCallback callback = null, object asyncState = null)
        {
            if (Parent != null) return Parent.BeginDisconnect(_channelId, request, progress, callback, asyncState);
            return Completed(new DisconnectResponse(), callback, asyncState);
        }

        public DisconnectResponse EndDisconnect(IAsyncResult asyncResult)
        {
            if (Parent != null) return Parent.EndDisconnect(asyncResult);
            return DtmOperation<DisconnectResponse>.End(asyncResult);
        }

        public void SetDeviceTypeCheckResult(DeviceTypeCheckResult result)
        {
            DeviceTypeCheckResult = result;
        }

        public DeviceTypeCheckResult? DeviceTypeCheckResult { get; private set; }

        private IAsyncResult Completed<T>(T result, AsyncCallback callback, object asyncState)
        {
            var operation = new DtmOperation<T>("ParentChannel", context => result, callback, asyncState);
            operations.Start(operation, DtmOperationExecutionType.Synchronous);
            return operation;
        }
    }

    /// <summary>
    /// What an open UI function of a DTM gets from the frame: its messaging to the DTM's user
    /// interface connector, the DTM's UI events, an operation controller, a logger and the frame UI.
    /// </summary>
    public class UiSession : IUserInterfaceFunctionComponent, IDtmUiMessaging, IDtmTypeInfo
    {
        private readonly FrameApplication _frame;
        private readonly DtmInstance _dtm;
        private readonly DtmOperationController _operations = new DtmOperationController();

        internal UiSession(FrameApplication frame, DtmInstance dtm, int functionId)
        {
            _frame = frame;
            _dtm = dtm;
            FunctionId = functionId;
        }

        public int FunctionId { get; }

        public Guid InvokeId { get; } = Guid.NewGuid();

        /// <summary>
        /// Every UI event the DTM sent to this UI function, in order.
        /// </summary>
        public List<DtmEventMessage> Events { get; } = new List<DtmEventMessage>();

        public event DtmEventsHandler DtmSpecificEventOccured;

        public string ProductName { get; set; }

        public IDtmUiMessaging DtmUiMessaging => this;

        public IDtmOperationController DtmOperation => _operations;

        public IDtmLogger Logger => _dtm.Logger;

        public IFrameUi FrameUi => _frame;

        public IDtmTypeInfo GetDtmTypeInfo() => this;

        internal void Deliver(DtmEventMessage eventMessage)
        {
            lock (Events)
            {
                Events.Add(eventMessage);
            }
            DtmSpecificEventOccured?.Invoke(new FdtList<DtmEventMessage>(eventMessage));
        }

        public IAsyncResult BeginSendMessages(FdtList<DtmRequestMessage> requestMessages, ProgressCallback<FdtList<DtmResponseMessage>> progress, AsyncCallback callback, object asyncState)
        {
            var connector = _dtm.Model.UserInterfaceConnector;
            var operation = new DtmOperation<FdtList<DtmResponseMessage>>("UiMessaging.SendMessages", context =>
            {
                var responses = new FdtList<DtmResponseMessage>();
                responses.AddRange(connector.EndProcessMessages(connector.BeginProcessMessages(requestMessages, progress, null, null)));
                return responses;
            }, callback, asyncState);
            _operations.Start(operation, DtmOperationExecutionType.Asynchronous);
            return operation;
        }

        public FdtList<DtmResponseMessage> EndSendMessages(IAsyncResult asyncResult)
        {
            return DtmOperation<FdtList<DtmResponseMessage>>.End(asyncResult);
        }

        /// <summary>
        /// Sends request messages and waits for the DTM's responses.
        /// </summary>
        public FdtList<DtmResponseMessage> Send(params DtmRequestMessage[] requestMessages)
        {
            return EndSendMessages(BeginSendMessages(new FdtList<DtmRequestMessage>(requestMessages), null, null, null));
        }

        public void Close()
        {
            _dtm.Model.UserInterfaceConnector.UnregisterUserInterface(InvokeId);
            _dtm.RemoveSession(this);
        }
    }
}
