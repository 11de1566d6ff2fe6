/*
 * Wraps a device model chosen at run time and forwards every IDeviceModel and
 * IUserInterfaceConnector member to it. Initialize asks the subclass, through CreateDeviceModel,
 * for a model that fits the active device type reported by the DTM component. It stores that model
 * in the single private field and then initializes it with the same arguments. Every other member
 * reads that field at call time, so Initialize has to run first; before that, any member throws
 * NullReferenceException.
 */
using System;
using System.Collections.Generic;
using Fdt.Dtm;
using Fdt.Dtm.AccessControl;
using Fdt.Dtm.CommonComponent.Contract;
using Fdt.Dtm.CommonComponent.Contract.Diagnostic;
using Fdt.Dtm.CommonComponent.Contract.Topology;
using Fdt.Dtm.CommonComponent.Contract.UserInterface;
using Fdt.Dtm.DataAccess;
using Fdt.Dtm.Functions;
using Fdt.Dtm.IO;
using Fdt.Dtm.Network;
using Fdt.Dtm.ProcessImage;

namespace Meldevio.Device.Dtm.Infrastructure
{
  public abstract class DeviceModelProxy : IDeviceModel, IUserInterfaceConnector
  {
    #region Constructor

    /// <summary>
    /// Protected, so instances exist only as subclasses that supply CreateDeviceModel.
    /// </summary>
    protected DeviceModelProxy()
    {
    }

    #endregion Constructor

    #region Properties

    /// <summary>
    /// Set only by Initialize, so it is null until then; each later Initialize call replaces it
    /// with a freshly created model.
    /// </summary>
    private DeviceModelBase _DeviceModel;

    #endregion Properties

    #region Methods

    /// <summary>
    /// Called once per Initialize with the active device type GUID; every forwarded call goes to
    /// the returned model, and a null result makes Initialize throw NullReferenceException on the
    /// next line.
    /// </summary>
    protected abstract DeviceModelBase CreateDeviceModel(Guid activeDeviceType);

    #endregion Methods

    #region IDeviceModel Members

    /// <summary>
    /// Each getter reads the member from the current model on every access rather than caching it,
    /// so the values follow whichever model Initialize last created.
    /// </summary>
    public INetworkData NetworkData { get { return _DeviceModel.NetworkData; } }
    public IInstanceData InstanceData { get { return _DeviceModel.InstanceData; } }
    public IProcessData ProcessData { get { return _DeviceModel.ProcessData; } }
    public IProcessImage ProcessImage { get { return _DeviceModel.ProcessImage; } }
    public IDtmMessageConnector DtmMessageConnector { get { return _DeviceModel.DtmMessageConnector; } }
    public INetworkInfoValidation NetworkInfoValidation { get { return _DeviceModel.NetworkInfoValidation; } }
    public IDeviceCustomConfiguration DeviceCustomConfiguration { get { return _DeviceModel.DeviceCustomConfiguration; } }
    public IInstanceCustomConfiguration InstanceCustomConfiguration { get { return _DeviceModel.InstanceCustomConfiguration; } }
    public IDeviceData DeviceData { get { return _DeviceModel.DeviceData; } }
    public IComparison Comparison { get { return _DeviceModel.Comparison; } }
    public IPorts Ports { get { return _DeviceModel.Ports; } }

    /// <summary>
    /// Only dtmComponent is checked for null because the device type is read from it before any
    /// model exists; the remaining arguments pass through unchanged to the created model.
    /// </summary>
    public void Initialize(IDtmComponent dtmComponent, DatasetState datasetState, Fdt.FdtList<Fdt.Frame.ChangedTopologyNodes> newChildTopology, Fdt.ProgressCallback progressCallback)
    {
      if (dtmComponent == null)
        throw new ArgumentNullException("dtmComponent");

      _DeviceModel = CreateDeviceModel(dtmComponent.RuntimeInformation.ActiveDeviceType);

      _DeviceModel.Initialize(dtmComponent, datasetState, newChildTopology, progressCallback);
    }

    /// <summary>
    /// The IAsyncResult comes from the wrapped model, and EndRelease hands it straight back to that
    /// model, so a Begin/End pair has to run against one model instance.
    /// </summary>
    public IAsyncResult BeginRelease(bool deleteInstance, Fdt.ProgressCallback progress, AsyncCallback callback, object asyncState)
    {
      return _DeviceModel.BeginRelease(deleteInstance, progress, callback, asyncState);
    }

    public void EndRelease(IAsyncResult asyncResult)
    {
      _DeviceModel.EndRelease(asyncResult);
    }

    /// <summary>
    /// Role access objects are created and later closed by role id on the wrapped model; this proxy
    /// keeps no record of them.
    /// </summary>
    public IDeviceModelRoleAccess CreateDeviceModelRoleAccess(Guid roleId)
    {
      return _DeviceModel.CreateDeviceModelRoleAccess(roleId);
    }

    public IAsyncResult BeginCloseDeviceModelRoleAccess(Guid roleId, AsyncCallback callback, object asyncState)
    {
      return _DeviceModel.BeginCloseDeviceModelRoleAccess(roleId, callback, asyncState);
    }

    public void EndCloseDeviceModelRoleAccess(IAsyncResult asyncResult)
    {
      _DeviceModel.EndCloseDeviceModelRoleAccess(asyncResult);
    }

    public void PossibleDeadlockDetected(DtmDiagnosticInformation diagnosticInformation)
    {
      _DeviceModel.PossibleDeadlockDetected(diagnosticInformation);
    }

    public IUserInterfaceConnector UserInterfaceConnector { get { return _DeviceModel.UserInterfaceConnector; } }
    public ICommandFunction CommandFunction { get { return _DeviceModel.CommandFunction; } }
    public IOnlineOperation OnlineOperations { get { return _DeviceModel.OnlineOperations; } }
    public ChildCommunicationChannel ChildCommunicationChannel { get { return _DeviceModel.ChildCommunicationChannel; } }
    public ICommunicationController CommunicationController { get { return _DeviceModel.CommunicationController; } }
    public IReporting Reporting { get { return _DeviceModel.Reporting; } }
    public IHardwareInformation HardwareInformation { get { return _DeviceModel.HardwareInformation; } }
    public IChildDtmEvents ChildDtmEvents { get { return _DeviceModel.ChildDtmEvents; } }

    /// <summary>
    /// Begin, Cancel and End for message processing all pass the model's own IAsyncResult through
    /// untouched.
    /// </summary>
    public IAsyncResult BeginProcessMessages(IEnumerable<DtmRequestMessage> requestMessages, Fdt.ProgressCallback<Fdt.FdtList<DtmResponseMessage>> progressCallback, AsyncCallback callback, object asyncState)
    {
      return _DeviceModel.BeginProcessMessages(requestMessages, progressCallback, callback, asyncState);
    }

    public void CancelProcessMessages(IAsyncResult asyncResult)
    {
      _DeviceModel.CancelProcessMessages(asyncResult);
    }

    public IEnumerable<DtmResponseMessage> EndProcessMessages(IAsyncResult asyncResult)
    {
      return _DeviceModel.EndProcessMessages(asyncResult);
    }

    /// <summary>
    /// Although this class declares IUserInterfaceConnector itself, registration goes to the
    /// wrapped model, keyed by the invoke id that UnregisterUserInterface later takes.
    /// </summary>
    public void RegisterUserInterface(int functionId, Guid invokeId)
    {
      _DeviceModel.RegisterUserInterface(functionId, invokeId);
    }

    public void UnregisterUserInterface(Guid invokeId)
    {
      _DeviceModel.UnregisterUserInterface(invokeId);
    }

    public IEnumerable<Type> KnownMessageTypes
    {
      get { return _DeviceModel.KnownMessageTypes; }
    }

    #endregion IDeviceModel Members
  }
}
