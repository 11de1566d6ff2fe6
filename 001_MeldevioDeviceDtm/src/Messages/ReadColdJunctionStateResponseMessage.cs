/*
 * Reply holding the cold-junction state alongside the success flag passed to the base;
 * IsColdJunctionEnabled stays false unless the sender sets it after construction.
 */
using System.Runtime.Serialization;
using System.Security.Permissions;
using Shared.Messages;

namespace Meldevio.Device.Dtm.Messages
{
    [DataContract]
    public class ReadColdJunctionStateResponseMessage : DtmResponseMessageWithSuccessStatus //Ответ состояния холодного спая
    {
        [DataMember]
        public bool IsColdJunctionEnabled { get; set; }

        public ReadColdJunctionStateResponseMessage(bool isSuccessful) : base(isSuccessful)
        {
        }
    }
}
