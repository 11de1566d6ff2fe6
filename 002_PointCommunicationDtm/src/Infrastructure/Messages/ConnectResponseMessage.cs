/*
 * Response to a connect request that carries a connection count plus an error flag, error text and
 * communication reference. Only ConnectionCount is a required data member; the other three default
 * to false, null and an all-zero Guid when the constructor is not given them.
 */
using Fdt.Dtm;
using System;
using System.Runtime.Serialization;

namespace PointCommunication.Dtm.Infrastructure.Messages
{
    [DataContract]
    public sealed class ConnectResponseMessage : DtmResponseMessage
    {
        public ConnectResponseMessage(int connectionCount, bool errorOccured = false, string errorMessage = null, Guid communicationReference = default(Guid))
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
