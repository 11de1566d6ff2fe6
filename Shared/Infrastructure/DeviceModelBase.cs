using System;

using Fdt;
using Fdt.Dtm;
using Fdt.Dtm.AccessControl;
using Fdt.Dtm.CommonComponent.Contract;
using Fdt.Dtm.CommonComponent.Contract.Topology;
using Fdt.Dtm.CommonComponent.Contract.UserInterface;
using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;
using Fdt.Dtm.DataAccess;
using Fdt.Dtm.Functions;
using Fdt.Dtm.IO;
using Fdt.Dtm.Network;
using Fdt.Dtm.ProcessImage;
using Fdt.Frame;

namespace Shared.Infrastructure
{
    /// <summary>
    /// Device model of a HART device DTM. A derived model creates its parts; this class makes them
    /// in Initialize (network data first, because the communication controller reads its address,
    /// then the controller, then the connectors that use both) and hands them to the frame: UI
    /// messages go to the user interface connector, DTM messages to the DTM message connector.
    /// </summary>
    public abstract class DeviceModelBase : IDeviceModel
    {
        private NetworkDataContainer _networkDataContainer;

        public IDtmComponent DtmComponent { get; private set; }

        public ICommunicationController CommunicationController { get; private set; }

        public IUserInterfaceConnector UserInterfaceConnector { get; private set; }

        public IDtmMessageConnector DtmMessageConnector { get; private set; }

        public INetworkData NetworkData => _networkDataContainer;

        protected abstract ICommunicationController CreateCommunicationController();

        protected abstract IDtmMessageConnector CreateDtmMessageConnector();

        protected abstract IUserInterfaceConnector CreateUserInterfaceConnector();

        protected abstract NetworkDataContainer CreateNetworkDataContainer();

        protected abstract FunctionInfo CreateFunctions();

        public void Initialize(IDtmComponent dtmComponent, DatasetState datasetState, FdtList<ChangedTopologyNodes> newChildTopology, ProgressCallback progressCallback)
        {
            DtmComponent = dtmComponent ?? throw new ArgumentNullException(nameof(dtmComponent));
            _networkDataContainer = CreateNetworkDataContainer();
            CommunicationController = CreateCommunicationController();
            DtmMessageConnector = CreateDtmMessageConnector();
            UserInterfaceConnector = CreateUserInterfaceConnector();
            UpdateFunctions();
        }

        /// <summary>
        /// Publishes the functions again, so that changed Enabled flags reach the frame.
        /// </summary>
        public void UpdateFunctions()
        {
            DtmComponent.Functions.SetFunctions(CreateFunctions());
        }

        /// <summary>
        /// Waits for the DTM's other operations before the frame releases it.
        /// </summary>
        public IAsyncResult BeginRelease(bool deleteInstance, ProgressCallback progress, AsyncCallback callback, object asyncState)
        {
            var operation = new DtmOperation("DeviceModel.Release", context => DtmComponent.DtmOperation.WaitAll(group => group != "Release"), callback, asyncState);
            DtmComponent.DtmOperation.Start("Release", operation);
            return operation;
        }

        public void EndRelease(IAsyncResult asyncResult)
        {
            DtmOperation.End(asyncResult);
        }

        public IDeviceModelRoleAccess CreateDeviceModelRoleAccess(Guid roleId)
        {
            throw new NotImplementedException();
        }

        public IAsyncResult BeginCloseDeviceModelRoleAccess(Guid roleId, AsyncCallback callback, object asyncState)
        {
            throw new NotImplementedException();
        }

        public void EndCloseDeviceModelRoleAccess(IAsyncResult asyncResult)
        {
            throw new NotImplementedException();
        }

        public void PossibleDeadlockDetected(DtmDiagnosticInformation diagnosticInformation)
        {
        }

        // A device DTM has no children, data access, process image, ports, reports or command
        // functions.
        public IInstanceData InstanceData => null;

        public IProcessData ProcessData => null;

        public IProcessImage ProcessImage => null;

        public INetworkInfoValidation NetworkInfoValidation => null;

        public IDeviceCustomConfiguration DeviceCustomConfiguration => null;

        public IInstanceCustomConfiguration InstanceCustomConfiguration => null;

        public IDeviceData DeviceData => null;

        public IComparison Comparison => null;

        public IPorts Ports => null;

        public ICommandFunction CommandFunction => null;

        public IOnlineOperation OnlineOperations => null;

        public ChildCommunicationChannel ChildCommunicationChannel => null;

        public IReporting Reporting => null;

        public IHardwareInformation HardwareInformation => null;

        public IChildDtmEvents ChildDtmEvents => null;
    }
}
