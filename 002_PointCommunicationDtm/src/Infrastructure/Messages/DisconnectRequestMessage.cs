/*
 * Disconnect request carrying one serialized flag, AbortPendingTransactions, which stays false
 * unless the constructor is passed true.
 */
using Fdt.Dtm;
using System.Runtime.Serialization;

namespace PointCommunication.Dtm.Infrastructure.Messages
{
    [DataContract]
    public sealed class DisconnectRequestMessage : DtmRequestMessage
    {
        public DisconnectRequestMessage(bool abortPendingTransactions = false)
        {
            AbortPendingTransactions = abortPendingTransactions;
        }


        [DataMember]
        public bool AbortPendingTransactions { get; private set; }
    }
}
