/*
 * Request with no payload and its response, which adds a DeviceInfo to the success flag given to
 * the base constructor; UserInterfaceConnector answers the request through the communication
 * controller.
 */
using Fdt.Dtm;
using Meldevio.Device.Dtm.ParametersViewModel;
using System.Runtime.Serialization;

namespace Meldevio.Device.Dtm.Messages
{
    [DataContract]
    public class ReadDeviceInfoRequestMessage : DtmRequestMessage
    {
        public ReadDeviceInfoRequestMessage()
        {
        }
    }

    [DataContract]
    public class ReadDeviceInfoResponseMessage : Shared.Messages.DtmResponseMessageWithSuccessStatus
    {
        [DataMember]
        public DeviceInfo DeviceInfo { get; set; }

        public ReadDeviceInfoResponseMessage(bool isSuccessful) : base(isSuccessful)
        {
        }
    }
}
