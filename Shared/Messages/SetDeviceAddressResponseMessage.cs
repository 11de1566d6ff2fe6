using System.Runtime.Serialization;

using Fdt.Dtm;

namespace Shared.Messages
{
    /// <summary>
    /// Answer of the child device DTM to SetDeviceAddressRequestMessage.
    /// </summary>
    [DataContract]
    public class SetDeviceAddressResponseMessage : DtmResponseMessage
    {
        public SetDeviceAddressResponseMessage() : base()
        {
        }
    }
}
