/*
 * Reply to a cold-junction toggle: the success flag goes to the base constructor, and the
 * resulting junction state travels separately in IsColdJunctionEnabled.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Shared.Messages;

namespace Meldevio.Device.Dtm.Messages
{
    [DataContract]
    public class ChangeColdJunctionStateResponseMessage : DtmResponseMessageWithSuccessStatus// Ответное сообщение на запрос включение/выключения холодного спая
    {
        /// <summary>
        /// Reads false unless the sender sets it after construction.
        /// </summary>
        [DataMember]
        public Boolean IsColdJunctionEnabled { get; set; }

        public ChangeColdJunctionStateResponseMessage(Boolean isSuccessful) : base(isSuccessful)
        {
        }
    }
}
