namespace Meldevio.Device.Dtm.Infrastructure
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Runtime.ExceptionServices;
    using System.Threading;

    using Fdt;
    using Fdt.Communication;
    using Fdt.Dtm;
    using Fdt.Dtm.CommonComponent.Contract;
    using Fdt.Dtm.CommonComponent.Contract.Configuration;
    using Fdt.Dtm.CommonComponent.Contract.DtmOperations;
    using Fdt.Dtm.CommonComponent.Contract.Topology;
    using Fdt.Dtm.CommonComponent.Infrastructure;
    using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;
    using Fdt.Dtm.Network;

    using Meldevio.Device.Dtm.Infrastructure.Messages;

    //
    //  Remark Async - Start communication usually happens in parallel to device type check.
    //
    //  Reentrancy
    //    Irrelevant in DevMod, already checked in FDT-Frame.
    //    Someone could also call end on another thread with already processed result.
    //
    //  AsyncCallback -   It is not stored in the class and the Asynchroniation is not visable to the user.
    //                    Therefore, one can make the assumption that the callback always will be executed
    //                    on the same thread as the caller.
    //

    /// <summary>
    /// Dtm CommunicationController
    /// </summary>
    public abstract class CommunicationController : ICommunicationController
    {
        private DtmOperation _DeviceTypeCheckOperation;
        private IAsyncResult _ParentConnectOperationHandle;
        private ManualDtmOperation _StopCommunicationOperation;
        private Action _PendingFinishStopCommunication;
        private bool _CommunicationAllowed;
        private bool _DisconnectInProgress;
        private bool _ConnectionStarted;
        private bool _ConnectInProgress;
        private readonly object _SyncObject;
        private int _connectCount;
        public List<Guid> _CommunicationReference = new List<Guid>();
        /// <summary>
        /// Initializes a new instance of the <see cref="CommunicationController"/> class.
        /// </summary>
        protected CommunicationController(IDtmComponent dtmComponent, DeviceModelBase deviceModel)
        {
            if (dtmComponent == null) { throw new ArgumentNullException("dtmComponent"); }
            if (deviceModel == null) { throw new ArgumentNullException("deviceModel"); }

            this.DtmComponent = dtmComponent;
            this.DeviceModel = deviceModel;

            this.AbortPendingTransactionsOnDisconnect = false;

            this._DeviceTypeCheckOperation = null;
            this._ParentConnectOperationHandle = null;
            this._StopCommunicationOperation = null;
            _PendingFinishStopCommunication = null;

            this._CommunicationAllowed = false;
            this._DisconnectInProgress = false;
            this._ConnectionStarted = false;
            this._ConnectInProgress = false;
            this._SyncObject = new object();
        }

        /// <summary>
        /// Start communication internal. The function call must be first called by the inheriting class.
        /// </summary>
        /// <param name="onlineConnectMode">The online connect mode.</param>
        /// <param name="deviceTypeCheckMode">The device type check mode.</param>
        void ICommunicationController.StartCommunication(ConnectMode onlineConnectMode, DeviceTypeCheckMode deviceTypeCheckMode)
        {
            this.Logger.LogVerbose(this, "StartCommunication... (ConnectMode={0}, DeviceTypeCheckMod={1})", onlineConnectMode, deviceTypeCheckMode);
            this.ConfigureCummunicationProcessing();
            this.StartCommunication(onlineConnectMode, deviceTypeCheckMode);
        }

        /// <summary>
        /// Begins the stop communication internal asynchronous. The function call must be first called by the inheriting class.
        /// </summary>
        /// <param name="progress">The progress call back delegate.</param>
        /// <param name="callback">The async call back delegat.</param>
        /// <param name="asyncState">The async state.</param>
        /// <returns>
        /// An <see cref="IAsyncResult"/> that represents the asynchronous operation, which could still be pending.
        /// </returns>
        public IAsyncResult BeginStopCommunication(ProgressCallback progress, AsyncCallback callback, object asyncState)
        {
            this.Logger.LogVerbose(this, "BeginStopCommunication... (--> async call StopCommunication) [Parallel]");

            var newOperation = new ManualDtmOperation(
                                    "CommunicationController.StopCommunication", 
                                    currentOperation =>
                                    { 
                                        // StopCommunication may return before it is finished;
                                        // completion is signalled only when the finish action
                                        // runs, which can be later from the disconnect callback.
                                        try
                                        {
                                            this.StopCommunication(progress, () => this.FinishStopCommunication());
                                        }
                                        catch (Exception)
                                        {
                                            // A stop that fails frees the slot again, so a later
                                            // stop request can run.
                                            Interlocked.CompareExchange(ref this._StopCommunicationOperation, null, currentOperation);
                                            throw;
                                        }
                                    }, 
                                    callback, 
                                    asyncState);
            
            // CompareExchange claims the single stop slot atomically; a second
            // BeginStopCommunication while one is still pending finds it non-null and fails
            // instead of replacing the running operation.
            if (Interlocked.CompareExchange(ref this._StopCommunicationOperation, newOperation, null) != null)
            {
                throw new FdtOperationFailedException("The BeginStopCommunication is already running.");
            }

            this.DtmComponent.DtmOperation.Start(newOperation, DtmOperationExecutionType.Sync);

            return newOperation;
        }
        
        private void FinishStopCommunication()
        {
            var stopCommunicationOperation = this._StopCommunicationOperation;
            if (stopCommunicationOperation != null)
            {
                // Only the caller that swaps the stored operation back to null completes it, so
                // SetCompleted runs at most once even if the finish action is reached from more
                // than one path.
                if (Interlocked.CompareExchange(ref this._StopCommunicationOperation, null, stopCommunicationOperation) != null)
                {
                    // CommunicationAllowed is cleared before SetCompleted so a waiter released by
                    // EndStopCommunication already sees the stopped state.
                    this.CommunicationAllowed = false;
                    stopCommunicationOperation.SetCompleted();
                }
            }
        }

        /// <summary>
        /// Ends the asynchronous stop communication internal.
        /// </summary>
        /// <param name="asyncResult">The result of the manual calling of the DtmOperation.Start function, returned by an asynchronous call.</param>
        public void EndStopCommunication(IAsyncResult asyncResult)
        {
            this.Logger.LogVerbose(this, "EndStopCommunication... (<-- async call StopCommunication)");
            if (asyncResult == null) { throw new ArgumentNullException("asyncResult"); }

            // The cast assumes the handle came from BeginStopCommunication; any other IAsyncResult
            // type throws InvalidCastException.
            var operation = (DtmOperation)asyncResult;
            try
            {
                operation.Wait();
            }
            finally
            {
                // The operation is disposed even when Wait throws, so a failed stop still releases
                // its handle.
                operation.Dispose();
            }
        }

        /// <summary>
        /// Gets the device model.
        /// </summary>
        /// <returns>The device model.</returns>
        protected DeviceModelBase GetDeviceModel()
        {
            return this.DeviceModel;
        }

        /// <summary>
        /// Gets or sets the DTM component.
        /// </summary>
        /// <value>The DTM component.</value>
        protected IDtmComponent DtmComponent { get; private set; }

        /// <summary>
        /// Gets the logger.
        /// </summary>
        /// <value>The DTM Logger.</value>
        protected IDtmLogger Logger { get { return DtmComponent.Logger; } }

        /// <summary>
        /// Gets the parent channel.
        /// </summary>
        /// <value>The parent channel.</value>
        protected IParentCommunicationChannel ParentChannel { get { return DtmComponent.ParentCommunicationChannel; } }
        
        /// <summary>
        /// Called when the communication was started to adjust the dtm function call processing.
        /// </summary>
        protected virtual void ConfigureCummunicationProcessing()
        {
        }

        /// <summary>
        /// Gets or sets a value indicating whether to abort pending transactions on disconnect.
        /// </summary>
        /// <value><c>true</c> if abort pending transactions on disconnect; otherwise, <c>false</c>.</value>
        public bool AbortPendingTransactionsOnDisconnect { get; set; }

        /// <summary>
        /// Gets the sync object.
        /// </summary>
        /// <value>The sync object.</value>
        protected object SyncObject { get { return this._SyncObject; } }

        /// <summary>
        /// Gets a value indicating whether [communication allowed to copy the device model reference to the datamodel].
        /// </summary>
        /// <value><c>true</c> if [communication allowed]; otherwise, <c>false</c>.</value>
        protected internal bool CommunicationAllowed
        {
            get
            {
                lock (this.SyncObject) { return this._CommunicationAllowed; }
            }

            private set
            {
                lock (this.SyncObject) { this._CommunicationAllowed = value; }
            }
        }

        protected bool DisconnectInProgress
        {
            get
            {
                lock (this.SyncObject) { return this._DisconnectInProgress; }
            }

            private set
            {
                lock (this.SyncObject) { this._DisconnectInProgress = value; }
            }
        }

        protected bool ConnectionStarted
        {
            get
            {
                lock (this.SyncObject) { return this._ConnectionStarted; }
            }

            private set
            {
                lock (this.SyncObject) { this._ConnectionStarted = value; }
            }
        }

        protected bool ConnectInProgress
        {
            get
            {
                lock (this.SyncObject) { return this._ConnectInProgress; }
            }

            private set
            {
                lock (this.SyncObject) { this._ConnectInProgress = value; }
            }
        }


        /// <summary>
        /// Gets a value indicating whether this instance is online.
        /// </summary>
        /// <value><c>true</c> if this instance is online; otherwise, <c>false</c>.</value>
        protected internal bool IsOnline 
        { 
            get 
            { 
                lock (SyncObject)
                {
                    return 
                        (this._ConnectionStarted == true) &&
                        (this._DisconnectInProgress == false); 
                }
            }
        }
        
        /// <summary>
        /// Gets a textual representation of the dtm communication state.
        /// </summary>
        /// <returns>The communication state.</returns>
        public virtual string GetCommunicationState()
        {
            lock (this._SyncObject)
            {
                return string.Format(
                    "CommunicationController State: communicationAllowed={0}, connectionStarted={1}, disconnectInProgress={2}, connectInProgress={3}", 
                    this._CommunicationAllowed,
                    this._ConnectionStarted,
                    this._DisconnectInProgress,
                    this._ConnectInProgress);
            }
        }

        /// <summary>
        /// Gets the status of the parent channel connection.
        /// </summary>
        /// <remarks>
        ///             Deadlock Alert!
        ///             
        ///             Message Flow 1:
        ///             ---------------
        ///             Dtm.CommunicationController:Method - lock(SyncObject)
        ///             call Dtm.ParentChannel:Method - call GetParentChannel...
        ///             call Fdt.Dtm.Message:Method..   - lock(Message.SyncObject)
        ///               
        ///             Message Flow 2:
        ///             ---------------
        ///             Fdt.Dtm.Message:Method - lock(Message.SyncObject)
        ///             call Dtm.ParentChannel:Method - call GetParentChannel...
        ///             call Fdt.Dtm.Message:Method..   - lock(Message.SyncObject)
        ///             
        ///             Message Flow 3:
        ///             ---------------
        ///             timer (Thread) - call DeviceModelBase:Method... - lock(SyncObject)
        ///             call Fdt.Dtm.Message:Method..   - lock(Message.SyncObject)
        ///     
        ///             
        ///             Contract-Specification of ParentChannel:GetParentChannel:
        ///             ------------------------------------------------
        ///             Doesen't mention a possible callback to the Dtm during ParentChannel:GetParentChannel
        ///     
        ///             Potential Deadlock Locations
        ///             ----------------------------
        ///             Dtm.CommunicationController:Method - lock(SyncObject) [1]
        ///             Fdt.Dtm.Message:Method               - lock(Message.SyncObject) [2,3]
        ///             
        ///             Solution
        ///             -------- 
        ///             Avoid [2] by change of code:
        ///             
        ///             Code location 1008:
        ///             original: return comState; 
        ///             new: return ConnectionStatus;
        ///             
        ///             Remark: 
        ///             An Association of all complex attributes to the reason of the first occurrences of the link is missing.
        ///  
        /// </remarks>
        /// <value>The state of the communication.</value>
        public CommunicationControllerState ConnectionStatus
        {
            get
            {
                // The nested property getters take SyncObject again; C# monitors are reentrant on
                // the same thread, so this does not block.
                lock (this._SyncObject)
                {
                    // The checks are ordered: a disallowed state hides every other flag, and
                    // connecting wins over disconnecting and connected.
                    if (!this.CommunicationAllowed) { return CommunicationControllerState.CommunicationNotAllowed; }
                    if (this.ConnectInProgress) { return CommunicationControllerState.Connecting; }
                    if (this.DisconnectInProgress) { return CommunicationControllerState.Disconnecting; }
                    if (this.ConnectionStarted) { return CommunicationControllerState.Connected; }

                    return CommunicationControllerState.Disconnected;
                }
            } 
        }
        
        /// <summary>
        /// Gets the connect mode.
        /// </summary>
        /// <value>The connect mode.</value>
        protected ConnectMode ConnectMode { get; private set; }

        /// <summary>
        /// Gets the device type check mode.
        /// </summary>
        /// <value>The device type check mode.</value>
        protected DeviceTypeCheckMode DeviceTypeCheckMode { get; private set; }

        /// <summary>
        /// Gets a value indicating whether connect is needed on start communication.
        /// </summary>
        /// <value><c>true</c> if connect is needed; otherwise, <c>false</c>.</value>
        protected virtual bool IsConnectNeedeOnStartCommunication
        {
            get
            {
                // A connect runs at start when online functions are already running or the mode is
                // AutoOnline.
                return DeviceModel.HasRunningOnlineFunctions() || this.ConnectMode == ConnectMode.AutoOnline;
            }
        }


        /// <summary>
        /// Gets a value indicating whether this instance can connect.
        /// </summary>
        /// <value><c>true</c> if this instance can connect; otherwise, <c>false</c>.</value>
        public bool CanConnect
        { 
            get
            {
                lock (this.SyncObject)
                {
                    var dt = DtmComponent.RuntimeInformation.GetDeviceType(DtmComponent.RuntimeInformation.ActiveDeviceType) as IDeviceTypeConfiguration;
                    bool isGateway = false;
                    // Only a gateway device type is limited to one connection; other types may
                    // connect again while already connected.
                    if (dt != null) if (dt.Category == Fdt.Dtm.CommonComponent.Contract.Configuration.DeviceTypeCategory.Gateway) isGateway = true;


                    // Reads the fields directly because the lock is already held, and all four
                    // must agree for a new connect.
                    if ((this._CommunicationAllowed == true) &&
                        (this._ConnectInProgress == false) &&
                        (this._ConnectionStarted == false || (this._ConnectionStarted == true && !isGateway)) &&
                        (this._DisconnectInProgress == false))
                    {
                        return true;
                    }

                    return false;  
                }
            } 
        }

        /// <summary>
        /// Gets a value indicating whether this instance can disconnect.
        /// </summary>
        /// <value><c>true</c> if this instance can disconnect; otherwise, <c>false</c>.</value>
        public bool CanDisconnect
        {
            get
            {
                lock (this.SyncObject)
                {
                    if ((this._CommunicationAllowed == true) &&
                        (this._ConnectionStarted == true)  &&
                        (this._ConnectInProgress == false) &&
                        (this._DisconnectInProgress == false))
                    {
                        return true;
                    }

                    return false;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance can stop communication.
        /// </summary>
        /// <value><c>true</c> if this instance can stop communication; otherwise, <c>false</c>.</value>
        protected bool CanStopCommunication
        {
            get
            {
                lock (this.SyncObject)
                {
                    // Stop without disconnect is allowed only when nothing is connected and no
                    // connect or disconnect is running.
                    if ((this._CommunicationAllowed == true) &&
                        (this._ConnectionStarted == false) &&
                        (this._ConnectInProgress == false) &&
                        (this._DisconnectInProgress == false))
                    {
                        return true;
                    }

                    return false;
                }
            }
        }

        /// <summary>
        /// Gets or sets the connect count.
        /// </summary>
        /// <value>The connect count.</value>
        public int ConnectCount 
        {
            get { return _connectCount; }
            set { _connectCount = value; }
        }

        /// <summary>
        /// Initiates the start of the communication service and enables online function execution.
        /// </summary>
        /// <param name="onlineConnectMode">The online connect mode defines if the ICommunication.AutoConnect or ICommunication.AutoOnline function will be called on enabling of the online functions. AutoConnect and AutoOnline differ in the parent channel settings.</param>
        /// <param name="deviceTypeCheckMode">Device type check mode defines if entire device type checks will be released.</param>
        protected virtual void StartCommunication(ConnectMode onlineConnectMode, DeviceTypeCheckMode deviceTypeCheckMode)
        {
            this.Logger.LogVerbose(this, "StartCommunication...  ConnectMode = {0} ({1}), DeviceTypeCheckMode = {2}", onlineConnectMode, GetCommunicationState(), deviceTypeCheckMode);

            DtmComponent.Logger.LogWarning(this, "StartCommunication");

            this.ConnectMode = onlineConnectMode;
            this.DeviceTypeCheckMode = deviceTypeCheckMode;

            lock (this._SyncObject)
            {
                // The check and the set share one lock so two concurrent starts cannot both pass.
                if (this.CommunicationAllowed) { throw new FdtOperationFailedException("Failed to perform StartCommunication. The DTM is already in CommunicationAllowed state."); }

                this.CommunicationAllowed = true;
            }

            // Online functions are enabled before any automatic connect, so they are available
            // even if the connect then throws.
            DeviceModel.EnableOnlineFunctions(true);

            if (IsConnectNeedeOnStartCommunication)
            {
                try
                {
                    this.Connect();
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Stops the communication and disables further online functions within the DTM.
        /// </summary>
        /// <remarks>This function is Parallel with AllowedParallel = true. </remarks>
        /// <param name="progress">The progress call back function.</param>
        /// <param name="finishStopCommunication">The finish stop communication call back function.</param>
        protected virtual void StopCommunication(ProgressCallback progress, Action finishStopCommunication)
        {
            this.Logger.LogVerbose(this, "StopCommunication... ({0})", GetCommunicationState());

            if (!this.CommunicationAllowed) { throw new FdtOperationFailedException("Failed to perform StopCommunication. The DTM is already in Running state."); }

            lock (this._SyncObject)
            {
                // StopCommunication must run exclusive
                if (this._PendingFinishStopCommunication != null) { throw new FdtOperationFailedException("The stop communication is already running."); }
                this._PendingFinishStopCommunication = finishStopCommunication;

                // if connect is still in progress postpone StopCommuncation after connect or disconnect terminated
                if (_ConnectInProgress) { return; }
            }

            // Disconnect or shutdown communication
            if (this.CanDisconnect)
            {
                // Set before disconnecting and never reset here, so every later disconnect also
                // aborts pending transactions.
                this.AbortPendingTransactionsOnDisconnect = true; // Abort all pending communication on disconnect.

                // Do disconnect in a separate operation with target DTM as owner or it will produce a 
                // lock with the CommunicationControllerState in the IsOnlineChanged case
                var disconnectOp =
                        new DtmOperation(
                             "Disconnect all",
                             (op) =>
                             {
                                 try
                                 {
                                     // Disconnect is repeated while CanDisconnect holds, so every
                                     // connection still counted is taken down before the stop
                                     // finishes; each Disconnect takes one reference off, even
                                     // when it fails.
                                     while (this.CanDisconnect)
                                     {
                                         this.Disconnect(true, true);
                                     }
                                 }
                                 catch (Exception)
                                 {
                                     throw;
                                 }
                             }                                    
                        );
                DtmComponent.DtmOperation.Start(disconnectOp, DtmOperationExecutionType.Sync);
            }
            else if (this.CanStopCommunication)
            {
                lock (this._SyncObject)
                {
                    // The pending action is cleared under the lock before it is invoked, so a
                    // disconnect callback cannot run the same finish a second time.
                    this._PendingFinishStopCommunication = null;
                }
                // If neither branch applies, for example while a disconnect is already running,
                // the finish is left pending for that disconnect's callback to run.
                finishStopCommunication();
                DeviceModel.DisableOnlineFunctions();
            }
        }

        /// <summary>
        /// Gets or Sets the communicationReference.
        /// </summary>
        public List<Guid> CommunicationReference
        {
            get { return _CommunicationReference; }
            set { _CommunicationReference = value; } 
        }

        /// <summary>
        /// Initiates the establishment of the connection to the parent channel.
        /// </summary>
        /// <param name="synchronously">
        /// Indicates if the function should run synchronously rather than asynchronously.
        /// </param>
        public void Connect(bool synchronously = false)
        {
            ConnectResponse response;
            Connect(synchronously, out response);
        }
        public void Connect(bool synchronously, out ConnectResponse response)
        {
            ConnectResponse responseConnect = null;
            this.Logger.LogVerbose(this, "Connect - BeginConnect to parent channel ({0})", GetCommunicationState());

            lock (this._SyncObject)
            {
                // CanConnect is read inside the held lock, so the check and the ConnectInProgress
                // flag are set atomically against other connects.
                if (!this.CanConnect) { throw new FdtOperationFailedException("Cannot Connect. The parent channel connection is already in Connecting, Connected or Disconnecting state."); }

                this._ConnectInProgress = true;
            }

            var asyncConnectCallback = new AsyncCallback(
                handle =>
                {
                    // Set when EndConnect fails or is cancelled; rethrown once a pending stop is
                    // handled.
                    ExceptionDispatchInfo connectFailure = null;
                    try
                    {
                        // Valid only after BeginConnect has returned and stored the handle; a
                        // callback raised inside BeginConnect before that assignment would still
                        // see the old value.
                        Debug.Assert(handle == _ParentConnectOperationHandle);

                        this.Logger.LogVerbose(this, "Connect - BeginConnect Callback - call EndConnect to parent channel ({0})", GetCommunicationState());
                        responseConnect = this.ParentChannel.Communication.EndConnect(handle);
                        _ParentConnectOperationHandle = null;
                        lock (this._SyncObject)
                        {
                            if(responseConnect != null)
                            {
                                // Every successful connect adds its reference; the list is what
                                // tells how many connections to the parent are open.
                                CommunicationReference.Add(responseConnect.CommunicationReference);
                            }
                            this._ConnectInProgress = false;
                            this._ConnectionStarted = true;
                        }
                        this.Logger.LogVerbose(this, "Connect - BeginConnect Callback - EndConnect to parent channel finished ({0})", GetCommunicationState());
                    }
                    catch (FdtOperationCancelledException ex)
                    {
                        lock (this._SyncObject)
                        {
                            this._ConnectInProgress = false;
                        }
                        this.Logger.LogError(this, ex, "Connect - BeginConnect Callback - EndConnect to parent channel cancelled ({0})", GetCommunicationState());
                        // A cancelled connect is rethrown at the end, so the connected handling
                        // below is skipped for it.
                        connectFailure = ExceptionDispatchInfo.Capture(ex);
                    }
                    catch (Exception ex)
                    {
                        lock (this._SyncObject)
                        {
                            this._ConnectInProgress = false;
                        }
                        this.Logger.LogError(this, ex, "Connect - BeginConnect Callback - EndConnect to parent channel failed ({0})", GetCommunicationState());
                        connectFailure = ExceptionDispatchInfo.Capture(ex);
                    }

                    bool pendingFinish = false;

                    lock (this._SyncObject)
                    {
                        pendingFinish = (this._PendingFinishStopCommunication != null);
                    }

                    if (pendingFinish)
                    {
                        this.Logger.LogVerbose(this, "Connect - BeginConnect Callback - call Disconnect due to pending StopCommincation ({0})", GetCommunicationState());
                        try
                        {
                            // In case of a pending Stop Communication disconnect; after a failed
                            // connect nothing may be left to disconnect, and the postponed stop
                            // runs now.
                            if (this.CanDisconnect)
                                this.Disconnect(true);
                            else
                                this.RunPendingStopCommunication();
                        }
                        catch (Exception ex)
                        {
                            this.Logger.LogError(this, ex, "Connect - BeginConnect Callback - Disconnect to parent channel failed ({0})", GetCommunicationState());
                        }
                    }
                    else
                    {
                        this.DeviceModel.EnableOnlineFunctions(this.IsOnline);

                        if (connectFailure == null)
                        {
                            this.OnParentChannelConnected();

                            // The device type check is only requested when the first stored
                            // reference is not Guid.Empty.
                            if (CommunicationReference.FirstOrDefault() != Guid.Empty)              // only in a gateway case
                                this.RequestDeviceTypeCheck();
                        }
                    }

                    // A synchronous caller gets the failure of the connect.
                    connectFailure?.Throw();
                });

            var progressCallBack =  new ProgressCallback((progressInfo, asyncState) => DtmComponent.Functions.SendUiFunctionEvent(
            new ConnectionProgressEventMessage(progressInfo)));

            // The count rises before BeginConnect; a BeginConnect that throws takes it back.
            Interlocked.Increment(ref _connectCount);

            // Call BeginConnect of parent channel
            try
            {
                this._ParentConnectOperationHandle = this.ParentChannel.Communication.BeginConnect(
                    this.CreateParentChannelConnectRequest(), 
                    this.InternalParentChannelAbortCallback,
                    progressCallBack,
                    synchronously == false ? asyncConnectCallback : null, 
                    null);
            }
            catch (Exception)
            {
                // A connect that cannot start is no longer in progress; a stop postponed
                // meanwhile runs now.
                lock (this._SyncObject)
                {
                    this._ConnectInProgress = false;
                }
                Interlocked.Decrement(ref _connectCount);
                this.RunPendingStopCommunication();
                throw;
            }

            if (synchronously)
            {
                asyncConnectCallback(this._ParentConnectOperationHandle);
            }

            // The response is filled only in synchronous mode; asynchronously the callback has not
            // run yet and null is returned.
            response = responseConnect;
        }

        /// <summary>
        /// Runs a stop communication that was postponed while a connect was in progress.
        /// </summary>
        private void RunPendingStopCommunication()
        {
            Action finishStopCommunication;
            lock (this._SyncObject)
            {
                finishStopCommunication = this._PendingFinishStopCommunication;
                this._PendingFinishStopCommunication = null;
            }
            if (finishStopCommunication != null)
                this.StopCommunication(null, finishStopCommunication);
        }

        /// <summary>
        /// Cancels the connect to the parent channel.
        /// </summary>
        public void CancelConnect()
        {
            this.Logger.LogVerbose(this, "CancelConnect - Cancel connect to parent channel ({0})", this.GetCommunicationState());

            // Copied once so a callback clearing the field between the check and the cancel cannot
            // pass null on.
            var parentConnectOperationHandle = this._ParentConnectOperationHandle;
            if (parentConnectOperationHandle == null) { throw new FdtCancelFailedException("Cannot cancel connect to parent channel."); }

            this.ParentChannel.Communication.CancelConnect(parentConnectOperationHandle);
        }

        /// <summary>
        /// Terminates the participation in the communication of the parent channel.
        /// </summary>
        /// <param name="forceDisconnect">if set to <c>true</c> [force disconnect].</param>
        /// <param name="synchronously">
        /// Indicates if the function should run synchronously rather than asynchronously.
        /// </param>
        public void Disconnect(bool forceDisconnect, bool synchronously = false)
        {
            DisconnectResponse response;
            Disconnect(forceDisconnect, synchronously, out response);
        }
        public void Disconnect(bool forceDisconnect, bool synchronously, out DisconnectResponse response)
        {
            DisconnectResponse disconnectResponse = null;
            this.Logger.LogVerbose(this, "Disconnect - BeginDisconnect to parent channel ({0})", this.GetCommunicationState());

            // Disconnect in ManualAuto does only force disconnect!
            if (this.ConnectMode == ConnectMode.Auto || forceDisconnect)
            {
                lock (this._SyncObject)
                {
                    if (!this.CanDisconnect) { throw new FdtOperationFailedException("Cannot Disconnect. The parent channel connection is already in Connecting, Connected or Disconnecting state."); }

                    this._DisconnectInProgress = true;
                }

                // A running device type check is cancelled before the link goes down so it cannot
                // talk to the closing connection.
                this.CancelDeviceTypeCheck();
                this.OnBeginParentChannelDisconnect();

                var asyncDisconnectCallback = new AsyncCallback(
                    handle =>
                    {
                        // Stays false when EndDisconnect fails or its response names no held
                        // reference.
                        var referenceRemoved = false;
                        try
                        {
                            this.Logger.LogVerbose(this, "Disconnect - BeginDisconnect Callback - call EndDisconnect to parent channel ({0})", GetCommunicationState());
                            disconnectResponse = this.ParentChannel.Communication.EndDisconnect(handle);

                            lock (this._SyncObject)
                            {
                                this._DisconnectInProgress = false;

                                if(disconnectResponse != null)
                                {
                                    referenceRemoved = CommunicationReference.Remove(disconnectResponse.CommunicationReference);
                                }
                            }

                            this.Logger.LogVerbose(this, "Disconnect - BeginDisconnect Callback - EndDisconnect to parent channel finished ({0})", this.GetCommunicationState());
                        }
                        catch (FdtConnectionAbortedException)
                        {
                            lock (this._SyncObject)
                            {
                                this._DisconnectInProgress = false;
                            }
                            
                            // Ignore AbortCallback in that situation: it takes the aborted
                            // reference off.
                            referenceRemoved = true;
                            this.Logger.LogVerbose(this, "Disconnect - BeginDisconnect Callback - EndDisconnect to parent channel aborted ({0})", this.GetCommunicationState());
                        }
                        catch (Exception ex)
                        {
                            lock (this.SyncObject)
                            {
                                this._DisconnectInProgress = false;
                            }
                            this.Logger.LogError(this, ex, "Disconnect - BeginDisconnect Callback - EndDisconnect to parent channel failed ({0})", this.GetCommunicationState());
                        }
                        
                        // ConnectionStarted drops only when the last reference is gone, so one
                        // disconnect out of several leaves the instance connected. A disconnect
                        // that failed or got no matching response still ends one connection, so a
                        // loop on CanDisconnect comes to an end.
                        lock (this._SyncObject)
                        {
                            if (!referenceRemoved && CommunicationReference.Count > 0)
                            {
                                CommunicationReference.RemoveAt(0);
                            }
                            if (CommunicationReference.Count == 0)
                            {
                                _ConnectionStarted = false;
                            }
                        }
                        
                        this.OnEndParentChannelDisconnect();

                        Action pendingFinishAction = null;

                        lock (this._SyncObject)
                        {
                            // The pending stop finishes here only once no connection remains,
                            // taken and cleared under the lock so it runs once.
                            if (this.CanStopCommunication &&
                                this._PendingFinishStopCommunication != null)
                            {
                                pendingFinishAction = this._PendingFinishStopCommunication;
                                this._PendingFinishStopCommunication = null;
                            }
                        }

                        if (pendingFinishAction != null)
                        {
                            this.Logger.LogVerbose(this, "Disconnect - BeginDisconnect Callback - call FinishStopCommunication... ({0})",  this.GetCommunicationState());

                            pendingFinishAction();

                            // Online functions are disabled after the finish action, which has
                            // already cleared CommunicationAllowed, so the re-enable below is
                            // skipped.
                            this.DeviceModel.DisableOnlineFunctions();

                            this.Logger.LogVerbose(this, "Disconnect - BeginDisconnect Callback - call FinishStopCommunication completed.({0})", this.GetCommunicationState());
                        }

                        if (this.CommunicationAllowed)
                        {
                            this.DeviceModel.EnableOnlineFunctions(this.IsOnline);
                        }
                    });

                // Disconnect to parentChannel
                IAsyncResult disconnectHandle;
                try
                {
                    disconnectHandle = this.ParentChannel.Communication.BeginDisconnect(this.CreateParentChannelDisconnectRequest(), null, synchronously == false ? asyncDisconnectCallback : null, null);
                }
                catch (Exception)
                {
                    // A disconnect that cannot start is no longer in progress.
                    lock (this._SyncObject)
                    {
                        this._DisconnectInProgress = false;
                    }
                    throw;
                }
                // The count falls right after BeginDisconnect returns, before the disconnect has
                // completed.
                Interlocked.Decrement(ref _connectCount);
                if (synchronously)
                {
                    asyncDisconnectCallback(disconnectHandle);
                }
            }
            response = disconnectResponse;
        }

        /// <summary>
        /// <c>AbortCallback</c> can raised at any time in the parent channel.
        /// </summary>
        /// <param name="abortMessage">The message info object.</param>
        private void InternalParentChannelAbortCallback(AbortMessage abortMessage)
        {
            // An abort also lowers the count, without a check against going below zero.
            Interlocked.Decrement(ref _connectCount);
            this.Logger.LogVerbose(this, "AbortCallback... ({0})", this.GetCommunicationState());
            lock (this._SyncObject)
            {
                this._DisconnectInProgress = false;
                CommunicationReference.Remove(abortMessage.CommunicationReference);
                // ConnectionStarted is cleared only once no other reference stays in the list.
                if (CommunicationReference.Count == 0)
                    this._ConnectionStarted = false;
            }

            // Follow-up work runs only when the last reference is gone, and runs asynchronously as
            // its own operation because the abort can arrive at any time on the parent channel's
            // thread.
            if (CommunicationReference.Count == 0)
            {
                this.Logger.LogVerbose(this, "AbortCallback - start async AbortCallback operation ({0})", this.GetCommunicationState());

                var abortCallbackOperation =
                    new DtmOperation(
                            "CommunicationController.AbortCallback",
                            (op) =>
                            {
                                this.Logger.LogVerbose(this, "AbortCallback - AsyncBody - Start... ({0})", this.GetCommunicationState());

                                this.CancelDeviceTypeCheck();

                                this.ParentChannelAbortCallback(abortMessage);

                                // After an abort, online functions stay on only while
                                // communication is allowed; otherwise they are turned off.
                                if (this.CommunicationAllowed)
                                {
                                    this.DeviceModel.EnableOnlineFunctions(this.IsOnline);
                                }
                                else
                                {
                                    DeviceModel.DisableOnlineFunctions();
                                }

                                this.Logger.LogVerbose(this, "AbortCallback - AsyncBody - End. ({0})", this.GetCommunicationState());
                            });

                DtmComponent.DtmOperation.Start("ParentAbort", abortCallbackOperation, DtmOperationExecutionType.Async);
            }
        }

        /// <summary>
        /// Called when the parent channel connection is connected.
        /// </summary>
        protected virtual void OnParentChannelConnected()
        {
        }

        /// <summary>
        /// Called when parent channel disconnect started.
        /// </summary>
        protected virtual void OnBeginParentChannelDisconnect()
        {
        }

        /// <summary>
        /// Called when parent channel disconnect finished.
        /// </summary>
        protected virtual void OnEndParentChannelDisconnect()
        {
        }

        /// <summary>
        /// Creates the request structure for the parent channel connect operation.
        /// </summary>
        /// <returns>The parent channel connect request.</returns>
        protected virtual ConnectRequest CreateParentChannelConnectRequest()
        {
            return null;
        }

        /// <summary>
        /// Creates the request structure for the parent channel disconnect operation.
        /// </summary>
        /// <returns>The parent channel disconnect request.</returns>
        protected virtual DisconnectRequest CreateParentChannelDisconnectRequest()
        {
            // The default request structure is always null.
            return null;
        }

        /// <summary>
        /// <c>ParentChannelAbortCallback</c> can raised at any time in the parent channel.
        /// </summary>
        /// <param name="abortMessage">The message info object.</param>
        protected virtual void ParentChannelAbortCallback(AbortMessage abortMessage)
        {
        }


        /// <summary>
        /// Devices the type check.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>
        /// Indicates the return value of a operation.
        /// If Match is returned SetDeviceTypeCheckResult() will be called with Match as scan result value
        /// If MisMatch is returned SetDeviceTypeCheckResult() must be called with the actual DeviceType as scanResult value (overload)
        /// If TypeCheckCanceld is returned SetDeviceTypeCheckResult() will be called with TypeCheckCanceld as value.
        /// </returns>
        protected virtual DeviceTypeCheckResult DeviceTypeCheck(DtmOperationCancellationToken cancellationToken)
        {
            // No checks required.
            return DeviceTypeCheckResult.Match;
        }

        /// <summary>
        /// Cancels the device type check.
        /// </summary>
        protected void CancelDeviceTypeCheck()
        {
            this.Logger.LogVerbose(this, "CancelDeviceTypeCheck...");

            var deviceTypeCheckOperation = this._DeviceTypeCheckOperation;
            if (deviceTypeCheckOperation != null)
            {
                if (deviceTypeCheckOperation.IsCompleted == false)
                {
                    try
                    {
                        // Cancel is attempted only on an unfinished check; a cancel that fails
                        // because the check is ending is ignored.
                        deviceTypeCheckOperation.Cancel();
                    }
                    catch (FdtCancelFailedException)
                    {
                        //Just ignore the cancel failed exception the operation must be gone in a short moment.
                    }
                }
            }
        }
        
        /// <summary>
        /// Requests the device type check.
        /// </summary>
        protected void RequestDeviceTypeCheck()
        {
            this.Logger.LogVerbose(this, "RequestDeviceTypeCheck...");

            var deviceTypeCheckOperation =
                            new DtmOperation(
                                    "CommunicationController.DeviceTypeCheck",
                                    (DtmOperationContext context, DtmOperationCancellationToken cancellationToken) =>
                                    {
                                        this.Logger.LogVerbose(this, "BeginDeviceTypeCheck... (--> async call DeviceTypeCheck)");
                                        // NoMatch is the default, so an exception from
                                        // DeviceTypeCheck reports NoMatch to the parent channel.
                                        var deviceTypeCheckResult = DeviceTypeCheckResult.NoMatch;
                                        if (this.DeviceTypeCheckMode == DeviceTypeCheckMode.Disabled)
                                        {
                                            deviceTypeCheckResult = DeviceTypeCheckResult.Match;
                                        }
                                        else
                                        {
                                            try
                                            {
                                                deviceTypeCheckResult = this.DeviceTypeCheck(cancellationToken);
                                            }
                                            catch (Exception ex)
                                            {
                                                this.Logger.LogError(this, ex, "DeviceTypeCheck failed.");
                                            }
                                        }

                                        try
                                        {
                                            // A result is always reported, even after failure or
                                            // cancel, so the parent channel is not left waiting.
                                            this.ParentChannel.Communication.SetDeviceTypeCheckResult(deviceTypeCheckResult); // whatever it is
                                        }
                                        catch (Exception ex)
                                        {
                                            this.Logger.LogError(this, ex, "Set DeviceTypeCheck result failed.");
                                        }
                                        finally
                                        {
                                            this.Logger.LogVerbose(this, "EndDeviceTypeCheck... (<-- async call DeviceTypeCheck)");
                                            // The slot is freed in finally so a later connect can
                                            // request a new check.
                                            Interlocked.Exchange(ref this._DeviceTypeCheckOperation, null);
                                        }
                                    });

            // Only one check runs at a time; a request made while one is stored is dropped.
            if (Interlocked.CompareExchange(ref this._DeviceTypeCheckOperation, deviceTypeCheckOperation, null) == null)
            {
                this.DtmComponent.DtmOperation.Start(deviceTypeCheckOperation, DtmOperationExecutionType.Sync);
            }
        }

        /// <summary>
        /// Gets or sets the device model.
        /// </summary>
        /// <value>The device model.</value>
        private DeviceModelBase DeviceModel { get; set; }
    }
}
