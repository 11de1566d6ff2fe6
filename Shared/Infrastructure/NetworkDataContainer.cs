using System;

using Fdt;
using Fdt.Communication.Hart;
using Fdt.Dtm.Network;
using Fdt.Dtm.Network.Hart;
using Fdt.Hart;

namespace Shared.Infrastructure
{
    /// <summary>
    /// Network data and the device address of a HART device DTM: one HART network data item of
    /// the given system data size, and one polling address (0 until the frame or the UI sets
    /// another).
    /// </summary>
    public sealed class NetworkDataContainer : INetworkData
    {
        private readonly Guid _systemTag;
        private readonly NetworkDataInfo _networkDataInfo;
        private AddressInfo _addressInfo;

        public NetworkDataContainer(Guid systemTag, int systemDataSize)
        {
            _systemTag = systemTag;

            // HART 5 devices (system data size 5) take polling addresses 0 to 15, the others 0 to 63.
            var pollingAddressRange = systemDataSize == 5
                ? HartNetworkData.PollingAddressRangeSelection.Address0To15
                : HartNetworkData.PollingAddressRangeSelection.Address0To63;
            var networkData = new NetworkData<HartNetworkData>(1, new HartNetworkData(systemDataSize, pollingAddressRange));
            _networkDataInfo = new NetworkDataInfo(HartBasicInfo.ProtocolId, false)
            {
                NetworkDataItems = new FdtList<NetworkDataItem> { networkData }
            };

            _addressInfo = new AddressInfo(HartBasicInfo.ProtocolId)
            {
                DeviceAddresses = new FdtList<DeviceAddress>(new DeviceAddress<HartDeviceAddress>(networkData.Id,
                    new HartDeviceAddress(0, "shortTag", "longTag", HartDeviceAddress.AddressingModeSelection.PollingAddress, new HartLongAddress())))
            };

            ActiveProtocols = new FdtList<BusCategory> { HartBasicInfo.CreateBusCategory(BusCategory.CategoryType.DeviceCommunication) };
        }

        public event AddressInfoChangedEventHandler AddressInfoChanged;

        public event NetworkDataInfoChangedEventHandler NetworkDataInfoChanged;

        public FdtList<BusCategory> ActiveProtocols { get; }

        public AddressInfo GetAddressInfo(Guid protocolId)
        {
            return _addressInfo;
        }

        /// <summary>
        /// Stores the new addresses, then tells the frame that every address changed.
        /// </summary>
        public void SetAddressInfo(AddressInfo deviceAddresses)
        {
            _addressInfo = deviceAddresses;

            var changedAddresses = new FdtList<IdReference>();
            foreach (var deviceAddress in deviceAddresses.DeviceAddresses)
            {
                changedAddresses.Add(new IdReference(deviceAddress.Address));
            }
            AddressInfoChanged?.Invoke(_systemTag, deviceAddresses.ProtocolId, changedAddresses);
        }

        public NetworkDataInfo GetNetworkDataInfo(Guid protocolId)
        {
            return _networkDataInfo;
        }

        /// <summary>
        /// The network data items are fixed by the device type.
        /// </summary>
        public void SetNetworkData(NetworkData networkData)
        {
        }
    }
}
