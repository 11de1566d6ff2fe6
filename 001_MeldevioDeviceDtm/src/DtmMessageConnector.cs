/*
 * Runs a batch of request messages as one DtmOperation. BeginProcessMessages starts it on the
 * model's DtmComponent, ProcessDtmMessage answers each request, and EndProcessMessages returns the
 * collected responses. Only the set-device-address request is handled; it opens a modal frame UI
 * function.
 */
using Fdt;
using Fdt.Dtm;
using Fdt.Dtm.CommonComponent.Contract.DtmOperations;
using Fdt.Dtm.CommonComponent.Contract.Topology;
using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;
using Shared.Messages;
using System;
using System.Collections.Generic;

namespace Meldevio.Device.Dtm
{
    // DtmMessageConnector provides possibility to communicate to DTM instance from frame
    internal class DtmMessageConnector : IDtmMessageConnector
    {
        private readonly DeviceModel _deviceModel;

        public IEnumerable<Type> KnownMessageTypes => GetMessageTypes();

        public DtmMessageConnector(DeviceModel deviceModel)
        {
            _deviceModel = deviceModel ?? throw new ArgumentNullException("deviceModel");
        }

        public IAsyncResult BeginProcessMessages(IEnumerable<DtmRequestMessage> requestMessages, ProgressCallback<FdtList<DtmResponseMessage>> progressCallback, AsyncCallback callback, object asyncState)
        {
            // Requests are answered in input order and the list is returned only after the loop,
            // so responses line up one to one with requests; if any request throws, the delegate
            // returns no list.
            DtmOperation<IEnumerable<DtmResponseMessage>> dtmOperation = new DtmOperation<IEnumerable<DtmResponseMessage>>("DtmMessageConnector.BeginProcessMessages", delegate (DtmOperationContext context)
            {
                IList<DtmResponseMessage> list = new List<DtmResponseMessage>();
                foreach (DtmRequestMessage requestMessage in requestMessages)
                {
                    DtmResponseMessage item = ProcessDtmMessage(requestMessage);
                    list.Add(item);
                }

                return list;

            }, callback, asyncState);
            // The operation object itself is the IAsyncResult handed back, and it is what
            // EndProcessMessages and CancelProcessMessages later receive.
            _deviceModel.DtmComponent.DtmOperation.Start(dtmOperation, DtmOperationExecutionType.Synchronous);
            return dtmOperation;
        }

        public void CancelProcessMessages(IAsyncResult asyncResult)
        {
            DtmOperation.Cancel(asyncResult);
        }

        public IEnumerable<DtmResponseMessage> EndProcessMessages(IAsyncResult asyncResult)
        {
            return DtmOperation<IEnumerable<DtmResponseMessage>>.End(asyncResult);
        }

        private DtmResponseMessage ProcessDtmMessage(DtmRequestMessage request)
        {
            if (request is SetDeviceAddressRequestMessage)
            {
                // The response is built only after EndOpenDtmUiModal returns for the function
                // stored under key 2, and it carries no data.
                var dialogFunction = _deviceModel.FunctionByIdDictionary[2];
                var ar = _deviceModel.DtmComponent.FrameApplication.FrameUi.BeginOpenDtmUiModal(dialogFunction, null, null);
                _deviceModel.DtmComponent.FrameApplication.FrameUi.EndOpenDtmUiModal(ar);

                return new SetDeviceAddressResponseMessage();
            }

            // Every other request type, and a null request, for which the is test is false, ends
            // here.
            throw new FdtInvalidStateException();
        }

        /// <summary>
        /// KnownMessageTypes builds a new list on each read, naming the one request type
        /// ProcessDtmMessage accepts and its response.
        /// </summary>
        private IEnumerable<Type> GetMessageTypes()
        {
            var list = new List<Type>();

            list.Add(typeof(SetDeviceAddressRequestMessage));
            list.Add(typeof(SetDeviceAddressResponseMessage));

            return list;
        }
    }
}
