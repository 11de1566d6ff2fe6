/*
 * Adds channel support to the device model. OnInitialize builds the child communication object
 * from the subclass factory, a sub-topology, a scanner and the channel wrapper that the frame
 * sees, then creates one channel. UI requests for the channel count, the connection delay and the
 * child nodes are answered here, and every other request goes to the base handler. Changes in the
 * topology come back through a callback that sets the controller's child flag and may persist the
 * channel layout. Defining DEBUG keeps Debug.Assert active in this file whatever the build
 * configuration.
 */
#define DEBUG

namespace PointCommunication.Dtm.Infrastructure
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using Fdt;
    using Fdt.Dtm;
    using Fdt.Dtm.CommonComponent.Contract;
    using Fdt.Dtm.CommonComponent.Contract.Communication;
    using Fdt.Dtm.CommonComponent.Contract.Topology;
    using Fdt.Frame;
    using PointCommunication.Dtm.Infrastructure.Messages;

    public abstract class DeviceModelWithChannels : DeviceModelBase
    {
        const int IntialChannelCount = 2;

        /// <summary>
        /// Set only in InitializeChannelsSupport together with the four fields below. Until then it
        /// is null, and so is the ChildCommunicationChannel property.
        /// </summary>
        ChildCommunicationChannel _ChildCommunicationChannel;
        private ChildCommunication _ChildCommunication;
        private ChildSubTopology _ChildSubTopology;
        private ChildScanning _ChildScanning;
        /// <summary>
        /// Holds the channel count and topology saved last. Each save rewrites the count from the
        /// topology.
        /// </summary>
        private ChannelsConfiguration _ChannelsConfiguration;

        /// <summary>
        /// Called on each InitializeChannelsSupport call. The returned object supplies the
        /// connection delay and AbortConnections used by the UI handlers.
        /// </summary>
        protected abstract ChildCommunication CreateChildCommunication();

        protected DeviceModelWithChannels()
        {
            _ChildCommunicationChannel = null;
            _ChildCommunication = null;
            _ChildSubTopology = null;
            _ChildScanning = null;
            _ChannelsConfiguration = null;

            // Registers the channel and delay message types with the base class as known UI
            // message types.
            AddKnownUiMessageType(typeof(GetChildConnectionDelayRequestMessage));
            AddKnownUiMessageType(typeof(GetChildConnectionDelayResponseMessage));

            AddKnownUiMessageType(typeof(GetNumberOfChannelsRequestMessage));
            AddKnownUiMessageType(typeof(GetNumberOfChannelsResponseMessage));
            AddKnownUiMessageType(typeof(NumberOfChannelsChangedEventMessage));
            AddKnownUiMessageType(typeof(SetChildConnectionDelayRequestMessage));
            AddKnownUiMessageType(typeof(SetChildConnectionDelayResponseMessage));
            AddKnownUiMessageType(typeof(SetNumberOfChannelsRequestMessage));
            AddKnownUiMessageType(typeof(SetNumberOfChannelsResponseMessage));

            // The GoOnline pair is registered as DTM message types, not as UI ones.
            AddKnownDtmMessageType(typeof(GoOnlineRequestMessage));
            AddKnownDtmMessageType(typeof(GoOnlineResponseMessage));
        }

        public override Fdt.Dtm.IOnlineOperation OnlineOperations
        {
            get
            {
                return null;
            }
        }

        public sealed override ChildCommunicationChannel ChildCommunicationChannel
        {
            get
            {
                return _ChildCommunicationChannel;
            }
        }

        protected override void OnInitialize(DatasetState datasetState, FdtList<ChangedTopologyNodes> newChildTopology)
        {
            InitializeChannelsSupport(datasetState, newChildTopology);
        }

        /// <summary>
        /// Dispatches on the runtime type of the request, and the first matching branch wins. The
        /// channel-specific branches ignore progressCallback, asyncOperationContext and
        /// cancellationToken, which are passed on only to the base handler.
        /// </summary>
        protected override Fdt.Dtm.DtmResponseMessage ProcessUiMessage(Fdt.Dtm.DtmRequestMessage requestMessage, ProgressCallback<FdtList<Fdt.Dtm.DtmResponseMessage>> progressCallback, Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations.DtmOperationContext asyncOperationContext, Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations.DtmOperationCancellationToken cancellationToken)
        {
            Fdt.Dtm.DtmResponseMessage result;

            // UI Messages specific to DeviceModelWithChannels
            if (requestMessage is GetNumberOfChannelsRequestMessage)
            {
                result = ProcessGetNumberOfChannels();
            }
            else if (requestMessage is SetNumberOfChannelsRequestMessage)
            {
                result = ProcessSetNumberOfChannels((SetNumberOfChannelsRequestMessage)requestMessage);
            }
            else if (requestMessage is GetChildConnectionDelayRequestMessage)
            {
                result = ProcessUiGetChildConnectionDelay();
            }
            else if (requestMessage is SetChildConnectionDelayRequestMessage)
            {
                result = ProcessUiSetChildConnectionDelay((SetChildConnectionDelayRequestMessage)requestMessage);
            }
            else if (requestMessage is GetChildNodesRequestMessage)
            {
                result = ProcessGetChildNodesRequestMessage(requestMessage);
            }
            else
            {
                // General Message
                result = base.ProcessUiMessage(requestMessage, progressCallback, asyncOperationContext, cancellationToken);
            }

            return result;
        }

        /// <summary>
        /// Requires InitializeChannelsSupport to have run first. Before that, _ChildCommunication
        /// is null and this call throws NullReferenceException.
        /// </summary>
        public void AbortChildConnections()
        {
            _ChildCommunication.AbortConnections();
        }

        protected ChildSubTopology ChildSubTopology
        {
            get
            {
                return _ChildSubTopology;
            }
        }

        /// <summary>
        /// Each call replaces every channel construct with new instances and resets the count to 1.
        /// The topology callback is wired before CreateChannels runs, so any change reported during
        /// creation already reaches OnTopologyChanged.
        /// </summary>
        protected void InitializeChannelsSupport(DatasetState datasetState, FdtList<ChangedTopologyNodes> newChildTopology)
        {
            Logger.LogVerbose(this, "InitializeChannesSupport...");

            // Initialize channel constructs
            _ChildCommunication = CreateChildCommunication();
            _ChildSubTopology = new ChildSubTopology(DtmComponent)
            {
                TopologyChanged = OnTopologyChanged
            };
            _ChildScanning = new ChildScanning(DtmComponent);
            // The wrapper receives the three objects created just above, so they must exist before
            // this line.
            _ChildCommunicationChannel = new ChildCommunicationChannel(_ChildCommunication, _ChildSubTopology, _ChildScanning);

            // Initialize channels configuration
            _ChannelsConfiguration = new ChannelsConfiguration()
            {
                NumberOfChannels = 1
            };

            // Initialize channels
            _ChildSubTopology.CreateChannels(_ChannelsConfiguration.NumberOfChannels, true, null);
        }

        private CommunicationControllerWithChannels CommunicationControllerInternal
        {
            get
            {
                // A hard cast. If the base controller is not a
                // CommunicationControllerWithChannels, the first topology change throws
                // InvalidCastException.
                return (CommunicationControllerWithChannels)CommunicationController;
            }
        }

        /// <summary>
        /// Callback from the sub-topology. hasChilds is forwarded on every call, but the
        /// configuration is saved only when reconfigureChannels is true.
        /// </summary>
        private void OnTopologyChanged(bool hasChilds, bool reconfigureChannels)
        {
            CommunicationControllerInternal.HasChilds = hasChilds;
            if (reconfigureChannels)
            {
                SaveChannelsConfiguration();
            }
        }

        private void SaveChannelsConfiguration()
        {
            // Active because of the DEBUG define. The assert fires if a topology change arrives
            // before InitializeChannelsSupport.
            Debug.Assert(_ChannelsConfiguration != null, "Fail to save channels topology configuration. The _ChannelsConfiguration isn't initialized.");

            // Retrieve the new channel configurations
            _ChannelsConfiguration.ChannelTopology = _ChildSubTopology.GetChannelTopology();
            // The count follows the topology. For example, a topology with 3 entries stores
            // NumberOfChannels = 3.
            _ChannelsConfiguration.NumberOfChannels = _ChannelsConfiguration.ChannelTopology.Count;

            // Persist the channel configurations
            SavePersistentData("ChannelsConfiguration", _ChannelsConfiguration);
        }

        private Fdt.Dtm.DtmResponseMessage ProcessGetNumberOfChannels()
        {
            // Counts the live channel configurations rather than reading the saved
            // NumberOfChannels.
            var responseMessage = new GetNumberOfChannelsResponseMessage(_ChildSubTopology.ChannelConfigurations.Count());
            return responseMessage;
        }

        private Fdt.Dtm.DtmResponseMessage ProcessSetNumberOfChannels(SetNumberOfChannelsRequestMessage request)
        {
            var responseMessage = new SetNumberOfChannelsResponseMessage();

            // The order matters. The channels are created first, then the save reads the resulting
            // topology back, and only then is the UI told the new count. The requested number is
            // not checked here.
            _ChildSubTopology.CreateChannels(request.NewNumberOfChannels, true, null);
            SaveChannelsConfiguration();
            UpdateUiNumberOfChannels();

            return responseMessage;
        }

        private void UpdateUiNumberOfChannels()
        {
            // Pushes the live count to the UI as an event, separate from the response returned to
            // the requester.
            DtmComponent.Functions.SendUiFunctionEvent(new NumberOfChannelsChangedEventMessage(_ChildSubTopology.ChannelConfigurations.Count()));
        }

        private Fdt.Dtm.DtmResponseMessage ProcessUiGetChildConnectionDelay()
        {
            var currentDelay = _ChildCommunication.ChildConnectionDelay;
            return new GetChildConnectionDelayResponseMessage(currentDelay);
        }

        private Fdt.Dtm.DtmResponseMessage ProcessUiSetChildConnectionDelay(SetChildConnectionDelayRequestMessage request)
        {
            // Stored directly without a range check. ProcessUiGetChildConnectionDelay reads this
            // value back.
            _ChildCommunication.ChildConnectionDelay = request.DelaySeconds;
            return new SetChildConnectionDelayResponseMessage();
        }

        /// <summary>
        /// Asks the frame topology for the child nodes of each channel. Each channel is addressed
        /// by the DTM system tag and its topology key. The method replies with a
        /// GetChildNodesResponseMessage built without arguments.
        /// </summary>
        private Fdt.Dtm.DtmResponseMessage ProcessGetChildNodesRequestMessage(Fdt.Dtm.DtmRequestMessage message)
        {
            _ChildSubTopology.GetChannelTopology();
            foreach (var keyValuePair in _ChildSubTopology.GetChannelTopology())
            {
                ChildTopologyNodes childTopologyNodes = DtmComponent.FrameApplication.Topology.GetChildNodes(new Fdt.Communication.ChannelReference(DtmComponent.RuntimeInformation.DtmSystemTag, keyValuePair.Key));

            }

            return new GetChildNodesResponseMessage();
        }
    }
}
