/*
 * Write request and response for KvdFunctionParameters. The request takes the parameters only
 * through its constructor and rejects null, and the response returns a success flag plus a
 * separate NewKvdFunctionParameters property that is set after construction.
 */
using Fdt.Dtm;
using System;
using System.Runtime.Serialization;

namespace Meldevio.Device.Dtm.Messages
{
    [DataContract]
    public class WriteKvdFunctionParametersRequestMessage : DtmRequestMessage
    {
        [DataMember]
        public KvdFunctionParameters KvdFunctionParameters { get; private set; }


        public WriteKvdFunctionParametersRequestMessage(KvdFunctionParameters kvdFunctionParameters)
        {
            // Null is refused here, so UserInterfaceConnector always passes non-null parameters to
            // WriteKvdFunctionParameters.
            KvdFunctionParameters = kvdFunctionParameters ?? throw new ArgumentNullException(nameof(kvdFunctionParameters));
        }
    }

    [DataContract]
    public class WriteKvdFunctionParametersResponseMessage : Shared.Messages.DtmResponseMessageWithSuccessStatus
    {
        [DataMember]
        public KvdFunctionParameters NewKvdFunctionParameters { get; set; }

        public WriteKvdFunctionParametersResponseMessage(bool isSuccessful) : base(isSuccessful)
        {
        }
    }
}
