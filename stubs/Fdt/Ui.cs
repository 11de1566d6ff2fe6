// Stand-in for the FDT user interface function contracts and the deployment attributes that tie
// a UI class to a DTM function. Written from the callers in this repository; only what they use.
using System;
using Fdt.Dtm;
using Fdt.Dtm.CommonComponent.Contract;
using Fdt.Dtm.CommonComponent.Contract.DtmOperations;

namespace Fdt.Dtm.Ui
{
    public enum UiOperationMode { Ui }

    public enum StandardActionId { None }

    public delegate void DtmEventsHandler(FdtList<DtmEventMessage> eventMessages);

    public interface IDtmUiMessaging
    {
        event DtmEventsHandler DtmSpecificEventOccured;
        IAsyncResult BeginSendMessages(FdtList<DtmRequestMessage> requestMessages, ProgressCallback<FdtList<DtmResponseMessage>> progress, AsyncCallback callback, object asyncState);
        FdtList<DtmResponseMessage> EndSendMessages(IAsyncResult asyncResult);
    }

    public interface IDtmTypeInfo
    {
        string ProductName { get; }
    }

    public interface IUserInterfaceFunctionComponent
    {
        IDtmUiMessaging DtmUiMessaging { get; }
        IDtmOperationController DtmOperation { get; }
        IDtmLogger Logger { get; }
        IFrameUi FrameUi { get; }
        IDtmTypeInfo GetDtmTypeInfo();
    }

    public interface IUserInterfaceFunction
    {
        UiOperationMode OperationMode { get; }
        IAsyncResult BeginInitialize(IUserInterfaceFunctionComponent userInterfaceFunctionComponent, ProgressCallback progress, AsyncCallback callback, object asyncState);
        void EndInitialize(IAsyncResult asyncResult);
        IAsyncResult BeginClose(ProgressCallback progress, AsyncCallback callback, object asyncState);
        void EndClose(IAsyncResult asyncResult);
        object CreateControl();
        void ControlLoaded();
        void InvokeCustomAction(int actionId);
        void InvokeStandardAction(StandardActionId action);
        void PossibleDeadlockDetected(DtmDiagnosticInformation diagnosticInformation);
    }
}

namespace Fdt.Deployment
{
    public enum UiControlType { Wpf, Fdt }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DtmUserInterfaceFunctionAttribute : Attribute
    {
        public DtmUserInterfaceFunctionAttribute(int functionId) { FunctionId = functionId; }

        public int FunctionId { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DtmUserInterfaceFunctionControlAttribute : Attribute
    {
        public DtmUserInterfaceFunctionControlAttribute(UiControlType controlType) { ControlType = controlType; }

        public UiControlType ControlType { get; }
    }
}
