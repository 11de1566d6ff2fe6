// Stand-in for the FDT network data and HART basic information types. Written from the callers
// in this repository; only what they use.
using System;
using System.Runtime.Serialization;
using Fdt.Communication.Hart;
using Fdt.Dtm.Network.Hart;

namespace Fdt.Dtm.Network
{
    public interface INetworkData
    {
        AddressInfo GetAddressInfo(Guid protocolId);
        void SetAddressInfo(AddressInfo deviceAddresses);
        event AddressInfoChangedEventHandler AddressInfoChanged;
        NetworkDataInfo GetNetworkDataInfo(Guid protocolId);
        void SetNetworkData(NetworkData networkData);
        event NetworkDataInfoChangedEventHandler NetworkDataInfoChanged;
        FdtList<BusCategory> ActiveProtocols { get; }
    }

    public interface INetworkInfoValidation { }

    public delegate void AddressInfoChangedEventHandler(Guid dtmSystemTag, Guid protocolId, FdtList<IdReference> changedDeviceAddresses);

    public delegate void NetworkDataInfoChangedEventHandler(Guid dtmSystemTag, Guid protocolId, FdtList<IdReference> changedNetworkDataItems);

    [DataContract]
    [KnownType(typeof(DeviceAddress<HartDeviceAddress>))]
    public class AddressInfo
    {
        public AddressInfo(Guid protocolId) { ProtocolId = protocolId; }

        [DataMember] public Guid ProtocolId { get; private set; }

        [DataMember] public FdtList<DeviceAddress> DeviceAddresses { get; set; }
    }

    [DataContract]
    public class DeviceAddress
    {
        protected DeviceAddress(int address) { Address = address; }

        [DataMember] public int Address { get; private set; }
    }

    [DataContract]
    public class DeviceAddress<T> : DeviceAddress
    {
        public DeviceAddress(int networkDataId, T protocolSpecificDeviceAddress) : base(networkDataId)
        {
            ProtocolSpecificDeviceAddress = protocolSpecificDeviceAddress;
        }

        [DataMember] public T ProtocolSpecificDeviceAddress { get; private set; }
    }

    public class NetworkDataInfo
    {
        public NetworkDataInfo(Guid protocolId, bool isModifiable)
        {
            ProtocolId = protocolId;
            IsModifiable = isModifiable;
        }

        public Guid ProtocolId { get; }

        public bool IsModifiable { get; }

        public FdtList<NetworkDataItem> NetworkDataItems { get; set; }
    }

    public class NetworkDataItem { }

    public class NetworkData : NetworkDataItem
    {
        protected NetworkData(int id) { Id = id; }

        public int Id { get; }
    }

    public class NetworkData<T> : NetworkData
    {
        public NetworkData(int id, T protocolSpecificNetworkData) : base(id)
        {
            ProtocolSpecificNetworkData = protocolSpecificNetworkData;
        }

        public T ProtocolSpecificNetworkData { get; }
    }
}

namespace Fdt.Dtm.Network.Hart
{
    [DataContract]
    public class HartDeviceAddress
    {
        public enum AddressingModeSelection { Undefined, Primary, ShortAddress, LongAddress, PollingAddress, WithCustomAddress }

        public HartDeviceAddress(int shortAddress, string shortTag, string longTag, AddressingModeSelection addressingMode, HartLongAddress longAddress)
        {
            ShortAddress = shortAddress;
            ShortTag = shortTag;
            LongTag = longTag;
            AddressingMode = addressingMode;
            LongAddress = longAddress;
        }

        [DataMember] public int ShortAddress { get; set; }
        [DataMember] public string ShortTag { get; private set; }
        [DataMember] public string LongTag { get; private set; }
        [DataMember] public AddressingModeSelection AddressingMode { get; private set; }
        [DataMember] public HartLongAddress LongAddress { get; private set; }
    }

    /// <summary>
    /// HART network data of a device: the system data size and the polling address range it uses.
    /// </summary>
    public class HartNetworkData
    {
        public enum PollingAddressRangeSelection { Custom, Address0To15, Address0To63 }

        public HartNetworkData(int systemDataSize) { SystemDataSize = systemDataSize; }

        public HartNetworkData(int systemDataSize, PollingAddressRangeSelection pollingAddressRange) : this(systemDataSize)
        {
            PollingAddressRange = pollingAddressRange;
        }

        public int SystemDataSize { get; }

        public PollingAddressRangeSelection? PollingAddressRange { get; }
    }

    public enum UnitCode { }

    public enum TransferFunction { Linear = 0, SquareRoot = 1 }
}

namespace Fdt.Dtm.Hart
{
    public class HartDeviceScanInfo
    {
        /// <summary>
        /// This stub keeps only protocolId, deviceAddress and physicalLayer and drops every other
        /// constructor argument (manufacturer, device type, device id, revisions, flags, preambles,
        /// change counter, profile), so none of them can be read back, unlike the FDT class, which
        /// exposes the values it is built with.
        /// </summary>
        public HartDeviceScanInfo(Guid protocolId, HartDeviceAddress deviceAddress, int manufacturerId, int deviceType, int deviceId,
            int revision, int softwareRevision, int hardwareRevision, int flags, int preambles, int configurationChangeCounter,
            string physicalLayer, int deviceProfile)
        {
            ProtocolId = protocolId;
            DeviceAddress = deviceAddress;
            PhysicalLayer = physicalLayer;
        }

        public Guid ProtocolId { get; }

        public HartDeviceAddress DeviceAddress { get; }

        public string PhysicalLayer { get; }
    }
}

namespace Fdt.Hart
{
    public static class HartBasicInfo
    {
        public static readonly Guid ProtocolId = new Guid("0BB59D6D-619D-4604-AE9A-83557A02A6EE");

        public static BusCategory CreateBusCategory(BusCategory.CategoryType categoryType) => new BusCategory(ProtocolId, categoryType);
    }

    public static class HartInfo
    {
        public static string CreatePhysicalLayerFsk() => "FSK";
    }
}
