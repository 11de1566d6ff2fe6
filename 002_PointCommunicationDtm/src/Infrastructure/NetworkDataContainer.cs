/*
 * Exposes HART network data and device addresses for a device model through the INetworkData
 * interface. The constructor builds a fixed NetworkDataInfo holding two items, ids 1 and 2, and
 * declares one active protocol of type DeviceCommunication. Addresses are read from and written to
 * the model's demo dataset, and a write also raises AddressInfoChanged with this DTM's system tag
 * and one IdReference per address. The two internal raise methods let other code in the assembly
 * fire the interface events; when no handler is attached nothing is raised.
 */
using Fdt;
using Fdt.Communication;
using Fdt.Dtm;
using Fdt.Dtm.Network;
using Fdt.Dtm.Network.Hart;
using Fdt.Hart;
using Shared;

namespace PointCommunication.Dtm.Infrastructure
{
    public sealed class NetworkDataContainer : INetworkData
    {
        readonly DeviceModelBase _DeviceModel;
        readonly NetworkDataInfo _NetworkDataInfo;


        public NetworkDataContainer(DeviceModelBase deviceModel)
        {
            _DeviceModel = deviceModel;

            _NetworkDataInfo = new NetworkDataInfo(HartBasicInfo.ProtocolId, false);
            _NetworkDataInfo.NetworkDataItems = new FdtList<NetworkDataItem>();
            // 创建两个HART网络数据项
            var hart5NetworkDataItem = new NetworkData<HartNetworkData>(1, new HartNetworkData(5));
            // Item 2 differs from item 1 in its constructor number and in choosing the Custom
            // polling address range selection.
            var hart7NetworkDataItem = new NetworkData<HartNetworkData>(2, new HartNetworkData(7, HartNetworkData.PollingAddressRangeSelection.Custom));
            
            
            _NetworkDataInfo.NetworkDataItems.Add(hart5NetworkDataItem);
            _NetworkDataInfo.NetworkDataItems.Add(hart7NetworkDataItem);

            ActiveProtocols = new FdtList<BusCategory>
                              {
                                  HartBasicInfo.CreateBusCategory(BusCategory.CategoryType.DeviceCommunication)
                              };
        }

        #region INetworkData Member

        /// <summary>
        /// Returns the dataset's addresses whatever protocol id is asked for.
        /// </summary>
        public AddressInfo GetAddressInfo(System.Guid protocolId)
        {
            return _DeviceModel.DemoDataset.DeviceAddresses;
        }

        public void SetAddressInfo(AddressInfo deviceAddresses)
        {
            _DeviceModel.DemoDataset.DeviceAddresses = deviceAddresses;

            var addressInfos = new FdtList<IdReference>();
            // One IdReference per address, built from its Address value: an AddressInfo with two
            // device addresses yields a two-element change list.
            foreach (var add in deviceAddresses.DeviceAddresses)
                addressInfos.Add(new IdReference(add.Address));
            // The event carries the protocol id taken from the stored AddressInfo, and is raised
            // after the dataset has been updated.
            RaiseAddressInfoChangedEvent(_DeviceModel.DtmComponent.RuntimeInformation.DtmSystemTag, deviceAddresses.ProtocolId, addressInfos);
        }

        public event AddressInfoChangedEventHandler AddressInfoChanged;


        public NetworkDataInfo GetNetworkDataInfo(System.Guid protocolId)
        {
            return _NetworkDataInfo;
        }

        public void SetNetworkData(NetworkData networkData)
        {
        }

        public event NetworkDataInfoChangedEventHandler NetworkDataInfoChanged;

        public FdtList<BusCategory> ActiveProtocols { get; set; }

        #endregion

        internal void OnNetworkDataInfoChanged(System.Guid dtmSystemTag, System.Guid protocolid, FdtList<IdReference> changednetworkdataitems)
        {
            NetworkDataInfoChanged?.Invoke(dtmSystemTag, protocolid, changednetworkdataitems);
        }

        internal void RaiseAddressInfoChangedEvent(System.Guid dtmSystemTag, System.Guid protocolId, FdtList<IdReference> changedDeviceAddresses)
        {
            AddressInfoChanged?.Invoke(dtmSystemTag, protocolId, changedDeviceAddresses);
        }
    }
}
