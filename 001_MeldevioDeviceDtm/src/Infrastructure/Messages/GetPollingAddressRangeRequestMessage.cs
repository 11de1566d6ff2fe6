/*
 * Request and response pair for the polling address range. The request carries nothing; the
 * response holds one range selection that is set only through its constructor, and
 * UserInterfaceConnector fills it from the model's HART network data.
 */
using Fdt.Dtm;
using Fdt.Dtm.Network.Hart;
using System.Runtime.Serialization;

namespace Meldevio.Device.Dtm.Infrastructure.Messages
{
    [DataContract]
    public class GetPollingAddressRangeRequestMessage : DtmRequestMessage
    {
        public GetPollingAddressRangeRequestMessage()
        {
        }
    }

    [DataContract]
    public class GetPollingAddressRangeResponseMessage : DtmResponseMessage
    {
        [DataMember]
        public HartNetworkData.PollingAddressRangeSelection AddressRange { get; private set; }

        public GetPollingAddressRangeResponseMessage(HartNetworkData.PollingAddressRangeSelection addressRange)
        {
            AddressRange = addressRange;
        }
    }
}
