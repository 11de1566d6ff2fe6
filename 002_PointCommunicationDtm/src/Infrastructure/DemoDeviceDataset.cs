using System.Runtime.Serialization;
using Fdt.Dtm.Network;
using PointCommunication.Dtm.Infrastructure.DataTypes;

namespace PointCommunication.Dtm.Infrastructure
{
  /// <summary>
  /// Persisted under PersistencyKey; the known type lets HART addresses be serialized inside
  /// DeviceAddresses. Unknown members from newer formats are kept in ExtensionData and written back
  /// on save.
  /// </summary>
  [DataContract]
  [KnownType(typeof(DeviceAddress<Fdt.Dtm.Network.Hart.HartDeviceAddress>))]
  public class DemoDeviceDataset : IExtensibleDataObject
  {
    /// <summary>
    /// Current version of dataset format.
    /// </summary>
    private const int CurrentVersion = 1;

    /// <summary>
    /// Key used for persisting this class.
    /// </summary>
    public const string PersistencyKey = "DemoDataset";

    /// <summary>
    /// Initializes a new instance of the <see cref="DemoDeviceDataset"/> class.
    /// </summary>
    public DemoDeviceDataset()
    {
      // New instances start at the current format version; a deserialized instance keeps the
      // version stored with it, because the data contract serializer does not run this
      // constructor.
      Version = CurrentVersion;
    }

    /// <summary>
    /// Gets or sets the version of the data set.
    /// </summary>
    /// <value>The version.</value>
    [DataMember]
    public int Version { get; private set; }

    /// <summary>
    /// Gets or sets the demo const variable.
    /// </summary>
    /// <value>The demo const variable.</value>
    [DataMember]
    public int DemoConstVariable { get; internal set; }

    /// <summary>
    /// Gets or sets the demo variable 1.
    /// </summary>
    /// <value>The demo string variable.</value>
    [DataMember]
    public string Variable1 { get; set; }

    /// <summary>
    /// Gets or sets the demo variable 2.
    /// </summary>
    /// <value>The demo int variable.</value>
    [DataMember]
    public int Variable2 { get; set; }

    /// <summary>
    /// Gets or sets the demo variable 3.
    /// </summary>
    /// <value>The demo enumeration variable.</value>
    [DataMember]
    public EddEnum Variable3 { get; set; }

    /// <summary>
    /// Gets or sets the flag whether incoming communication is sequentiell or parallel.
    /// </summary>
    /// <value><c>true</c> if communication is sequentiell.; otherwise, <c>false</c>.</value>
    [DataMember]
    public bool UseIncomingSequentialCommunication { get; set; }


    /// <summary>
    /// Gets or sets the flag whether outgoing communication is sequentiell or parallel.
    /// </summary>
    /// <value><c>true</c> if communication is sequentiell.; otherwise, <c>false</c>.</value>
    [DataMember]
    public bool UseOutgoingSequentialCommunication { get; set; }

    /// <summary>
    /// Gets or sets the device addresses.
    /// </summary>
    /// <value>The device addresses.</value>
    [DataMember]
    public AddressInfo DeviceAddresses { get; set; }


    #region IExtensibleDataObject Members
    /// <summary>
    /// Gets or sets the extension data.
    /// </summary>
    /// <value>The extension data.</value>
    ExtensionDataObject IExtensibleDataObject.ExtensionData { get; set; }
    #endregion
    
  }
}
