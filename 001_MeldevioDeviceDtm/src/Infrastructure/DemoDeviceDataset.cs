/*
 * Data contract for demo values, sequential-communication flags and device addresses; a new
 * instance is stamped with the current format version, and IExtensibleDataObject keeps members
 * unknown to this type across a deserialize-serialize round trip.
 */
using System;
using System.Runtime.Serialization;
using Fdt.Dtm.Network;

namespace Meldevio.Device.Dtm.Infrastructure
{
    /// <summary>
    /// KnownType lets the serializer resolve the generic HART device address type where it appears
    /// in the data.
    /// </summary>
    [DataContract]
    [KnownType(typeof(Fdt.Dtm.Network.DeviceAddress<Fdt.Dtm.Network.Hart.HartDeviceAddress>))]
    public class DemoDeviceDataset : IExtensibleDataObject
    {
        private const int CurrentVersion = 1;

        public const string PersistencyKey = "DemoDataset";

        public DemoDeviceDataset()
        {
            // Data contract deserialization skips this constructor, so a stored Version stays as
            // read.
            Version = CurrentVersion;
        }

        [DataMember]
        public int Version { get; private set; }

        [DataMember]
        public int DemoConstVariable { get; internal set; }

        [DataMember]
        public string Variable1 { get; set; }

        [DataMember]
        public int Variable2 { get; set; }

        [DataMember]
        public EddEnum Variable3 { get; set; }

        [DataMember]
        public bool UseIncomingSequentialCommunication { get; set; }

        [DataMember]
        public bool UseOutgoingSequentialCommunication { get; set; }

        [DataMember] 
        public AddressInfo DeviceAddresses { get; set; }

        ExtensionDataObject IExtensibleDataObject.ExtensionData { get; set; }
    }
}
