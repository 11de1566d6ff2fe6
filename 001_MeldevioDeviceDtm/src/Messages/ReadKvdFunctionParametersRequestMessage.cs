/*
 * Payload-free request and its response, which carries KvdFunctionParameters next to a success
 * flag passed to the base constructor; UserInterfaceConnector answers it through the communication
 * controller.
 */
using Fdt.Dtm;
using System.Runtime.Serialization;

namespace Meldevio.Device.Dtm.Messages
{
    [DataContract]
    public class ReadKvdFunctionParametersRequestMessage : DtmRequestMessage
    {
        public ReadKvdFunctionParametersRequestMessage()
        {
        }
    }

    [DataContract]
    public class ReadKvdFunctionParametersResponseMessage : Shared.Messages.DtmResponseMessageWithSuccessStatus
    {
        [DataMember]
        public KvdFunctionParameters KvdFunctionParameters { get; set; }

        public ReadKvdFunctionParametersResponseMessage(bool isSuccessful) : base(isSuccessful)
        {
        }
    }
}
