/*
 * Request payload for one cold-junction toggle: the constructor fixes Enable, and the private
 * setter keeps it from changing afterwards.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Fdt.Dtm;

namespace Meldevio.Device.Dtm.Messages
{
    [DataContract]
    public class ChangeColdJunctionStateRequestMessage : DtmRequestMessage//Запрос на включение/выключение холодного спая
    {
        /// <summary>
        /// DataContractSerializer can still set this private setter when it deserializes the
        /// message.
        /// </summary>
        [DataMember]
        public Boolean Enable { get; private set; }

        public ChangeColdJunctionStateRequestMessage(Boolean enable) : base()
        {
            this.Enable = enable;
        }
    }
}
