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
using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;
using System.IO.Ports;
using PointCommunication.Dtm.Infrastructure.Messages;

namespace PointCommunication.Dtm.Infrastructure
{
  /// <summary>
  /// This class provides a simple wrapper object to a parent channel (PC-communication). This class is a helper class with predifined behaivor an is not needed to insert into the DTM architecture.
  /// In case of HART a specialized CommunicationController might be used to overcome some HART specific peculiarities.
  /// </summary>
  public abstract class CommunicationController : ICommunicationController
  {
    #region Constructoren

    /// <summary>
    /// Constructs a new instance of the CommunicationController
    /// </summary>
    /// <param name="dtmComponent">wrapped DTM component insance</param>
    /// <param name="deviceModel">wrapped device model insance</param>
    protected CommunicationController(IDtmComponent dtmComponent, DeviceModelBase deviceModel)
    {
      if (dtmComponent == null)
        throw new ArgumentNullException("dtmComponent");

      if (deviceModel == null)
        throw new ArgumentNullException("deviceModel");

      DtmComponent = dtmComponent;

      this.DeviceModel = deviceModel;

      // Set property defaults.
      this.AbortPendingTransactionsOnDisconnect = false;
      this._DeviceTypeCheckOperation = null;
      this._ParentConnectOperationHandle = null;
      this._StopCommunicationOperation = null;
      this._PendingFinishStopCommunication = null;
      this._CommunicationAllowed = false;
      this._DisconnectInProgress = false;
      this._ConnectionStarted = false;
      this._ConnectInProgress = false;
      this._SyncObject = new object();
    }

    #endregion Constructoren

    #region Public properties

    /// <summary>
    /// Controls wether the communication transactions should be aborted or not in case of a disconnect. 
    /// The DTM sets this property to false each time this base implementation is making a transaction before this is about beeing disconnected.
    /// You as a DTM vendor may use the BeginConnect/EndConnect and BeginDisconnect/EndDisconnect methods of this class and adjust this property in order to achieve better 
    /// control of the communication (e.g. exchange of one message without cancelation of a streaming communication)
    /// </summary>
    public bool AbortPendingTransactionsOnDisconnect { get; set; }

    #endregion Public properties

    #region Public methods

    /// <summary>
    ///  Starts the CommunicationController. Connect() will automaticaly called on that.
    /// </summary>
    /// <param name="onlineConnectMode">Connect mode which defines how an online connection shoud be established.</param>
    /// <param name="deviceTypeCheckMode">DeviceTypeCheckMode which references how the internal DeviceType check process shall act.</param>
    void ICommunicationController.StartCommunication(ConnectMode onlineConnectMode, DeviceTypeCheckMode deviceTypeCheckMode)
    {
      this.Logger.LogVerbose(this, "StartCommunication... (ConnectMode={0}, DeviceTypeCheckMod={1})", onlineConnectMode, deviceTypeCheckMode);
            // Configures the communication processing.
            ConfigureCummunicationProcessing();
            // Call the wrapped implementation.
      StartCommunication(onlineConnectMode, deviceTypeCheckMode);
    }

    /// <summary>
    /// Begins to stop the CommunicationController.
    /// </summary>
    /// <param name="progress">Call back to report the progress.</param>
    /// <param name="callback"> An optional asynchronous callback, to be called when the Communication controller is atop.</param>
    /// <param name="asyncState">An optional user-defined state object that is passed to the callback object.</param>
    /// <returns>A <see cref="IAsyncResult"/> object that represents the asynchronous call.</returns>
    /// <exception cref="Fdt.FdtOperationFailedException">The Communication controller is already stoped.</exception>
    public IAsyncResult BeginStopCommunication(ProgressCallback progress, AsyncCallback callback, object asyncState)
    {
      this.Logger.LogVerbose(this, "BeginStopCommunication... (--> async call StopCommunication) [Parallel]");

      var operation = new ManualDtmOperation("CommunicationController.StopCommunication",
        (currentOperation) =>
        {
          try
          {
            this.StopCommunication(progress, this.FinishStopCommunication);
          }
          catch (Exception)
          {
            // A stop that fails frees the slot again, so a later stop request can run.
            Interlocked.CompareExchange(ref this._StopCommunicationOperation, null, currentOperation);
            throw;
          }
        },
        callback,
        asyncState);

      // Only one stop request may be pending. The slot is claimed atomically, so a second
      // concurrent caller sees a non-null previous value and gets an exception instead of starting
      // a second operation.
      var prevOpertion = Interlocked.CompareExchange(ref this._StopCommunicationOperation, operation, null);
      // If ._StopCommunicationOperation was not null before then a previous request is running.
      if (prevOpertion != null)
      {
        throw new FdtOperationFailedException("The BeginStopCommunication is already running.");
      }
      this.DtmComponent.DtmOperation.Start(operation, DtmOperationExecutionType.LongRunning);
      return operation;
    }

    private void FinishStopCommunication()
    {
      var operation = this._StopCommunicationOperation;
      if (operation != null)
      {
        // There is a race condition possible: We must use InterlockedComarExchange to be sure that we don't call twice in case of another thread called 
        // connection cancellation at same time.
        if (Interlocked.CompareExchange(ref this._StopCommunicationOperation, null, operation) != null)
        {
          // CommunicationAllowed is cleared before SetCompleted, so a caller woken by
          // EndStopCommunication already sees the controller as stopped.
          this.CommunicationAllowed = false;
          operation.SetCompleted();
        }
      }
    }

    /// <summary>
    /// Ends an asynchronous call of the CommunicationController.
    /// </summary>
    /// <param name="asyncResult">The pending asynchronous call.</param>
    /// <exception cref="ArgumentNullException"><paramref name="asyncResult"/> is <c>null</c>.</exception>
    public void EndStopCommunication(IAsyncResult asyncResult)
    {
      this.Logger.LogVerbose(this, "EndStopCommunication... (<-- async call StopCommunication)");

      if (asyncResult == null)
        throw new ArgumentNullException("asyncResult");

      // The cast expects the IAsyncResult returned by BeginStopCommunication. Any other object
      // fails here with an InvalidCastException.
      var operation = (DtmOperation)asyncResult;
      try
      {
        // Wait for time consuming work is completed.
        operation.Wait();
      }
      finally
      {
        // The operation is disposed even when Wait rethrows a failure from the stop work, so the
        // handle is released on every path.
        operation.Dispose();
      }
    }

    #endregion Public methods

    #region Internal properties

    /// <summary>
    /// Returns the wrapped device model insance.
    /// </summary>
    protected DeviceModelBase GetDeviceModel()
    {
      return this.DeviceModel;
    }

    /// <summary>
    /// Returns the DtmComponent interface object reference.
    /// </summary>
    protected IDtmComponent DtmComponent { get; private set; }

    /// <summary>
    /// Returns the Logger interface object reference.
    /// </summary>
    protected IDtmLogger Logger
    {
      get { return DtmComponent.Logger; }
    }

    /// <summary>
    /// Returns the ParentCommunicationChannel interface object reference.
    /// </summary>
    protected Fdt.Dtm.CommonComponent.Contract.Topology.IParentCommunicationChannel ParentChannel
    {
      get { return DtmComponent.ParentCommunicationChannel; }
    }

    #endregion Internal properties

    #region Overridable methods

    /// <summary>
    /// Virtual method called to configure the communication processing.
    /// With UseSequentialCommunication one can define if the communication shall serialized oder not.
    /// </summary>
    protected virtual void ConfigureCummunicationProcessing()
    {
      // This must run before StartCommunication (see the explicit interface implementation), so
      // the sequential setting is in place before the first connect is issued.
      ParentChannel.UseSequentialCommunication = this.DeviceModel.DemoDataset.UseOutgoingSequentialCommunication;
      if (this.DeviceModel.ChildCommunicationChannel != null)
      {
        this.DeviceModel.ChildCommunicationChannel.UseSequentialCommunication = this.DeviceModel.DemoDataset.UseIncomingSequentialCommunication;
      }
    }

    #endregion Overridable methods

    #region Internal fields

    /// <summary>
    /// This time consuming operation calls the DeviceTypeCheck()-method.
    /// </summary>
    private DtmOperation _DeviceTypeCheckOperation;

    /// <summary>
    /// Holds the opeartion handle received from Parent "BeginConnect" call.
    /// This allows to cancel pending connections.
    /// </summary>
    private IAsyncResult _ParentConnectOperationHandle;

    /// <summary>
    /// Holds the opeartion handle received from "BeginStopCommination" DTM.
    /// </summary>
    private ManualDtmOperation _StopCommunicationOperation;

    /// <summary>
    /// Holds the stop communication operation to pending complete when all connections will be closed.
    /// </summary>
    private Action _PendingFinishStopCommunication;

    /// <summary>
    /// True when the communication from DTM to device is active.
    /// </summary>
    private bool _CommunicationAllowed;

    /// <summary>
    /// True if a disconnect is in progress.
    /// </summary>
    private bool _DisconnectInProgress;

    /// <summary>
    /// True if a connection is established.
    /// </summary>
    private bool _ConnectionStarted;

    /// <summary>
    /// True if a connect is currently executed.
    /// </summary>
    private bool _ConnectInProgress;
    private readonly Object _SyncObject;
    private SerialPort _serialPort;

    /// <summary>
    /// Holds the communication references of the established connections.
    /// </summary>
    public List<Guid> _CommunicationReference = new List<Guid>();
    #endregion Internal fields

    #region Internal Properties
    private int _connectCount;

    /// <summary>
    /// Protect internal object vars against concurrent accesses.
    /// </summary>
    protected object SyncObject
    {
      get
      {
        return this._SyncObject;
      }
    }

    /// <summary>
    /// Returns or Sets (private) whether communication is allowed.
    /// </summary>
    protected internal bool CommunicationAllowed
    {
      get
      {
        lock (SyncObject)
        {
          return this._CommunicationAllowed;
        }
      }
      private set
      {
        lock (SyncObject)
        {
          this._CommunicationAllowed = value;
        }
      }
    }

    /// <summary>
    /// Returns or sets (protected) whether a disconnect has been initiated.
    /// </summary>
    protected bool DisconnectInProgress
    {
      get
      {
        lock (SyncObject)
        {
          return _DisconnectInProgress;
        }
      }
      private set
      {
        lock (SyncObject)
        {
          this._DisconnectInProgress = value;
        }
      }
    }

    /// <summary>
    /// Returns or Sets (private) whether a connection is established.
    /// </summary>
    protected bool ConnectionStarted
    {
      get
      {
        lock (SyncObject)
        {
          return this._ConnectionStarted;
        }
      }
      private set
      {
        lock (SyncObject)
        {
          this._ConnectionStarted = value;
        }
      }
    }

    /// <summary>
    /// Returns or Sets (private) whether a connection is currently being established.
    /// </summary>
    protected bool ConnectInProgress
    {
      get
      {
        lock (SyncObject)
        {
          return this._ConnectInProgress;
        }
      }
      private set
      {
        lock (SyncObject)
        {
          this._ConnectInProgress = value;
        }
      }
    }

    /// <summary>
    /// Gets a value indicating whether the DTM communicates to a physical a device.
    /// </summary>
    protected internal bool IsOnline
    {
      get
      {
        lock (SyncObject)
        {
          // A connection that is being torn down already counts as offline. Online functions are
          // therefore disabled as soon as a disconnect starts, not only when it ends.
          return this._ConnectionStarted && !this._DisconnectInProgress;
        }
      }
    }

    /// <summary>
    /// Gets a text that describes the runtime state of the communication controller.
    /// </summary>
    /// <returns>The text with the communication state.</returns>
    public virtual string GetCommunicationState()
    {
      lock (this._SyncObject)
      {
        return String.Format("CommunicationController State: communicationAllowed={0}, connectionStarted={1}, disconnectInProgress={2}, connectInProgress={3}",
          this._CommunicationAllowed, this._ConnectionStarted, this._DisconnectInProgress, this._ConnectInProgress);
      }
    }

    /// <summary>
    /// Gets the current connection state of the Communication controller.
    /// </summary>
    /// <returns>The connection state.</returns>
    public CommunicationControllerState ConnectionStatus
    {
      get
      {
        lock (this._SyncObject)
        {
          // The checks run in priority order. A controller that is not allowed to communicate
          // always reports CommunicationNotAllowed, and Connecting wins over Disconnecting if both
          // flags happen to be set.
          if (!CommunicationAllowed)
            return CommunicationControllerState.CommunicationNotAllowed;
          if (ConnectInProgress)
            return CommunicationControllerState.Connecting;
          if (DisconnectInProgress)
            return CommunicationControllerState.Disconnecting;
          return ConnectionStarted ? CommunicationControllerState.Connected : CommunicationControllerState.Disconnected;
        }
      }
    }

    /// <summary>
    /// Returns the connection mode which is used for connecting to the PC communication (start, online and offline).
    /// </summary>
    protected ConnectMode ConnectMode { get; private set; }

    /// <summary>
    /// Returns the device type check state.
    /// </summary>
    protected DeviceTypeCheckMode DeviceTypeCheckMode { get; private set; }

    /// <summary>
    /// Returns a value indicating whether a connection to parent channel is needed for IsOnline-functions or not.
    /// </summary>
    protected virtual bool IsConnectNeedeOnStartCommunication
    {
      get
      {
        // A connect at start is needed if online functions are already running or the mode is
        // Online. In Start or Offline mode with nothing running, the connect is left to a later
        // explicit call.
        return this.DeviceModel.HasRunningOnlineFunctions() || ConnectMode == ConnectMode.Online;
      }
    }

    /// <summary>
    /// Returns whether the Connect method can be called or not.
    /// </summary>
    public bool CanConnect
    {
      get
      {
        lock (SyncObject)
        {
          // Check for Single point device type.
          IDeviceTypeConfiguration deviceTypeConfiguration = this.DtmComponent.RuntimeInformation.GetDeviceType(this.DtmComponent.RuntimeInformation.ActiveDeviceType) as IDeviceTypeConfiguration;
          Boolean bSinglePioint = false;
          if (deviceTypeConfiguration != null)
          {
            bSinglePioint = (deviceTypeConfiguration.Category == DeviceTypeCategory.SinglePoint);
          }

          // One connect is always allowed. Further connects are refused only for SinglePoint
          // device types, so other device types can hold several parent connections, one per
          // device, tracked in CommunicationReference.
          if (this._CommunicationAllowed &&
              !this._ConnectInProgress &&
              (
                !this._ConnectionStarted // first connect is always allowed.
                || (this._ConnectionStarted && !bSinglePioint) // additional connects are not allowed for bSinglePioint device type; multi layer needs for each device a new connect
              ) &&
              !this._DisconnectInProgress)
          {
            return true;
          }
          else
            return false;
        }
      }
    }

    /// <summary>
    /// Returns whether the Disconnect method can be called or not.
    /// </summary>
    public bool CanDisconnect
    {
      get
      {
        lock (SyncObject)
        {
          if (this._CommunicationAllowed &&
              this._ConnectionStarted &&
              !this._ConnectInProgress &&
              !this._DisconnectInProgress)
          {
            return true;
          }
          else
            return false;
        }
      }
    }

    /// <summary>
    /// Wehther the StopCommunication can be called or not.
    /// </summary>
    protected bool CanStopCommunication
    {
      get
      {
        lock (SyncObject)
        {
          // Stopping is possible only once every connection is gone and no connect or disconnect
          // is in flight. The disconnect callback relies on this to decide when to run the pending
          // stop callback.
          if (
              this._CommunicationAllowed &&
              !this._ConnectionStarted &&
              !this._ConnectInProgress &&
              !this._DisconnectInProgress)
          {
            return true;
          }
          else
            return false;
        }
      }
    }
    public Int32 ConnectCount
    {
      get
      {
        // This counter is changed atomically, without the lock. It goes up once per BeginConnect
        // and down once per BeginDisconnect and once per abort callback, so it can differ from
        // CommunicationReference.Count.
        return this._connectCount;
      }
      set
      {
        this._connectCount = value;
      }
    }
    #endregion Internal Properties

    #region Overridable abstract methods

    /// <summary>
    /// Performs DTM specific code to start communication.
    /// </summary>
    /// <param name="onlineConnectMode">Connect mode which defines how a real online connection shoud be established.
    /// Begin<br/>
    /// Start: The physical connection between PC and interface device (Modem, HART-Server) must be established.<br/>
    /// Online: The next communication leads to a real online connection<br/>
    /// Offline: The connection will be explicit established later.</param>
    /// <param name="deviceTypeCheckMode">DeviceTypeCheckMode which references how the internal DeviceType check process shall act.
    /// Begin<br/>
    /// Allow: All DTMs loaded as answer to an enumeration request are allowed and can communicate with the connected device.<br/>
    /// NotAllowed: All DTMs loaded as answer to an enumeration request are not allowed and can't communicate with the connected device.</param>
    protected virtual void StartCommunication(ConnectMode onlineConnectMode, DeviceTypeCheckMode deviceTypeCheckMode)
    {
      Logger.LogVerbose(this, "StartCommunication...  ConnectMode = {0} ({1}), DeviceTypeCheckMode = {2}",
                      onlineConnectMode, this.GetCommunicationState(), deviceTypeCheckMode);
            DtmComponent.Logger
            .LogWarning(this, this.DtmComponent.ParentCommunicationChannel
            == null
            ? @"ParentCommunicationChannel: null"
            : @"ParentCommunicationChannel: has a value");

      this.ConnectMode = onlineConnectMode;
      this.DeviceTypeCheckMode = deviceTypeCheckMode;

      // The check and the set happen under one lock, so two concurrent StartCommunication calls
      // cannot both pass. The second call throws.
      lock (this._SyncObject)
      {
        if (this.CommunicationAllowed)
          throw new FdtOperationFailedException("Failed to perform StartCommunication. The DTM is already in CommunicationAllowed state.");
        this.CommunicationAllowed = true;
      }

      // Initially enable online functions. They will be filtered later by 'Connect'.
      this.DeviceModel.EnableOnlineFunctions(true);

      // Connect is needed if we have running IsOnline functions or online connection required.
      if (this.IsConnectNeedeOnStartCommunication)
      {
        try
        {
          // Connect asynchronously.
          this.Connect(false);
        }
        catch (Exception)
        {
          throw;
        }
      }
    }

    /// <summary>
    /// Implement DTM specific code to stop communication.
    /// </summary>
    /// <param name="progress">Call back to report the progress.</param>
    /// <param name="finishStopCommunication">The callback to goes to offline after the communication channel been disconnet.</param>
    protected virtual void StopCommunication(ProgressCallback progress, Action finishStopCommunication)
    {
      this.Logger.LogVerbose(this, "StopCommunication... ({0})", this.GetCommunicationState());

      if (!this.CommunicationAllowed)
        throw new FdtOperationFailedException("Failed to perform StopCommunication. The DTM is already in Running state.");

      // The pending-stop callback is stored and checked under the same lock the connect callback
      // uses. So a connect that finishes after this point always sees the stop request and
      // disconnects instead of going online.
      lock (this._SyncObject)
      {
        // There is no way to stop pending connection now, just indicate that we wait for connection to go offline when established.
        if (this._PendingFinishStopCommunication != null)
          throw new FdtOperationFailedException("The stop communication is already running.");

        // Save callback to call after disconnect is done.
        this._PendingFinishStopCommunication = finishStopCommunication;

        // Return and wait for OnEndConnect event.
        if (this._ConnectInProgress)
          return;
      }

      // With live connections, every one of them is disconnected on a long-running operation. Each
      // Disconnect call removes one reference, and the loop ends once CanDisconnect turns false.
      if (this.CanDisconnect)
      {
        // Exit communication and disconnect.
        this.AbortPendingTransactionsOnDisconnect = true;
        DtmOperation disconnectOperation = new DtmOperation("Disconnect all", (op) =>
        {
          try
          {
            // Each synchronous Disconnect sets and then clears _DisconnectInProgress and takes
            // one reference off, even when it fails. CanDisconnect stays true until
            // _ConnectionStarted is cleared, which happens only when CommunicationReference is
            // empty.
            while (this.CanDisconnect)
            {
              // Synchronous call
              this.Disconnect(true, true);
            }
          }
          catch (Exception)
          {
            throw;
          }
        });
        this.DtmComponent.DtmOperation.Start(disconnectOperation, DtmOperationExecutionType.LongRunning);
        return;
      }
      else if (this.CanStopCommunication)
      {
        // With no connections at all, the stop completes at once. The pending slot is cleared
        // first so a later stop request is not rejected as already running.
        lock (this._SyncObject)
        {
          this._PendingFinishStopCommunication = null;
        }

        finishStopCommunication();

        this.DeviceModel.DisableOnlineFunctions();
      }
    }

    /// <summary>
    /// Returns a referece list for the comunication processes.
    /// </summary>
    public List<Guid> CommunicationReference
    {
      get
      {
        return this._CommunicationReference;
      }
      set
      {
        this._CommunicationReference = value;
      }
    }

    #endregion Overridable abstract methods

    #region Connect and Disconnect methods

    /// <summary>
    /// Connects to the parent communication channel.
    /// </summary>
    /// <param name="synchronously">(optional) true for call "Connect" synchronously</param>
    /// <exception cref="FdtOperationFailedException">Calling Connect failed.</exception>
    /// <remarks>
    /// Descendant may change connecting characteristics by modifying the 'SendTimeout', 'SendTimeout', 'ReceiveTimeout' and 'ConnectTimeout' parameter
    /// and/or calling 'CreateParentChannelConnectRequest()' or 'OnParentChannelConnectCompleted()'.
    /// </remarks>
    public void Connect(bool synchronously = false)
    {
      ConnectResponse response;
      this.Connect(synchronously, out response);
    }

    /// <summary>
    /// Connects to the parent communication channel and returns the commJobID.
    /// </summary>
    /// <param name="synchronously">true for call "Connect" synchronously</param>
    /// <param name="response">Passes back the ConnectResponse.</param>
    /// <exception cref="FdtOperationFailedException">Calling Connect failed.</exception>
    public void Connect(bool synchronously, out ConnectResponse response)
    {
      ConnectResponse responseConnect = null;
            // This callback runs on the parent's completion thread for an async connect, or inline
            // for a sync connect. In both cases it must clear _ConnectInProgress on every path, or
            // CanConnect and CanDisconnect stay false for good.
            var connectAction = new AsyncCallback(handle =>
      {
        // Set when EndConnect fails or is cancelled; rethrown once a pending stop is handled.
        ExceptionDispatchInfo connectFailure = null;
        try
        {
          Debug.Assert(handle == this._ParentConnectOperationHandle);
          this.Logger.LogVerbose(this, "Connect - BeginConnect Callback - call EndConnect to parent channel ({0})", this.GetCommunicationState());
          // Do NOT cath exceptions here (Unhandled exception).
          responseConnect = this.ParentChannel.Communication.EndConnect(handle);
          this._ParentConnectOperationHandle = null;
          // Each successful connect adds its reference. The matching Disconnect or abort removes
          // it, and the controller counts as disconnected only when the list is empty.
          lock (this._SyncObject)
          {
            if (responseConnect != null) this.CommunicationReference.Add(responseConnect.CommunicationReference);
            this._ConnectInProgress = false;
            this._ConnectionStarted = true;
          }
          this.Logger.LogVerbose(this, "Connect - BeginConnect Callback - EndConnect to parent channel finished ({0})", this.GetCommunicationState());
        }
        catch (FdtOperationCancelledException ex)
        {
          lock (this._SyncObject)
          {
            this._ConnectInProgress = false;
          }
          this.Logger.LogError(this, ex, "Connect - BeginConnect Callback - EndConnect to parent channel cancelled ({0})",
              this.GetCommunicationState());
          // A cancellation is rethrown at the end, so the connected handling below is skipped for
          // a cancelled connect.
          connectFailure = ExceptionDispatchInfo.Capture(ex); // Log this here. Do not (!!, exception will be lost) log in overwritten "OnParentChannelConnected".
        }
        catch (Exception ex)
        {
          lock (this._SyncObject)
          {
            this._ConnectInProgress = false;
          }
          this.Logger.LogError(this, ex, "Connect - BeginConnect Callback - EndConnect to parent channel failed ({0})", this.GetCommunicationState());
          connectFailure = ExceptionDispatchInfo.Capture(ex);
        }

        // Connect is done, check for pending stop communication.
        bool pendingStopCommunication = false;
        lock (this._SyncObject)
        {
          pendingStopCommunication = this._PendingFinishStopCommunication != null;
        }
        // A stop requested during the connect wins. The new connection is torn down at once
        // instead of enabling online functions or starting the device type check.
        if (pendingStopCommunication)
        {
          // A StopCommunication has been called, disconnect from parent channel and wait async for end.
          this.Logger.LogVerbose(this, "Connect - BeginConnect Callback - call Disconnect due to pending StopCommincation ({0})", this.GetCommunicationState());
          try
          {
            // After a failed connect nothing may be left to disconnect: the postponed stop then
            // runs now.
            if (this.CanDisconnect)
              this.Disconnect(true);
            else
              this.RunPendingStopCommunication();
          }
          catch (Exception ex)
          {
            this.Logger.LogError(this, ex, "Connect - BeginConnect Callback - Disconnect to parent channel failed ({0})", this.GetCommunicationState());
          }
        }
        else
        {
          this.DeviceModel.EnableOnlineFunctions(this.IsOnline);

          if (connectFailure == null)
          {
            this.OnParentChannelConnected();

            // Request a device type check
            if (this.CommunicationReference.FirstOrDefault() != Guid.Empty)
            {
              this.RequestDeviceTypeCheck();
            }
          }
        }
        // A synchronous caller gets the failure of the connect.
        connectFailure?.Throw();
      }
      );

      this.Logger.LogVerbose(this, "Connect - BeginConnect to parent channel ({0})", this.GetCommunicationState());
      // Do not (!!, exception will be lost) log here
      lock (this._SyncObject)
      {
        // The CanConnect check and the claim of _ConnectInProgress happen under one lock, so only
        // one connect can be in flight at a time.
        if (!this.CanConnect)
        {
          throw new FdtOperationFailedException("Cannot Connect. The parent channel connection is already in Connecting, Connected or Disconnecting state.");
        }
        this._ConnectInProgress = true;
      }

      Interlocked.Increment(ref this._connectCount);
      // The handle is stored so that CancelConnect can find it. The callback clears it again once
      // EndConnect returns.
      try
      {
        this._ParentConnectOperationHandle = this.ParentChannel.Communication.BeginConnect(
          this.CreateParentChannelConnectRequest(),
          InternalParentChannelAbortCallback, // Will called parallel with  BeginDisconnect
          (progressInfo, progressState) => this.DtmComponent.Functions.SendUiFunctionEvent(new ConnectionProgressEventMessage(progressInfo)),
          synchronously ? null : connectAction, // Will called parallel with  BeginDisconnect
          null /* asyncState */);
      }
      catch (Exception)
      {
        // A connect that cannot start is no longer in progress and not counted; a stop postponed
        // meanwhile runs now.
        lock (this._SyncObject)
        {
          this._ConnectInProgress = false;
        }
        Interlocked.Decrement(ref this._connectCount);
        this.RunPendingStopCommunication();
        throw;
      }

      if (synchronously)
      {
        // Must be synchronously since the  synchronously-Client requires the asyncResult->ConmmJobID
        connectAction(this._ParentConnectOperationHandle);
      }
      // In async mode the callback usually has not run yet, so the response passed back is null.
      // Only the synchronous path reliably returns a response.
      response = responseConnect;
    }

    private void OpenComPort()
    {
      if (this._serialPort != null && !this._serialPort.IsOpen)
      {
        this._serialPort = new SerialPort()
        {
          PortName = "COM5",
          BaudRate = 1200
        };
        this._serialPort.Open();
      }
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
    /// Cancels a pending connect operation.
    /// </summary>
    /// <exception cref="FdtOperationFailedException">FdtOperationFailedException Cancelling of pending connection request failed.</exception>
    public void CancelConnect()
    {
      this.Logger.LogVerbose(this, "CancelConnect - Cancel connect to parent channel ({0})", this.GetCommunicationState());
      // Do not (!!, exception will be lost) log here
      var handle = this._ParentConnectOperationHandle;
      // A null handle means no connect is pending, or the connect has already finished. Cancelling
      // in that state is reported as a failure.
      if (handle == null)
      {
        throw new FdtCancelFailedException("Cannot cancel connect to parent channel.");
      }
      this.ParentChannel.Communication.CancelConnect(handle);
    }

    /// <summary>
    /// Disconnects communication to parent channel.
    /// </summary>
    /// <param name="forceDisconnect">Indicates if the communication shall be disconnected compeletely. If "false" the disconnect will only be executed in dependency with the "ConnectMode".</param>
    /// <param name="synchronously">(optional) true for call "Connect" synchronously</param>
    /// <exception cref="FdtOperationFailedException">Calling "Disconnect" failed.</exception>
    public void Disconnect(bool forceDisconnect, bool synchronously = false)
    {
      DisconnectResponse response;
      this.Disconnect(forceDisconnect, synchronously, out response);
    }

    /// <summary>
    /// Disconnects communication to parent channel.
    /// </summary>
    /// <param name="forceDisconnect">Indicates if the communication shall be disconnected compeletely. If "false" the disconnect will only be executed in dependency with the "ConnectMode".</param>
    /// <param name="synchronously">(optional) true for call "Connect" synchronously</param>
    /// <param name="response">Passes back the "DisconnectResponse".</param>
    /// <exception cref="FdtOperationFailedException">Calling Disconnect failed.</exception>
    public void Disconnect(bool forceDisconnect, bool synchronously, out DisconnectResponse response)
    {
      DisconnectResponse disconnectResponse = null;
      this.Logger.LogVerbose(this, "Disconnect - BeginDisconnect to parent channel ({0})", this.GetCommunicationState());

      // The diconnect is only executed in dependency with the "ConnectMode".
      if (this.ConnectMode == ConnectMode.Offline || forceDisconnect)
      {
        lock (this._SyncObject)
        {
          if (!this.CanDisconnect)
            throw new FdtOperationFailedException("Cannot Disconnect. The parent channel connection is already in Connecting, Connected or Disconnecting state.");

          // _DisconnectInProgress makes IsOnline false immediately and blocks new connects and
          // disconnects until the callback clears it.
          this._DisconnectInProgress = true;
        }
        // Data model must be offline disabled before disconnect from "BeginDisconnect" e.g. in case of transaction errors in the pending transactions queue (Offline mode = Dtm->Offline)
        this.CancelDeviceTypeCheck();
        this.OnBeginParentChannelDisconnect();

        var disconnectAction = new AsyncCallback(handle =>
        {
          // Stays false when EndDisconnect fails or its response names no held reference.
          var referenceRemoved = false;
          try
          {
            this.Logger.LogVerbose(this, "Disconnect - BeginDisconnect Callback - call EndDisconnect to parent channel ({0})", this.GetCommunicationState());
            // Do NOT cath exceptions here (Unhandled exception).
            // Note: This call is critical since it might be get the request canceled.
            disconnectResponse = this.ParentChannel.Communication.EndDisconnect(handle);
            lock (this._SyncObject)
            {
              this._DisconnectInProgress = false;
              if (disconnectResponse != null)
              {
                referenceRemoved = this.CommunicationReference.Remove(disconnectResponse.CommunicationReference);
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
            // The abort callback takes the aborted reference off.
            referenceRemoved = true;
            // If a disconnect failes with an exception the connection is not be esatablished anymore --> UnhandledException
            this.Logger.LogVerbose(this, "Disconnect - BeginDisconnect Callback - EndDisconnect to parent channel aborted ({0})", this.GetCommunicationState());
          }
          catch (Exception ex)
          {
            lock (this.SyncObject)
            {
              this._DisconnectInProgress = false;
            }
            // If a disconnect failes with exception the connection is not be esatablished anymore --> UnhandledException
            this.Logger.LogError(this, ex, "Disconnect - BeginDisconnect Callback - EndDisconnect to parent channel failed ({0})", this.GetCommunicationState());
          }
          // The connection counts as ended only once every reference is removed. A disconnect that
          // failed or got no matching response still ends one connection, so a loop on
          // CanDisconnect comes to an end.
          lock (this._SyncObject)
          {
            if (!referenceRemoved && this.CommunicationReference.Count > 0)
            {
              this.CommunicationReference.RemoveAt(0);
            }
            if (this.CommunicationReference.Count == 0)
            {
              this._ConnectionStarted = false;
            }
          }
          // Call connection handler first since it will respond to a stop commmunication action just only when all connections have been closed.
          this.OnEndParentChannelDisconnect();

          // This Work-a-round is needed, provide information to connect whether to disconnect or not.
          Action finishStopCommunication = null;
          lock (this._SyncObject)
          {
            // The stop callback is taken and cleared atomically, so it runs exactly once, and only
            // when no connection or transition remains.
            if (this.CanStopCommunication)
            {
              finishStopCommunication = this._PendingFinishStopCommunication;
              this._PendingFinishStopCommunication = null;
            }
          }
          // Complete Stop Communication.
          if (finishStopCommunication != null)
          {
            this.Logger.LogVerbose(this, "Disconnect - BeginDisconnect Callback - call FinishStopCommunication... ({0})", this.GetCommunicationState());
            finishStopCommunication();
            this.DeviceModel.DisableOnlineFunctions();
            this.Logger.LogVerbose(this, "Disconnect - BeginDisconnect Callback - call FinishStopCommunication completed.({0})", this.GetCommunicationState());
          }

          if (this.CommunicationAllowed)
          {
            this.DeviceModel.EnableOnlineFunctions(this.IsOnline);
          }
        }
        );

        // Execute disconnect
        IAsyncResult ar;
        try
        {
          ar = this.ParentChannel.Communication.BeginDisconnect(
            this.CreateParentChannelDisconnectRequest(),
            null,
            synchronously ? null : disconnectAction, // Will called parallel with  BeginConnect
            null);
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
        // The counter goes down as soon as BeginDisconnect returns, whatever the outcome of
        // EndDisconnect.
        Interlocked.Decrement(ref this._connectCount);
        if (synchronously)
          disconnectAction(ar);
      }
      response = disconnectResponse;
    }

    /// <summary>
    /// Is called when FDT aborts the com layer directly.
    /// </summary>
    private void InternalParentChannelAbortCallback(AbortMessage abortMessage)
    {
      Interlocked.Decrement(ref this._connectCount);
      this.Logger.LogVerbose(this, "AbortCallback... ({0})", this.GetCommunicationState());
      lock (this._SyncObject)
      {
        // No disconnected since the FDT disconnecetd internal and ignored the disconnect action.
        this._DisconnectInProgress = false;

        this.CommunicationReference.Remove(abortMessage.CommunicationReference);
        // The started flag is cleared only once no other reference remains in the list.
        if (this.CommunicationReference.Count == 0)
          this._ConnectionStarted = false; // fdt 2.0 json
      }

      // Response to a sytem abort only if all connections have been aborted.
      if (this.CommunicationReference.Count == 0)
      {
        // DeviceType check may run very long-time.
        this.Logger.LogVerbose(this, "AbortCallback - start async AbortCallback operation ({0})", this.GetCommunicationState());
        // This runs on a DTM operation because cancelling a long device type check must not block
        // the parent's abort callback.
        var operation = new DtmOperation("CommunicationController.AbortCallback", (op) =>
        {
          this.Logger.LogVerbose(this, "AbortCallback - AsyncBody - Start... ({0})", this.GetCommunicationState());
          this.CancelDeviceTypeCheck();
          this.ParentChannelAbortCallback(abortMessage);

          if (this.CommunicationAllowed)
          {
            this.DeviceModel.EnableOnlineFunctions(this.IsOnline);
          }
          else
          {
            this.DeviceModel.DisableOnlineFunctions();
          }
          this.Logger.LogVerbose(this, "AbortCallback - AsyncBody - End. ({0})", this.GetCommunicationState());
        });
        this.DtmComponent.DtmOperation.Start(
          "ParentAbort",
          operation,
          DtmOperationExecutionType.Common);
      }
    }

    /// <summary>
    /// Is called after the connection to parent channel is completed
    /// </summary>
    protected virtual void OnParentChannelConnected()
    {
    }

    /// <summary>
    /// Is called when Disconnect has been completed
    /// </summary>
    protected virtual void OnBeginParentChannelDisconnect()
    {
    }

    /// <summary>
    /// Is called when disconnect has been completed
    /// </summary>
    protected virtual void OnEndParentChannelDisconnect()
    {
    }

    /// <summary>
    /// Creates a ConnectRequest object
    /// </summary>
    /// <returns>ConnectRequest object</returns>
    protected virtual ConnectRequest CreateParentChannelConnectRequest()
    {
      return null;
    }

    /// <summary>
    /// Creates a DisconnectRequest object
    /// </summary>
    /// <returns>DisconnectRequest object</returns>
    protected virtual DisconnectRequest CreateParentChannelDisconnectRequest()
    {
      return null;
    }

    /// <summary>
    /// Is called when the parent channel has aborted all connections.
    /// </summary>
    /// <param name="abortMessage">The abort message of the parent channel.</param>
    protected virtual void ParentChannelAbortCallback(AbortMessage abortMessage)
    {
    }
    #endregion Connect and Disconnect methods

    #region Ovveridable methods
    /// <summary>
    /// Performs the DeviceType check depending on the DeviceTypeCheckMode.
    /// </summary>
    /// <param name="cancellationToken">The token to observe a cancellation of the DeviceType check.</param>
    /// <returns>The device type check result.</returns>
    /// <exception cref="Fdt.FdtOperationFailedException">DeviceType check failed.</exception>
    protected virtual DeviceTypeCheckResult DeviceTypeCheck(DtmOperationCancellationToken cancellationToken)
    {
      return DeviceTypeCheckResult.Allowed;
    }

    /// <summary>
    /// Cancels the "DeviceTypeCheck".
    /// </summary>
    /// <exception cref="Fdt.FdtOperationFailedException">Failed to cancel "DeviceTypeCheck".</exception>
    protected void CancelDeviceTypeCheck()
    {
      this.Logger.LogVerbose(this, "CancelDeviceTypeCheck...");
      var operation = this._DeviceTypeCheckOperation;
      if (operation != null)
      {
        if (!operation.IsCompleted)
        {
          try
          {
            operation.Cancel();
          }
          catch (FdtCancelFailedException)
          {
            // Already completed: it occur a race condition since an operation is thread based running!
          }
        }
      }
    }

    /// <summary>
    /// Thigger the "DeviceTypeCheck". Call this method in case of connect.
    /// </summary>
    protected void RequestDeviceTypeCheck()
    {
      this.Logger.LogVerbose(this, "RequestDeviceTypeCheck...");

      var operation = new DtmOperation("CommunicationController.DeviceTypeCheck", (context, cancellationToken) =>
      {
        this.Logger.LogVerbose(this, "BeginDeviceTypeCheck... (--> async call DeviceTypeCheck)");
        // Rejected is the default, so an exception from DeviceTypeCheck reports the device as
        // rejected to the parent channel.
        var result = DeviceTypeCheckResult.Rejected;

        if (this.DeviceTypeCheckMode == DeviceTypeCheckMode.Allow)
        {
          // Skip the device type check and interpret as "Allowed".
          result = DeviceTypeCheckResult.Allowed;
        }
        else
        {
          try
          {
            result = DeviceTypeCheck(cancellationToken);
          }
          catch (Exception ex)
          {
            this.Logger.LogError(this, ex, "DeviceTypeCheck failed.");
          }
        }
        try
        {
          this.ParentChannel.Communication.SetDeviceTypeCheckResult(result);
        }
        catch (Exception ex)
        {
          this.Logger.LogError(this, ex, "Set DeviceTypeCheck result failed.");
        }
        finally
        {
          this.Logger.LogVerbose(this, "EndDeviceTypeCheck... (<-- async call DeviceTypeCheck)");
          // The slot is freed in finally, so a later connect can request a new check even if
          // reporting the result failed.
          Interlocked.Exchange(ref this._DeviceTypeCheckOperation, null);
        }
      });

      // Only one check runs at a time. If a check is already in the slot, the newly built
      // operation is dropped without being started.
      if (Interlocked.CompareExchange(ref this._DeviceTypeCheckOperation, operation, null) == null)
      {
        this.DtmComponent.DtmOperation.Start(operation, DtmOperationExecutionType.LongRunning);
      }
    }

    #endregion Ovveridable methods

    private DeviceModelBase DeviceModel { get; set; }
  }
}
