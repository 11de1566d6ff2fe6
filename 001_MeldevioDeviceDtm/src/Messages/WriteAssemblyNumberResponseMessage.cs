/*
 * Reply to an assembly number write; NewAssemblyNumber is a UInt32 that reads 0 unless the sender
 * sets it after construction.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Shared.Messages;

namespace Meldevio.Device.Dtm.Messages
{
    [DataContract]
    public class WriteAssemblyNumberResponseMessage : DtmResponseMessageWithSuccessStatus //Ответ записи заводского номера
    {
        [DataMember]
        public UInt32 NewAssemblyNumber { get; set; }

        public WriteAssemblyNumberResponseMessage(bool isSuccessful) : base(isSuccessful)
        {
        }
    }
}
