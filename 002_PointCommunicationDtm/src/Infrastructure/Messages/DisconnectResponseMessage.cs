/*
 * Response to a disconnect request with the same shape as the connect response: a required
 * connection count and optional error flag, error text and communication reference. These optional
 * members default to false, null and an all-zero Guid unless the constructor is given values.
 */
using Fdt.Dtm;
using System;
using System.Runtime.Serialization;

namespace PointCommunication.Dtm.Infrastructure.Messages
{
    [DataContract]
    public sealed class DisconnectResponseMessage : DtmResponseMessage
    {
        public DisconnectResponseMessage(int connectionCount, bool errorOccured = false, string errorMessage = null, Guid communicationReference = default(Guid))
        {
            ConnectionCount = connectionCount;
            ErrorOccured = errorOccured;
            ErrorMessage = errorMessage;
            CommunicationReference = communicationReference;
        }


        [DataMember]
        public int ConnectionCount { get; set; }

        [DataMember(IsRequired = false)]
        public bool ErrorOccured { get; set; }

        [DataMember(IsRequired = false)]
        public string ErrorMessage { get; set; }

        [DataMember(IsRequired = false)]
        public Guid CommunicationReference { get; set; }
    }
}
