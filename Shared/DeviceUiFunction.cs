using System;

using Fdt;
using Fdt.Dtm;
using Fdt.Dtm.CommonComponent.Contract.DtmOperations;
using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;

using Shared.Messages;
using Shared.ParametersViewModels;

namespace Shared
{
    /// <summary>
    /// UI function of a device DTM: sends request messages to the device DTM for its view model
    /// and logs the outcome of each in the view model's messages.
    /// </summary>
    public abstract class DeviceUiFunction : UiFunctionBase
    {
        /// <summary>
        /// Set by the derived class when it creates the user interface.
        /// </summary>
        protected DeviceViewModel _viewModel;

        /// <summary>
        /// The operations group that the sends run in, so that they can be cancelled and waited
        /// for together.
        /// </summary>
        protected string _operationsGroupName;

        /// <summary>
        /// While the device DTM disconnects, no request is sent.
        /// </summary>
        protected bool _isDisconnectionInProgress;

        /// <summary>
        /// Drops the parameters shown for the device.
        /// </summary>
        public abstract void Release();

        /// <summary>
        /// Sends the request messages and waits for the responses.
        /// </summary>
        protected FdtList<DtmResponseMessage> SendRequests(FdtList<DtmRequestMessage> requests)
        {
            var asyncResult = _dtmUiMessaging.BeginSendMessages(requests, null, null, null);
            return _dtmUiMessaging.EndSendMessages(asyncResult);
        }

        /// <summary>
        /// Sends one request in the operations group. The parameters container shows the request
        /// as loading until it is answered; a successful response is handed to processResponse,
        /// then afterSuccess runs (a read-back after a write, for example).
        /// </summary>
        protected void StartSendOperation<TParameters, TResponse>(string operationName, string description, DtmRequestMessage request,
            DeviceParametersContainer<TParameters> parametersContainer, Action<TResponse> processResponse = null, Action afterSuccess = null)
            where TResponse : DtmResponseMessageWithSuccessStatus
        {
            var operation = new DtmOperation(operationName, context =>
            {
                if (_isDisconnectionInProgress)
                {
                    return;
                }

                parametersContainer.IsLoading = true;
                try
                {
                    var responses = SendRequests(new FdtList<DtmRequestMessage> { request });
                    if (responses.Count == 1 && responses[0] is TResponse response && response.IsSuccessful)
                    {
                        processResponse?.Invoke(response);
                        _viewModel.AddMessage(description + ": выполнено.", false);
                        afterSuccess?.Invoke();
                    }
                    else
                    {
                        _viewModel.AddMessage(description + ": ошибка.", true);
                    }
                }
                finally
                {
                    parametersContainer.IsLoading = false;
                }
            });
            _dtmOperation.Start(_operationsGroupName, operation, DtmOperationExecutionType.Sync, DtmOperationThreadType.Any);
        }
    }
}
