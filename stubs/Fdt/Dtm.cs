// Stand-in for the FDT DTM contracts: message bases, enums, the DTM component and the interfaces
// a DTM implements or calls. Written from the callers in this repository; only what they use.
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows;
using Fdt.Communication;
using Fdt.Dtm.AccessControl;
using Fdt.Dtm.CommonComponent.Contract.Configuration;
using Fdt.Dtm.CommonComponent.Contract.DtmOperations;
using Fdt.Dtm.CommonComponent.Contract.Topology;
using Fdt.Dtm.CommonComponent.Contract.UserInterface;
using Fdt.Dtm.DataAccess;
using Fdt.Dtm.Functions;
using Fdt.Dtm.IO;
using Fdt.Dtm.Network;
using Fdt.Dtm.ProcessImage;
using Fdt.Frame;
using Fdt.Frame.Storage;

namespace Fdt.Dtm
{
    [DataContract]
    public class DtmRequestMessage
    {
    }

    [DataContract]
    public class DtmResponseMessage
    {
    }

    [DataContract]
    public class DtmEventMessage
    {
    }

    public enum ConnectMode { Online, Offline, NotUsed }

    public enum DeviceTypeCheckMode { Allow }

    public enum DeviceTypeCheckResult { Allowed, Rejected, Supported, SupportsConfiguration }

    public enum DatasetState { ForDefaultInstance, ForReadingDtm, ForWritingDataset, ForRepetition }

    [DataContract]
    public class DtmCategory
    {
    }

    public class DtmDiagnosticInformation
    {
    }

    public class DeviceScanInfo
    {
    }

    public class DeviceScanInfo<T> : DeviceScanInfo
    {
        public DeviceScanInfo(T protocolSpecificScanInfo) { ProtocolSpecificScanInfo = protocolSpecificScanInfo; }

        public T ProtocolSpecificScanInfo { get; }
    }

    public interface IHardwareInformation
    {
        IAsyncResult BeginHardwareScan(Guid protocolId, ProgressCallback progress, AsyncCallback callback, object asyncState);
        void CancelHardwareScan(IAsyncResult asyncResult);
        DeviceScanInfo EndHardwareScan(IAsyncResult asyncResult);
    }

    public interface IChildDtmEvents
    {
        void AddressInfoChanged(Guid dtmSystemTag, Guid protocolId);
        void NetworkDataInfoChanged(Guid dtmSystemTag, Guid protocolId, FdtList<IdReference> changedItems);
        void ProcessDataInfoChanged(Guid dtmSystemTag, Guid protocolId, FdtList<IdReference> changedItems);
        void InstanceDataInfoChanged(Guid dtmSystemTag, FdtList<IdReference> changedItems);
        void InstanceDataValueChanged(Guid dtmSystemTag, FdtList<IdReference> changedItems);
        void DeviceDataInfoChanged(Guid dtmSystemTag, FdtList<IdReference> changedItems);
        void GeneralChildDataChanged(Guid dtmSystemTag);
    }

    public interface IReporting
    {
        Fdt.Dtm.Reporting.ReportInfo Reports { get; }
        IAsyncResult BeginGenerateReport(int reportId, Uri directoryPath, ProgressCallback progress, AsyncCallback callback, object asyncState);
        void CancelGenerateReport(IAsyncResult asyncResult);
        string EndGenerateReport(IAsyncResult asyncResult);
    }

    public interface IOnlineOperation { }

    public interface IDeviceCustomConfiguration { }

    public interface IInstanceCustomConfiguration { }

    public interface IComparison { }
}

namespace Fdt.Dtm.CommonComponent.Contract
{
    public interface IDtmLogger
    {
        void LogVerbose(object sender, string format, params object[] args);
        void LogInfo(object sender, string format, params object[] args);
        void LogWarning(object sender, string format, params object[] args);
        void LogError(object sender, Exception exception, string format, params object[] args);
    }

    public interface IDtmComponent
    {
        IDtmLogger Logger { get; }
        IDtmOperationController DtmOperation { get; }
        IParentCommunicationChannel ParentCommunicationChannel { get; }
        IFrameApplication FrameApplication { get; }
        IDtmFunctions Functions { get; }
        IRuntimeInformation RuntimeInformation { get; }
        IDataset Dataset { get; }
        IChannels Channels { get; }
    }

    public interface IFrameApplication
    {
        IFrameUi FrameUi { get; }
        ITopology Topology { get; }
    }

    public interface IFrameUi
    {
        void ShowMessageBox(string text);
        MessageBoxResult ShowMessageBox(string text, string caption, MessageBoxButton button);
        IFrameProgress ShowProgress(string title, Func<bool> cancel);
        IAsyncResult BeginOpenDtmUiModal(UiFunction function, AsyncCallback callback, object asyncState);
        void EndOpenDtmUiModal(IAsyncResult asyncResult);
    }

    public interface IFrameProgress : IDisposable
    {
        void UpdateProgress(ProgressInfo progressInfo);
    }

    public interface ITopology
    {
        IAsyncResult BeginGetDtm(Guid dtmSystemTag, AsyncCallback callback, object asyncState);
        IDtmProxy EndGetDtm(IAsyncResult asyncResult);
        ChildTopologyNodes GetChildNodes(ChannelReference channel);
    }

    public interface IDtmProxy : IDisposable
    {
        IDtmMessaging DtmMessaging { get; }
    }

    public interface IDtmMessaging
    {
        IAsyncResult BeginSendMessages(FdtList<DtmRequestMessage> requestMessages, ProgressCallback<FdtList<DtmResponseMessage>> progress, AsyncCallback callback, object asyncState);
        FdtList<DtmResponseMessage> EndSendMessages(IAsyncResult asyncResult);
    }

    public interface IDtmFunctions
    {
        void SetFunctions(FunctionInfo functions);
        void SendUiFunctionEvent(DtmEventMessage eventMessage);
    }

    public interface IRuntimeInformation
    {
        string DtmSystemGuiLabel { get; }
        Guid DtmSystemTag { get; }
        Guid ActiveDeviceType { get; }
        ITypeConfiguration GetDeviceType(Guid deviceType);
    }

    public interface IDataset
    {
        ITransactionLock StartTransaction();
        void CloseTransaction(bool commit);
        Guid FormatId { get; set; }
        IInstanceDataStore InstanceData { get; }
    }

    public interface ITransactionLock
    {
        bool IsLocked { get; }
        string Message { get; }
    }

    public interface IInstanceDataStore
    {
        bool TryGetValue(string key, out IDataSubset subset);
        void Add(string key, byte[] data);
    }

    public interface IChannels
    {
        void SetCommunicationChannels(List<CommunicationChannelConfiguration> channels);
    }

    public interface ICommunicationController
    {
        void StartCommunication(ConnectMode connectMode, DeviceTypeCheckMode deviceTypeCheckMode);
        IAsyncResult BeginStopCommunication(ProgressCallback progress, AsyncCallback callback, object asyncState);
        void EndStopCommunication(IAsyncResult asyncResult);
    }

    public interface IDeviceModel
    {
        void Initialize(IDtmComponent dtmComponent, DatasetState datasetState, FdtList<ChangedTopologyNodes> newChildTopology, ProgressCallback progressCallback);
        IAsyncResult BeginRelease(bool deleteInstance, ProgressCallback progress, AsyncCallback callback, object asyncState);
        void EndRelease(IAsyncResult asyncResult);
        IDeviceModelRoleAccess CreateDeviceModelRoleAccess(Guid roleId);
        IAsyncResult BeginCloseDeviceModelRoleAccess(Guid roleId, AsyncCallback callback, object asyncState);
        void EndCloseDeviceModelRoleAccess(IAsyncResult asyncResult);
        void PossibleDeadlockDetected(DtmDiagnosticInformation diagnosticInformation);
        INetworkData NetworkData { get; }
        IInstanceData InstanceData { get; }
        IProcessData ProcessData { get; }
        IProcessImage ProcessImage { get; }
        IDtmMessageConnector DtmMessageConnector { get; }
        INetworkInfoValidation NetworkInfoValidation { get; }
        IDeviceCustomConfiguration DeviceCustomConfiguration { get; }
        IInstanceCustomConfiguration InstanceCustomConfiguration { get; }
        IDeviceData DeviceData { get; }
        IComparison Comparison { get; }
        IPorts Ports { get; }
        IUserInterfaceConnector UserInterfaceConnector { get; }
        ICommandFunction CommandFunction { get; }
        IOnlineOperation OnlineOperations { get; }
        ChildCommunicationChannel ChildCommunicationChannel { get; }
        ICommunicationController CommunicationController { get; }
        IReporting Reporting { get; }
        IHardwareInformation HardwareInformation { get; }
        IChildDtmEvents ChildDtmEvents { get; }
    }
}

namespace Fdt.Dtm.CommonComponent.Contract.Configuration
{
    public interface ITypeConfiguration
    {
        Guid? DatasetFormatId { get; }
    }

    public interface IDeviceTypeConfiguration : ITypeConfiguration
    {
        DeviceTypeCategory Category { get; }
    }

    public enum DeviceTypeCategory { SinglePoint }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DtmDeviceModelAttribute : Attribute
    {
    }
}

namespace Fdt.Dtm.CommonComponent.Contract.UserInterface
{
    public interface IUserInterfaceConnector
    {
        IAsyncResult BeginProcessMessages(IEnumerable<DtmRequestMessage> requestMessages, ProgressCallback<FdtList<DtmResponseMessage>> progressCallback, AsyncCallback callback, object asyncState);
        void CancelProcessMessages(IAsyncResult asyncResult);
        IEnumerable<DtmResponseMessage> EndProcessMessages(IAsyncResult asyncResult);
        void RegisterUserInterface(int functionId, Guid invokeId);
        void UnregisterUserInterface(Guid invokeId);
        IEnumerable<Type> KnownMessageTypes { get; }
    }
}

namespace Fdt.Dtm.CommonComponent.Contract.Topology
{
    public interface IDtmMessageConnector
    {
        IAsyncResult BeginProcessMessages(IEnumerable<DtmRequestMessage> requestMessages, ProgressCallback<FdtList<DtmResponseMessage>> progressCallback, AsyncCallback callback, object asyncState);
        void CancelProcessMessages(IAsyncResult asyncResult);
        IEnumerable<DtmResponseMessage> EndProcessMessages(IAsyncResult asyncResult);
        IEnumerable<Type> KnownMessageTypes { get; }
    }

    public interface IParentCommunicationChannel
    {
        bool UseSequentialCommunication { set; }
        IParentCommunication Communication { get; }
    }

    /// <summary>
    /// The parent side of a DTM's communication: what the parent DTM's channel serves.
    /// </summary>
    public interface IParentCommunication
    {
        IAsyncResult BeginConnect(ConnectRequest request, AbortCallback abortCallback, ProgressCallback progress = null, AsyncCallback callback = null, object asyncState = null);
        ConnectResponse EndConnect(IAsyncResult asyncResult);
        void CancelConnect(IAsyncResult asyncResult);
        IAsyncResult BeginCommunicationRequest(FdtList<TransactionRequest> requests, Guid communicationReference, ProgressCallback<FdtList<TransactionResponse>> progress, AsyncCallback callback, object asyncState);
        FdtList<TransactionResponse> EndCommunicationRequest(IAsyncResult asyncResult);
        IAsyncResult BeginDisconnect(DisconnectRequest request, ProgressCallback progress = null, AsyncCallback callback = null, object asyncState = null);
        DisconnectResponse EndDisconnect(IAsyncResult asyncResult);
        void SetDeviceTypeCheckResult(DeviceTypeCheckResult result);
    }

    public class ChildCommunicationChannel
    {
        public ChildCommunicationChannel(IChildCommunication communication, IChildSubTopology subTopology, IChildScanning scanning)
        {
            Communication = communication;
            SubTopology = subTopology;
            Scanning = scanning;
        }

        public IChildCommunication Communication { get; }

        public IChildSubTopology SubTopology { get; }

        public IChildScanning Scanning { get; }

        public bool UseSequentialCommunication { get; set; }
    }

    public interface IChildCommunication
    {
        IAsyncResult BeginConnect(string channelId, ConnectRequest request, ProgressCallback progress, AbortCallback abortCallback, AsyncCallback callback, object asyncState);
        void CancelConnect(IAsyncResult asyncResult);
        ConnectResponse EndConnect(IAsyncResult asyncResult);
        IAsyncResult BeginCommunicationRequest(string channelId, FdtList<TransactionRequest> requests, Guid communicationReference, ProgressCallback<FdtList<TransactionResponse>> progress, AsyncCallback callback, object asyncState);
        void CancelCommunicationRequest(IAsyncResult asyncResult);
        FdtList<TransactionResponse> EndCommunicationRequest(IAsyncResult asyncResult);
        IAsyncResult BeginDisconnect(string channelId, DisconnectRequest request, ProgressCallback progress, AsyncCallback callback, object asyncState);
        DisconnectResponse EndDisconnect(IAsyncResult asyncResult);
    }

    public interface IChildSubTopology
    {
        IAsyncResult BeginValidateAddChild(string channelId, TypeInfo typeInfo, Guid dtmSystemTag, Guid dtmSystemTagOfPredecessor, AsyncCallback callback, object asyncState);
        bool EndValidateAddChild(IAsyncResult asyncResult);
        IAsyncResult BeginChildAdded(string channelId, TypeInfo typeInfo, Guid dtmSystemTag, Guid dtmSystemTagOfPredecessor, AsyncCallback callback, object asyncState);
        void EndChildAdded(IAsyncResult asyncResult);
        IAsyncResult BeginValidateRemoveChild(string channelId, Guid dtmSystemTag, AsyncCallback callback, object asyncState);
        bool EndValidateRemoveChild(IAsyncResult asyncResult);
        IAsyncResult BeginChildRemoved(string channelId, Guid dtmSystemTag, AsyncCallback callback, object asyncState);
        void EndChildRemoved(IAsyncResult asyncResult);
        IAsyncResult BeginValidateRepositionChild(string channelId, Guid dtmSystemTag, Guid dtmSystemTagOfPredecessor, AsyncCallback callback, object asyncState);
        bool EndValidateRepositionChild(IAsyncResult asyncResult);
        IAsyncResult BeginChildRepositioned(string channelId, Guid dtmSystemTag, Guid dtmSystemTagOfPredecessor, AsyncCallback callback, object asyncState);
        void EndChildRepositioned(IAsyncResult asyncResult);
        IAsyncResult BeginSetChildrenAddresses(string channelId, FdtList<DeviceAddressInfo> deviceAddresses, SetDeviceAddressMethod method, ProgressCallback progress, AsyncCallback callback, object asyncState);
        FdtList<DeviceAddressInfo> EndSetChildrenAddresses(IAsyncResult asyncResult);
    }

    public interface IChildScanning
    {
        IAsyncResult BeginScanRequest(string channelId, ScanRequest request, ProgressCallback<FdtList<DeviceScanInfo>> progress, AsyncCallback callback, object asyncState);
        void CancelScanRequest(IAsyncResult asyncResult);
        FdtList<DeviceScanInfo> EndScanRequest(IAsyncResult asyncResult);
    }

    public class TypeInfo
    {
        public TypeInfo(Guid id) { Id = id; }

        public Guid Id { get; }
    }

    public class DeviceAddressInfo
    {
    }

    public enum SetDeviceAddressMethod { Default }

    public class CommunicationChannelConfiguration
    {
        public CommunicationChannelConfiguration(string id, string name, List<BusCategory> initiallySupportedProtocols)
        {
            Id = id;
            Name = name;
            InitiallySupportedProtocols = initiallySupportedProtocols;
        }

        public string Id { get; }

        public string Name { get; }

        public List<BusCategory> InitiallySupportedProtocols { get; }
    }
}

namespace Fdt.Datatypes.Hart
{
    public enum StatusFlag { NoError, CommunicationError }

    /// <summary>
    /// The state of a device as a static function reports it.
    /// </summary>
    public class DeviceStatus
    {
        public DeviceStatus(StatusFlag statusFlag) { StatusFlag = statusFlag; }

        public StatusFlag StatusFlag { get; set; }

        public override string ToString() => StatusFlag.ToString();
    }
}
