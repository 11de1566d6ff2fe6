using System.Runtime.Serialization;

using Fdt.Dtm;

namespace Shared.Messages
{
    /// <summary>
    /// Sent by the communication DTM to a child device DTM when the frame sets the children's
    /// addresses. The child chooses its polling address itself, so the request carries no data.
    /// </summary>
    [DataContract]
    public class SetDeviceAddressRequestMessage : DtmRequestMessage
    {
        public SetDeviceAddressRequestMessage() : base()
        {
        }
    }
}
