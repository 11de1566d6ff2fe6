/*
 * Tracks the child connections that a communication DTM gives to its children and runs their
 * connect, transaction and disconnect calls as asynchronous DTM operations. Each connect registers
 * a new Guid reference with an abort callback in a locked registry. Each started transaction is
 * held in a shared set until its End call removes it. Disconnect waits for the set to drain for
 * that reference, and AbortConnections fires every abort callback and then waits for the whole set
 * to empty. The shared set also serves as the lock for the abort flag, and the first connection
 * and the last disconnection switch the controller's active-children flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Fdt;
using Fdt.Communication;
using Fdt.Communication.Hart;
using Fdt.Dtm;
using Fdt.Dtm.CommonComponent.Contract;
using Fdt.Dtm.CommonComponent.Contract.DtmOperations;
using Fdt.Dtm.CommonComponent.Contract.Topology;
using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;
using Fdt.Dtm.Network.Hart;
using Shared. HartCommon;

namespace PointCommunication.Dtm.Infrastructure
{
    /// <summary>
    /// Subclasses provide the transaction handling through ProcessCommunicationRequest and may
    /// override the hooks that forward to the communication controller.
    /// </summary>
    public abstract class ChildCommunication : IChildCommunication
    {
        private readonly CommunicationControllerWithChannels _CommunicationController;
        private readonly Connections _Connections;
        /// <summary>
        /// Holds transaction operations from Begin until EndCommunicationRequest removes them, and
        /// is the lock object for _AbortInProgress as well as for itself.
        /// </summary>
        private readonly HashSet<DtmOperation> _CommunicationRequests;
        /// <summary>
        /// Set by AbortConnections and read under the _CommunicationRequests lock; it makes new
        /// transactions fail and is cleared only by a connect while the controller allows child
        /// connections.
        /// </summary>
        private bool _AbortInProgress;

        /// <summary>
        /// Registry of open child connections keyed by reference, and each public member locks the
        /// instance so connects, disconnects and aborts from different threads do not interleave.
        /// </summary>
        private class Connections
        {
            private readonly Dictionary<Guid, AbortCallback> _Connections;
            public Connections()
            {
                _Connections = new Dictionary<Guid, AbortCallback>();
            }

            public string DtmSystemGuiLabel { get; set; }

            /// <summary>
            /// Returns the count after adding, so the caller can detect the first connection when
            /// the result is 1; Dictionary.Add throws if the reference is already present.
            /// </summary>
            public int Add(Guid communicationReference, AbortCallback abortCallback)
            {
                lock (this)
                {
                    _Connections.Add(communicationReference, abortCallback);
                    return _Connections.Count;
                }
            }

            /// <summary>
            /// Returns the count after removing, so a result of 0 marks the last connection gone;
            /// removing an unknown reference leaves the count unchanged.
            /// </summary>
            public int Remove(Guid communicationReference)
            {
                lock (this)
                {
                    _Connections.Remove(communicationReference);
                    return _Connections.Count;
                }
            }

            public bool Contains(Guid communicationReference)
            {
                lock (this)
                {
                    return _Connections.ContainsKey(communicationReference);
                }
            }

            /// <summary>
            /// Calls every registered abort callback but keeps the entries, because
            /// AbortConnections clears them only after outstanding transactions have ended.
            /// </summary>
            public void Abort()
            {
                lock (this)
                {
                    foreach (KeyValuePair<Guid, AbortCallback> connection in _Connections)
                    {
                        AbortCallback abortCallback = connection.Value;
                        // Each callback gets its own reference and one abort detail carrying the
                        // DTM's GUI label.
                        var ctx = new HartAbortMessage(connection.Key, new FdtList<AbortDetails>(new AbortDetails("ParentChannel connection is disconnected or aborted.",DtmSystemGuiLabel)));
                        // Any exception from a callback is discarded so the remaining connections
                        // still get notified.
                        try
                        {
                            abortCallback(ctx);
                        }
                        catch (Exception)
                        {
                        }

                    }
                }
            }

            public void Clear()
            {
                lock (this)
                {
                    _Connections.Clear();
                }
            }
        }

        protected ChildCommunication(IDtmComponent dtmComponent, CommunicationControllerWithChannels communicationController)
        {
            DtmComponent = dtmComponent;
            _CommunicationController = communicationController;
            _Connections = new Connections();
            // The label is copied once here and is reused by every abort message.
            _Connections.DtmSystemGuiLabel = dtmComponent.RuntimeInformation.DtmSystemGuiLabel;
            _CommunicationRequests = new HashSet<DtmOperation>();
            _AbortInProgress = false;
            ChildConnectionDelay = 0;
            DelayCommunicationRequest = false;
        }

        public int ChildConnectionDelay { get; set; }

        /// <summary>
        /// Blocks the caller until every started transaction has been ended, so it must not run on
        /// a thread that would make those End calls.
        /// </summary>
        public void AbortConnections()
        {
            // The flag is set under the same lock the connect and transaction bodies check it
            // under, so no body that starts afterwards misses it.
            lock (_CommunicationRequests)
            {
                _AbortInProgress = true;
            }
            _Connections.Abort();
            // Spins with Sleep(0) until EndCommunicationRequest has removed every operation from
            // the set, including those of other connections.
            while (true)
            {
                lock (_CommunicationRequests)
                {
                    if (_CommunicationRequests.Count == 0)
                    {
                        break;
                    }
                }
                Thread.Sleep(0);
            }
            // Entries are dropped only now, after callbacks ran and transactions drained, and the
            // controller is then told there are no active children.
            _Connections.Clear();
            OnHasConnectedChildsChanged(false);
        }

        protected IDtmComponent DtmComponent { get; private set; }

        protected IDtmLogger Logger
        {
            get { return DtmComponent.Logger; }
        }

        protected CommunicationControllerWithChannels GetCommunicationController()
        {
            return _CommunicationController;
        }


        protected virtual void OnHasConnectedChildsChanged(bool hasActiveChilds)
        {
            _CommunicationController.HasActiveChildren = hasActiveChilds;
        }

        protected virtual string GetCommunicationState()
        {
            return _CommunicationController.GetCommunicationState();
        }

        protected virtual bool CanConnectChild
        {
            get
            {
                return _CommunicationController.CanConnectChild;
            }
        }

        /// <summary>
        /// Completes a connect that the controller left pending, once a child has actually
        /// connected.
        /// </summary>
        protected virtual void OnChildConnected()
        {
            if (_CommunicationController.IsConnectPending)
            {
                _CommunicationController.Connect(true);
            }
        }

        /// <summary>
        /// Finishes a disconnect that the controller left pending, and swallows any failure because
        /// it runs as a continuation after the child's disconnect.
        /// </summary>
        protected virtual void OnChildDisconnected()
        {
            if (_CommunicationController.IsDisconnectPending)
            {
                try
                {
                    _CommunicationController.Disconnect(false, false);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// When true, each transaction body waits a random 100 to 299 ms before processing, and
        /// stops early if cancellation is requested.
        /// </summary>
        protected bool DelayCommunicationRequest { get; set; }

        /// <summary>
        /// Implementations report the result through the passed ManualDtmOperation; exceptions they
        /// throw are turned into a cancelled or failed operation by the caller.
        /// </summary>
        protected abstract void ProcessCommunicationRequest(string channelId, FdtList<Fdt.Communication.TransactionRequest> request, Guid communicationReference, ProgressCallback<FdtList<TransactionResponse>> progress,
                                            object asyncState, ManualDtmOperation<FdtList<TransactionResponse>> operation, DtmOperationCancellationToken operationCancellationToken);

        /// <summary>
        /// The returned operation must be passed to EndConnect to obtain the HartConnectResponse
        /// with the new communication reference.
        /// </summary>
        public IAsyncResult BeginConnect(string channelId, ConnectRequest request, ProgressCallback progress, AbortCallback abortCallback, AsyncCallback callback, object asyncState)
        {
            Logger.LogVerbose(this, "BeginConnect - start async operation... ChannelId={0} ({1})", channelId, GetCommunicationState());
            var communicationOperation = new DtmOperation<ConnectResponse>("ChildCommunication.Connect", delegate(DtmOperationContext op, DtmOperationCancellationToken cancellationToken)
            {
                Logger.LogVerbose(this, "BeginConnect - AsyncBody... ChannelId={0} ({1})", channelId, GetCommunicationState());

                lock (_CommunicationRequests)
                {
                    // A controller that accepts children again clears an earlier abort, so
                    // connecting is the only way out of the aborted state.
                    if (CanConnectChild)
                    {
                        _AbortInProgress = false;
                    }
                    if (_AbortInProgress)
                    {
                        throw new FdtConnectionAbortedException("Connection was aborted.");
                    }
                }
                
                // A fresh Guid per connect makes duplicate keys in the registry practically
                // impossible.
                Guid communicationReference = Guid.NewGuid();
                var connectionCount = _Connections.Add(communicationReference, abortCallback);
                // Only the transition from zero to one connection switches the controller's
                // active-children flag to true.
                if (connectionCount == 1)
                {
                    OnHasConnectedChildsChanged(true);
                }
                OnChildConnected();
                // The response carries the new reference and a device address built from constant
                // values.
                return new HartConnectResponse(communicationReference, 0, true, new HartDeviceAddress(0, "shortTag", "longTag", HartDeviceAddress.AddressingModeSelection.PollingAddress, new HartLongAddress()));
            }, callback, asyncState);
            DtmComponent.DtmOperation.Start(communicationOperation);
            return communicationOperation;
        }

        public void CancelConnect(IAsyncResult asyncResult)
        {
            Logger.LogVerbose(this, "CancelConnect... ({0})", GetCommunicationState());
            ((DtmOperation) asyncResult).Cancel();
        }

        public ConnectResponse EndConnect(IAsyncResult asyncResult)
        {
            Logger.LogVerbose(this, "EndConnect... ({0})", GetCommunicationState());
            ConnectResponse result = ((DtmOperation<ConnectResponse>)asyncResult).GetResult();
            return result;
        }

        /// <summary>
        /// The operation is stored in _CommunicationRequests, so the caller must finish it with
        /// EndCommunicationRequest or AbortConnections and disconnect waits keep finding it.
        /// </summary>
        public IAsyncResult BeginCommunicationRequest(string channelId, FdtList<Fdt.Communication.TransactionRequest> requests, Guid communicationReference, ProgressCallback<FdtList<TransactionResponse>> progress, AsyncCallback callback, object asyncState)
        {
            Logger.LogVerbose(this, "BeginCommunicationRequest - start async operation... ChannelId={0}, CommunicationReference={1} ({2})",
                              channelId, communicationReference, GetCommunicationState());
            Logger.LogInfo(this, "Begin communication request.");

            // The operation's own async state is set to communicationReference rather than the
            // caller's asyncState, because BeginDisconnect casts AsyncState to Guid to find this
            // connection's transactions; the caller's asyncState goes to
            // ProcessCommunicationRequest.
            var communicationOperation = new ManualDtmOperation<FdtList<TransactionResponse>>("ChildCommunication.CommunicationRequest", delegate(ManualDtmOperation<FdtList<TransactionResponse>> currentOperation, DtmOperationCancellationToken cancellationToken)
            {
                Logger.LogVerbose(this, "BeginCommunicationRequest - AsyncBody... ({0})", channelId, communicationReference,
                              GetCommunicationState());

                lock (_CommunicationRequests)
                {
                    if (_AbortInProgress) throw new FdtConnectionAbortedException("Connection was aborted");
                }
                // Inputs are checked inside the body, so invalid arguments surface through the
                // operation's result rather than from this Begin call.
                if (string.IsNullOrEmpty(channelId)) throw new FdtOperationFailedException("The 'channelId' is an empty string.");
                if (communicationReference == Guid.Empty) throw new FdtOperationFailedException("The 'communicationReference' is an empty Guid.");
                if (requests == null) throw new FdtOperationFailedException("The 'requests' is a null reference.");
                if (!requests.Any()) throw new FdtOperationFailedException("The 'requests' is an empty list.");

                if (DelayCommunicationRequest)
                {
                    // Example: Next(100, 300) returns 100 to 299; a draw of 150 gives 15 rounds of
                    // 10 ms, checking cancellation before each sleep.
                    var random = new Random(Environment.TickCount);
                    var milliseconds = random.Next(100, 300);
                    while (milliseconds > 0)
                    {
                        milliseconds -= 10;
                        if (cancellationToken.IsCancellationRequested)
                        {
                            throw new FdtConnectionAbortedException("Communication request was cancelled due to connection abort.");
                        }
                        Thread.Sleep(10);
                    }
                }
                // Cancellation and other failures from the subclass are recorded on the manual
                // operation so EndCommunicationRequest sees them.
                try
                {
                    ProcessCommunicationRequest(channelId, requests, communicationReference, progress, asyncState, currentOperation, cancellationToken);
                }
                catch (FdtOperationCancelledException ex)
                {
                    currentOperation.SetCancelled(ex.Message);
                }
                catch (Exception ex)
                {
                    currentOperation.SetException(ex);
                }
            }, callback, communicationReference);

            // Adding before Start ensures the operation is already visible to AbortConnections and
            // BeginDisconnect when its body begins to run.
            lock (_CommunicationRequests)
            {
                _CommunicationRequests.Add(communicationOperation);
            }
            DtmComponent.DtmOperation.Start(communicationOperation);
            return communicationOperation;
        }

        public void CancelCommunicationRequest(IAsyncResult asyncResult)
        {
            DtmOperation.Cancel(asyncResult);
        }

        /// <summary>
        /// Accepts only operations created by BeginCommunicationRequest, and throws
        /// FdtInvalidReferenceException for anything else.
        /// </summary>
        public FdtList<TransactionResponse> EndCommunicationRequest(IAsyncResult asyncResult)
        {
            Logger.LogVerbose(this, "EndCommunicationRequest... ({0})", GetCommunicationState());

            var operation = asyncResult as DtmOperation<FdtList<TransactionResponse>>;
            if (operation == null) throw new FdtInvalidReferenceException("The IAsyncResult object is invalid.");

            try
            {
                return operation.GetResult();
            }
            finally
            {
                // The finally block removes and disposes the operation even when GetResult throws,
                // which is what lets the wait loops in AbortConnections and BeginDisconnect
                // finish.
                lock (_CommunicationRequests)
                {
                    _CommunicationRequests.Remove(operation);
                }
                operation.Dispose();
            }
        }

        public IAsyncResult BeginDisconnect(string channelId, DisconnectRequest request, ProgressCallback progress, AsyncCallback callback, object asyncState)
        {
            Logger.LogVerbose(this, "BeginDisconnect - start async operation... ChannelId={0}, AbortPendingTransactions={1} ({2})",
                              channelId, request.AbortPendingTransactions, GetCommunicationState());
            var communicationOperation = new DtmOperation<DisconnectResponse>(
                "ChildCommunication.Disconnect", delegate(DtmOperationContext op)
                                                     {
                                                         Logger.LogVerbose(this, "BeginDisconnect - AsyncBody... ChannelId={0}, AbortPendingTransactions={1} ({2})", 
                                                             channelId, request.AbortPendingTransactions, GetCommunicationState());

                                                         // A reference that was never connected, or that was
                                                         // already removed or cleared by an abort, fails the
                                                         // disconnect.
                                                         if (!_Connections.Contains(request.CommunicationReference))
                                                         {
                                                             throw new FdtOperationFailedException("Invalid disconnect call");
                                                         }

                                                         // The loop takes a new snapshot on each pass and
                                                         // stops only once a pass finds no transaction in the
                                                         // set that carries this reference.
                                                         int retryCounter = 1;
                                                         while (retryCounter > 0)
                                                         {
                                                             List<DtmOperation> liveOperations;
                                                             lock (_CommunicationRequests)
                                                             {
                                                                 // The snapshot is taken under the lock and waited on
                                                                 // outside it, so EndCommunicationRequest can still
                                                                 // remove operations meanwhile.
                                                                 liveOperations = _CommunicationRequests.Where(
                                                                     communicationRequestOperation => request.CommunicationReference == (Guid)communicationRequestOperation.AsyncState).ToList();
                                                             }
                                                             Logger.LogVerbose(this, "BeginDisconnect - AsyncBody - Wait for communication requests... Atempt #{0}, LiveRequests={1}, AbortPendingTransactions={2} ({3})", 
                                                                 retryCounter, liveOperations.Count, request.AbortPendingTransactions, GetCommunicationState());
                                                            foreach (DtmOperation communicationRequest in liveOperations)
                                                             {
                                                                 if (!communicationRequest.IsCompleted)
                                                                 {
                                                                     try
                                                                     {
                                                                         // With AbortPendingTransactions the running
                                                                         // transactions are cancelled first; otherwise
                                                                         // disconnect waits for them to complete normally,
                                                                         // and errors while waiting are ignored.
                                                                         if (request.AbortPendingTransactions)
                                                                         {
                                                                             communicationRequest.Cancel();
                                                                         }
                                                                         communicationRequest.Wait();
                                                                     }
                                                                     catch
                                                                     {
                                                                     }
                                                                 }
                                                             }
                                                             // Execute a second round of waiting only if there were last moment requests..
                                                             retryCounter = liveOperations.Count > 0 ? retryCounter + 1 : 0;
                                                             Thread.Sleep(0);
                                                         }

                                                         // Only the transition to zero connections switches
                                                         // the controller's active-children flag to false.
                                                         var connectionCount =_Connections.Remove(request.CommunicationReference);
                                                         if (connectionCount == 0)
                                                         {
                                                             OnHasConnectedChildsChanged(false);
                                                         }
                                                         var result = new HartDisconnectResponse(request.CommunicationReference);
                                                         return result;
                                                     }, callback, asyncState);
            ((DtmOperation)communicationOperation).ContinueWith(delegate(DtmOperation previous, DtmOperationContext op) { OnChildDisconnected(); });
            // OnChildDisconnected is chained before Start so that it runs after the disconnect
            // body.
            DtmComponent.DtmOperation.Start(communicationOperation);
            return communicationOperation;
        }

        public DisconnectResponse EndDisconnect(IAsyncResult asyncResult)
        {
            Logger.LogVerbose(this, "EndDisconnect... ({0})", GetCommunicationState());
            DisconnectResponse result = ((DtmOperation<DisconnectResponse>) asyncResult).GetResult();
            return result;
        }
    }
}
