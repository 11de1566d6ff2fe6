/*
 * Empty data-contract response answering a cancel-connect request, carrying no data members.
 */
using Fdt.Dtm;
using System.Runtime.Serialization;

namespace PointCommunication.Dtm.Infrastructure.Messages
{
    [DataContract]
    public sealed class CancelConnectResponseMessage : DtmResponseMessage
    {
        public CancelConnectResponseMessage()
        {
        }
    }
}
