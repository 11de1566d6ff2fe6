// Stand-in for the FDT communication and HART data types: requests, responses, addresses and
// network data. Written from the callers in this repository; only what they use.
using System;
using System.Runtime.Serialization;
using Fdt.Communication;
using Fdt.Communication.Hart;
using Fdt.Dtm.Communication.Hart;
using Fdt.Dtm.Network.Hart;

namespace Fdt.Communication
{
    public class ConnectRequest { }

    public class DisconnectRequest
    {
        public Guid CommunicationReference { get; protected set; }

        public bool AbortPendingTransactions { get; set; }
    }

    public class TransactionRequest { }

    public class ScanRequest { }

    public class ConnectResponse
    {
        public Guid CommunicationReference { get; protected set; }
    }

    public class DisconnectResponse
    {
        public Guid CommunicationReference { get; protected set; }
    }

    public class TransactionResponse
    {
        public Guid CommunicationReference { get; set; }
    }

    public class AbortMessage
    {
        public Guid CommunicationReference { get; protected set; }
    }

    public delegate void AbortCallback(AbortMessage abortMessage);

    public class AbortDetails
    {
        public AbortDetails(string message, string dtmSystemGuiLabel)
        {
            Message = message;
            DtmSystemGuiLabel = dtmSystemGuiLabel;
        }

        public string Message { get; }

        public string DtmSystemGuiLabel { get; }
    }

    public class ChannelReference
    {
        public ChannelReference(Guid dtmSystemTag, string channelId)
        {
            DtmSystemTag = dtmSystemTag;
            ChannelId = channelId;
        }

        public Guid DtmSystemTag { get; }

        public string ChannelId { get; }
    }

    public enum CommunicationErrors { NoError, NoReply, WrongTelegram }
}

namespace Fdt.Communication.Hart
{
    [DataContract]
    public class HartLongAddress
    {
        public HartLongAddress() { }

        public HartLongAddress(byte address1, byte address2, byte address3, byte address4, byte address5)
        {
            Address1 = address1;
            Address2 = address2;
            Address3 = address3;
            Address4 = address4;
            Address5 = address5;
        }

        [DataMember] public byte Address1 { get; set; }
        [DataMember] public byte Address2 { get; set; }
        [DataMember] public byte Address3 { get; set; }
        [DataMember] public byte Address4 { get; set; }
        [DataMember] public byte Address5 { get; set; }
    }

    public class HartConnectResponse : ConnectResponse
    {
        public HartConnectResponse(Guid communicationReference, int preambleCount, bool connected, HartDeviceAddress deviceAddress)
        {
            CommunicationReference = communicationReference;
            DeviceAddress = deviceAddress;
        }

        public HartDeviceAddress DeviceAddress { get; }
    }

    public class HartConnectRequest : ConnectRequest
    {
        public HartConnectRequest(Guid protocolId, Guid dtmSystemTag, HartDeviceAddress deviceAddress)
        {
            ProtocolId = protocolId;
            DtmSystemTag = dtmSystemTag;
            DeviceAddress = deviceAddress;
        }

        public Guid ProtocolId { get; }

        public Guid DtmSystemTag { get; }

        public HartDeviceAddress DeviceAddress { get; }
    }

    public class HartDisconnectRequest : DisconnectRequest
    {
        public HartDisconnectRequest(Guid communicationReference) { CommunicationReference = communicationReference; }
    }

    public class HartDisconnectResponse : DisconnectResponse
    {
        public HartDisconnectResponse(Guid communicationReference) { CommunicationReference = communicationReference; }
    }

    public class HartAbortMessage : AbortMessage
    {
        public HartAbortMessage(Guid communicationReference, FdtList<AbortDetails> details)
        {
            CommunicationReference = communicationReference;
            Details = details;
        }

        public FdtList<AbortDetails> Details { get; }
    }

    public class HartTransactionRequest : TransactionRequest
    {
        public HartTransactionRequest(byte commandNumber) { CommandNumber = commandNumber; }

        public byte CommandNumber { get; }

        public byte[] CommunicationData { get; set; }
    }

    public class HartTransactionResponse : TransactionResponse
    {
        public int CommandNumber { get; set; }

        public bool BurstFrame { get; set; }

        public HartStatus Status { get; set; }

        public byte[] CommunicationData { get; set; }

        public CommunicationError ErrorInformation { get; set; }
    }

    public class HartStatus
    {
        public int CommunicationStatus { get; set; }

        public int CommandStatus { get; set; }

        public int DeviceStatus { get; set; }
    }
}

namespace Fdt.Dtm.Communication.Hart
{
    public class CommunicationError
    {
        public CommunicationErrors Error { get; set; }

        public string DtmSystemGuiLabel { get; set; }

        public string ErrorDescriptor { get; set; }
    }
}
