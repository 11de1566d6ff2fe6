/*
 * Request carrying a UInt32 assembly number to write; any value from 0 to 4294967295 is accepted
 * without checks.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Fdt.Dtm;

namespace Meldevio.Device.Dtm.Messages
{
    [DataContract]
    public class WriteAssemblyNumberRequestMessage : DtmRequestMessage //Запрос записи заводского номера
    {
        /// <summary>
        /// Set once in the constructor and serialized through the private setter.
        /// </summary>
        [DataMember]
        public UInt32 AssemblyNumber { get; private set; }

        public WriteAssemblyNumberRequestMessage(UInt32 assemblyNumber) : base()
        {
            this.AssemblyNumber = assemblyNumber;
        }
    }
}
