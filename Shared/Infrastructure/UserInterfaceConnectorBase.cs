using System;
using System.Collections.Generic;

using Fdt;
using Fdt.Dtm;
using Fdt.Dtm.CommonComponent.Contract;
using Fdt.Dtm.CommonComponent.Contract.UserInterface;
using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;

namespace Shared.Infrastructure
{
    /// <summary>
    /// Runs the UI request messages of a device DTM: each batch in one DTM operation, one response
    /// per request in the same order, answered by ProcessUiMessage.
    /// </summary>
    public abstract class UserInterfaceConnectorBase : IUserInterfaceConnector
    {
        private readonly IDtmComponent _dtmComponent;

        protected UserInterfaceConnectorBase(IDtmComponent dtmComponent)
        {
            _dtmComponent = dtmComponent ?? throw new ArgumentNullException(nameof(dtmComponent));
        }

        public IEnumerable<Type> KnownMessageTypes => GetKnownMessageTypes();

        public abstract DtmResponseMessage ProcessUiMessage(DtmRequestMessage message);

        public abstract List<Type> GetKnownMessageTypes();

        public IAsyncResult BeginProcessMessages(IEnumerable<DtmRequestMessage> requestMessages, ProgressCallback<FdtList<DtmResponseMessage>> progressCallback, AsyncCallback callback, object asyncState)
        {
            // The request sequence is read only when the operation body runs, not here, so it must
            // not change before then. An empty sequence gives an empty response list.
            var operation = new DtmOperation<IEnumerable<DtmResponseMessage>>("UserInterfaceConnector.ProcessMessages", context =>
            {
                var responseMessages = new List<DtmResponseMessage>();
                foreach (var requestMessage in requestMessages)
                {
                    responseMessages.Add(ProcessUiMessage(requestMessage));
                }

                return responseMessages;
            }, callback, asyncState);

            _dtmComponent.DtmOperation.Start(operation);
            return operation;
        }

        /// <summary>
        /// Takes the IAsyncResult returned by BeginProcessMessages.
        /// </summary>
        public void CancelProcessMessages(IAsyncResult asyncResult)
        {
            DtmOperation.Cancel(asyncResult);
        }

        /// <summary>
        /// Takes the IAsyncResult returned by BeginProcessMessages and gives the response list
        /// built in the operation body.
        /// </summary>
        public IEnumerable<DtmResponseMessage> EndProcessMessages(IAsyncResult asyncResult)
        {
            return DtmOperation<IEnumerable<DtmResponseMessage>>.End(asyncResult);
        }

        /// <summary>
        /// The device DTM keeps no state per open window.
        /// </summary>
        public void RegisterUserInterface(int functionId, Guid invokeId)
        {
        }

        /// <summary>
        /// Nothing to release, since RegisterUserInterface keeps nothing.
        /// </summary>
        public void UnregisterUserInterface(Guid invokeId)
        {
        }
    }
}
