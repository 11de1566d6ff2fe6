/*
 * Extends the communication controller for devices with channels by tracking, under SyncObject,
 * whether the device has child connections and whether any of them are active. When the parent
 * channel begins to disconnect or aborts, all child connections are aborted through the device
 * model. Pending connect and disconnect are derived from the active-children flag together with
 * the base CanConnect and CanDisconnect.
 */
using Fdt.Communication;
using Fdt.Dtm;
using Fdt.Dtm.CommonComponent.Contract;
using Fdt.Dtm.Network.WithChannels;

namespace PointCommunication.Dtm.Infrastructure
{
  public abstract class CommunicationControllerWithChannels : CommunicationController
  {
    protected CommunicationControllerWithChannels(IDtmComponent dtmComponent, DeviceModelWithChannels deviceModel)
      : base(dtmComponent, deviceModel)
    {
      _HasChilds = false;
      _HasActiveChildren = false;
    }

    protected override void OnBeginParentChannelDisconnect()
    {
      DeviceModel.AbortChildConnections();
    }

    public override string GetCommunicationState()
    {
      lock (SyncObject)
      {
        return string.Format("{0}, HasActiveChilds={1}, HasChilds={2}", base.GetCommunicationState(), _HasActiveChildren, _HasChilds);
      }
    }

    protected override bool IsConnectNeedeOnStartCommunication
    {
      get
      {
        // A connect is needed if the base requires one, or if there are no children and the device
        // is not online, or if ConnectMode is NotUsed. With children present, the device offline
        // and the base returning false, no connect is needed unless the mode is NotUsed.
        return (base.IsConnectNeedeOnStartCommunication || !HasChilds && !IsOnline) || ConnectMode == ConnectMode.NotUsed;
      }
    }

    protected override void ParentChannelAbortCallback(AbortMessage abortMessage)
    {
      DeviceModel.AbortChildConnections();
    }

    public bool HasChilds
    {
      get
      {
        lock (SyncObject)
        {
          return _HasChilds;
        }
      }
      set
      {
        lock (SyncObject)
        {
          _HasChilds = value;
        }
      }
    }

    public bool HasActiveChildren
    {
      get
      {
        lock (SyncObject)
        {
          return _HasActiveChildren;
        }
      }
      set
      {
        lock (SyncObject)
        {
          _HasActiveChildren = value;
        }
      }
    }

    public bool IsConnectPending
    {
      get
      {
        lock (SyncObject)
        {
          // Active children ask for a connect; with none active this is false whatever CanConnect
          // says.
          return _HasActiveChildren && CanConnect;
        }
      }
    }

    public bool CanConnectChild
    {
      get
      {
        lock (SyncObject)
        {
          return CommunicationAllowed && !DisconnectInProgress;
        }
      }
    }

    public bool IsDisconnectPending
    {
      get
      {
        lock (SyncObject)
        {
          // This mirrors IsConnectPending: a disconnect is pending only once no child is active.
          return !_HasActiveChildren && CanDisconnect;
        }
      }
    }

    #region Private

    private DeviceModelWithChannels DeviceModel
    {
      get { return (DeviceModelWithChannels)GetDeviceModel(); }
    }

    private bool _HasChilds;
    private bool _HasActiveChildren;

    #endregion
  }
}
