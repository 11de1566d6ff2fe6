/*
 * Declares the DTM's device model. It builds the serial communication controller and the child
 * communication that shares it, and offers one UI function. It also caps the child topology and
 * registers the message types the UI exchanges with it. UI requests set the COM port name or query
 * the connection state. The connect-all command tells every child in each channel to go online.
 */
namespace PointCommunication.Dtm
{
    using System;
    using System.Collections.Generic;

    using Fdt;
    using Fdt.Dtm;
    using Fdt.Dtm.CommonComponent.Contract;
    using Fdt.Dtm.CommonComponent.Contract.Configuration;
    using Fdt.Dtm.CommonComponent.Contract.FileAccess;
    using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;
    using Fdt.Dtm.Functions;
    using Fdt.Frame;
    using PointCommunication.Dtm.Infrastructure;
    using PointCommunication.Dtm.Infrastructure.Messages;
    using PointCommunication.Dtm.Messages;

    [DtmDeviceModel]
    public sealed class DeviceModel : DeviceModelWithChannels
    {
        private const int MaxTotalChildDtms = 100;
        private const int MaxChildDtmsPerChannel = 20;

        /// <summary>
        /// No online functions are offered.
        /// </summary>
        protected override IEnumerable<int> OnlineFunctions => new int[0];

        protected override ICommunicationController CreateCommunicationController()
        {
            return new CommunicationControllerBase(DtmComponent, this);
        }

        protected override FunctionInfo CreateFunctions()
        {
            // The single UI function has id 200 and is also made the default function.
            var functionItem = new UiFunction(
              200,
              "Открыть окно Point Communication",
              true,
              false);

            var functionInfo = new FunctionInfo
            {
                FunctionItems = new FdtList<FunctionItem>
                {
                  functionItem
                },
                DefaultFunctionId = functionItem.FunctionId
            };

            return functionInfo;
        }

        protected override void OnInitialize(DatasetState datasetState,
           FdtList<ChangedTopologyNodes> newChildTopology)
        {
            // Runs the base initialization before the child limits and message types are set.
            base.OnInitialize(datasetState, newChildTopology);

            // Allows at most 100 child DTMs in total and 20 per channel.
            ChildSubTopology.MaxChildDtms = MaxTotalChildDtms;
            ChildSubTopology.MaxChildDtmsPerChannel = MaxChildDtmsPerChannel;

            // Registers the request, response and event types that pass between this DTM and its
            // UI.
            AddKnownUiMessageType(typeof(ChangeComPortRequestMessage));
            AddKnownUiMessageType(typeof(ChangeComPortResponseMessage));
            AddKnownUiMessageType(typeof(UpdateConnectionStatusMessage));
            AddKnownUiMessageType(typeof(CheckConnectionStatusRequestMessage));
            AddKnownUiMessageType(typeof(CheckConnectionStatusResponseMessage));
        }

        protected override ChildCommunication CreateChildCommunication()
        {
            // Every child communication gets the same controller, so all children share one serial
            // port.
            return new ChildCommunicationBase(
               DtmComponent, CommunicationControllerInternal);
        }

        protected override FunctionResult ExecuteCommandFunction(
           int functionId,
           IEnumerable<FunctionArgument> parameters,
           Action<string, int> progress,
           DtmOperationContext context,
           DtmOperationCancellationToken cancellationToken)
        {
            // Only the connect-all function is handled here, and any other id returns null.
            if (functionId == KnownFunctions.ConnectAllChildDtmCommandFunction.Id)
            {
                var topology = ChildSubTopology.GetChannelTopology();
                var result = true;
                // Walks every child DTM of every channel, sending each one a go-online request.
                foreach (var kvp in topology)
                {
                    foreach (var childDtmGuid in kvp.Value)
                    {
                        // Бросить сообщение ДТМке - нет желания вытаскивать инфу о процессах добавления ДТМок.
                        try
                        {
                            var getDtmOp = DtmComponent.FrameApplication.Topology.BeginGetDtm(childDtmGuid, null, null);
                            // Each child proxy is disposed after use, also when sending throws
                            // and that child makes the result false.
                            using var childDtm = DtmComponent.FrameApplication.Topology.EndGetDtm(getDtmOp);
                            var requestMessage = new GoOnlineRequestMessage();
                            var sendMessageOp = childDtm.DtmMessaging.BeginSendMessages(
                                new FdtList<DtmRequestMessage> { requestMessage }, null, null, null);
                            childDtm.DtmMessaging.EndSendMessages(sendMessageOp);
                        }
                        catch
                        {
                            // A failure for one child is recorded and the loop goes on to the next
                            // child, so a single message box reports every failure at the end.
                            result = false;
                        }
                    }
                }

                if (result == false)
                {
                    DtmComponent.FrameApplication.FrameUi.ShowMessageBox("Not all child DTMs could go online.");
                }
                // Returns an empty result whether or not every child went online.
                return new FunctionResult();
            }
            return null;
        }

        protected override FunctionResult ExecuteStaticFunction(int functionId,
           IEnumerable<FunctionArgument> parameters, Action<string, int> progress,
           DtmOperationContext context,
           DtmOperationCancellationToken cancellationToken)
        {
            return null;
        }

        protected override DtmResponseMessage ProcessUiMessage(
           DtmRequestMessage requestMessage,
           ProgressCallback<FdtList<DtmResponseMessage>> progressCallback,
           DtmOperationContext asyncOperationContext,
           DtmOperationCancellationToken cancellationToken)
        {
            switch (requestMessage)
            {
                case ChangeComPortRequestMessage msg:
                    // Only stores the name; the port opened under it changes on the next connect.
                    CommunicationControllerInternal.ComPortName = msg.NewComPort;
                    return new ChangeComPortResponseMessage();
                case CheckConnectionStatusRequestMessage msg:
                    return new CheckConnectionStatusResponseMessage(CommunicationControllerInternal.IsConnected);
            }
            // Message types not handled here are answered with null.
            return null;
        }

        /// <summary>
        /// The cast holds because CreateCommunicationController always builds a
        /// CommunicationControllerBase.
        /// </summary>
        private CommunicationControllerBase CommunicationControllerInternal
        {
            get { return (CommunicationControllerBase)CommunicationController; }
        }
    }
}
