// Stand-in for the FDT function, data access, port, report and frame types a DTM names.
// Written from the callers in this repository; only what they use.
using System;
using Fdt.Communication;

namespace Fdt.Dtm.Functions
{
    public class FunctionInfo
    {
        public FdtList<FunctionItem> FunctionItems { get; set; }

        public int DefaultFunctionId { get; set; }
    }

    public class FunctionItem
    {
        public bool Enabled { get; set; }
    }

    public class FunctionGroup : FunctionItem
    {
        public FdtList<FunctionItem> FunctionItems { get; } = new FdtList<FunctionItem>();
    }

    public class UiFunction : FunctionItem
    {
        public UiFunction(int functionId, string label, bool enabled, bool hidden)
        {
            FunctionId = functionId;
            Label = label;
            Enabled = enabled;
            Hidden = hidden;
        }

        public int FunctionId { get; }

        public string Label { get; }

        public bool Hidden { get; }

        public string Descriptor { get; set; }

        public ApplicationId ApplicationId { get; set; }

        public FdtList<FunctionArgumentDescription> Parameters { get; set; }
    }

    public class CommandFunction : FunctionItem
    {
        public CommandFunction(int functionId, string label, bool enabled, bool hidden)
        {
            FunctionId = functionId;
            Label = label;
            Enabled = enabled;
            Hidden = hidden;
        }

        public int FunctionId { get; }

        public string Label { get; }

        public bool Hidden { get; }

        public string Descriptor { get; set; }

        public ApplicationId? ApplicationId { get; set; }

        public FdtList<FunctionArgumentDescription> InputArguments { get; set; }

        public FdtList<FunctionArgumentDescription> OutputArguments { get; set; }
    }

    public struct ApplicationId
    {
    }

    public class FunctionArgumentDescription { }

    public class ExecutableFunctionArgumentDescription : FunctionArgumentDescription { }

    public class StaticFunctionArgumentDescription : FunctionArgumentDescription { }

    public class StaticFunctionDescription
    {
        public ApplicationId? ApplicationId { get; set; }
        public string Descriptor { get; set; }
        public int FunctionId { get; set; }
        public string Label { get; set; }
        public FdtList<BusCategory> ProtocolIds { get; set; }
        public FdtList<FunctionArgumentDescription> InputParameters { get; set; }
        public FdtList<FunctionArgumentDescription> ReturnParameters { get; set; }
        public FdtList<SemanticInfo> SemanticInfos { get; set; }
    }

    public class SemanticInfo
    {
        public SemanticInfo(string applicationDomain, string semanticId)
        {
            ApplicationDomain = applicationDomain;
            SemanticId = semanticId;
        }

        public string ApplicationDomain { get; }

        public string SemanticId { get; }
    }

    public class FunctionResult
    {
        public FdtList<FunctionArgument> ResultParameters { get; set; }
    }

    public class FunctionArgument
    {
        public FunctionArgument(int id, string value)
        {
            Id = id;
            Value = value;
        }

        public int Id { get; }

        public string Value { get; }
    }

    public interface ICommandFunction
    {
        IAsyncResult BeginExecute(int functionId, FdtList<FunctionArgument> parameters, ProgressCallback progress, AsyncCallback callback, object asyncState);
        void CancelExecute(IAsyncResult asyncResult);
        FunctionResult EndExecute(IAsyncResult asyncResult);
    }

    public interface IStaticFunction
    {
        void Init(Guid staticFunctionTag, string dtmRootPath, Fdt.Frame.ITrace trace, Fdt.Frame.TraceEventType traceLevel);
        IAsyncResult BeginExecute(int functionId, FdtList<FunctionArgument> parameters, ProgressCallback progress, AsyncCallback callback, object asyncState);
        void CancelExecute(IAsyncResult asyncResult);
        FunctionResult EndExecute(IAsyncResult asyncResult);
        IAsyncResult BeginRelease(ProgressCallback progress, AsyncCallback callback, object asyncState);
    }
}

namespace Fdt.Dtm.Functions
{
    using Fdt.Dtm.CommonComponent.Contract;
    using Fdt.Dtm.CommonComponent.Contract.DtmOperations;
    using Fdt.Dtm.CommonComponent.Contract.Topology;
    using Fdt.Dtm.Network;

    /// <summary>
    /// Marks a class whose static functions the frame can run without a DTM instance.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DtmStaticFunctionProviderAttribute : Attribute
    {
    }

    public interface IDtmStaticFunction2
    {
        void Initialize(Guid staticFunction2Tag, string dtmRootPath, IDtmLogger dtmLogger, IDtmOperationController dtmOperationController, IParentCommunicationChannel parentCommunicationChannel, AddressInfo deviceAddresses, FdtList<NetworkDataItem> networkDataItems);
        IAsyncResult BeginExecute(int functionId, FdtList<FunctionArgument> parameters, ProgressCallback progress, AsyncCallback callback, object asyncState);
        void CancelExecute(IAsyncResult asyncResult);
        FunctionResult EndExecute(IAsyncResult asyncResult);
        IAsyncResult BeginRelease(ProgressCallback progress, AsyncCallback callback, object asyncState);
        void EndRelease(IAsyncResult asyncResult);
        void PossibleDeadlockDetected(DtmDiagnosticInformation diagnosticInformation);
    }
}

namespace Fdt.Dtm.DataAccess
{
    public class DataInfo { }

    public class ReadRequest { }

    public class WriteRequest { }

    public class ResponseInfo { }

    public enum ModificationInDtm { No }

    public enum ModificationInDevice { ModificationUndefined }

    public delegate void DataInfoChangedEventHandler(Guid dtmSystemTag, FdtList<IdReference> changedData);

    public delegate void ModifiedInDtmChangedEventHandler(Guid dtmSystemTag, bool modified);

    public delegate void ModifiedInDeviceChangedEventHandler(Guid dtmSystemTag, bool modified);

    public interface IInstanceData
    {
        IAsyncResult BeginGetDataInfo(ProgressCallback progress, AsyncCallback callback, object asyncState);
        void CancelGetDataInfo(IAsyncResult asyncResult);
        DataInfo EndGetDataInfo(IAsyncResult asyncResult);
        IAsyncResult BeginRead(FdtList<ReadRequest> readRequests, ProgressCallback<FdtList<ResponseInfo>> progress, AsyncCallback callback, object asyncState);
        void CancelRead(IAsyncResult asyncResult);
        FdtList<ResponseInfo> EndRead(IAsyncResult asyncResult);
        IAsyncResult BeginWrite(FdtList<WriteRequest> writeRequests, ProgressCallback<FdtList<ResponseInfo>> progress, AsyncCallback callback, object asyncState);
        void CancelWrite(IAsyncResult asyncResult);
        FdtList<ResponseInfo> EndWrite(IAsyncResult asyncResult);
        event DataInfoChangedEventHandler DataInfoChanged;
        ModificationInDtm ModifiedInDtm { get; }
        event ModifiedInDtmChangedEventHandler ModifiedInDtmChanged;
        event DataInfoChangedEventHandler DataValueChanged;
    }

    public interface IDeviceData
    {
        IAsyncResult BeginGetDataInfo(ProgressCallback progress, AsyncCallback callback, object asyncState);
        void CancelGetDataInfo(IAsyncResult asyncResult);
        DataInfo EndGetDataInfo(IAsyncResult asyncResult);
        IAsyncResult BeginRead(FdtList<ReadRequest> readRequests, ProgressCallback<FdtList<ResponseInfo>> progress, AsyncCallback callback, object asyncState);
        void CancelRead(IAsyncResult asyncResult);
        FdtList<ResponseInfo> EndRead(IAsyncResult asyncResult);
        IAsyncResult BeginWrite(FdtList<WriteRequest> writeRequests, ProgressCallback<FdtList<ResponseInfo>> progress, AsyncCallback callback, object asyncState);
        void CancelWrite(IAsyncResult asyncResult);
        FdtList<ResponseInfo> EndWrite(IAsyncResult asyncResult);
        event DataInfoChangedEventHandler DataInfoChanged;
        ModificationInDevice ModifiedInDevice { get; }
        event ModifiedInDeviceChangedEventHandler ModifiedInDeviceChanged;
    }
}

namespace Fdt.Dtm.IO
{
    public interface IPorts
    {
        IAsyncResult BeginGetPortInfo(AsyncCallback callback, object asyncState);
        PortInfo EndGetPortInfo(IAsyncResult asyncResult);
    }

    public class PortInfo { }
}

namespace Fdt.Dtm.ProcessImage
{
    public interface IProcessData { }

    public interface IProcessImage { }
}

namespace Fdt.Dtm.AccessControl
{
    public interface IDeviceModelRoleAccess { }
}

namespace Fdt.Dtm.Reporting
{
    public class ReportInfo
    {
        public FdtList<ReportItem> AvailableReports { get; set; }
    }

    public class ReportItem
    {
        public ReportItem(string name) { Name = name; }

        public string Name { get; }
    }

    public class ExecutableReport : ReportItem
    {
        public ExecutableReport(string name, bool isAsyncReport, int reportId) : base(name)
        {
            IsAsyncReport = isAsyncReport;
            ReportId = reportId;
        }

        public bool IsAsyncReport { get; }

        public int ReportId { get; }
    }
}

namespace Fdt.Frame
{
    public class ChangedTopologyNodes { }

    public enum TraceEventType { Verbose, Information, Warning, Error }

    public interface ITrace { }
}

namespace Fdt.Frame.Storage
{
    public interface IDataSubset
    {
        byte[] ReadData();
        void WriteData(byte[] data);
    }
}

namespace Fdt.Dtm.CommonComponent.Contract.Topology
{
    /// <summary>
    /// The nodes the frame's topology holds below one channel.
    /// </summary>
    public class ChildTopologyNodes
    {
        public FdtList<Guid> DtmSystemTags { get; } = new FdtList<Guid>();
    }
}
