/*
 * Reply reporting whether write protection is on; IsWriteProtectionEnabled defaults to false, so a
 * reply whose sender never sets it reads as unprotected.
 */
using System.Runtime.Serialization;
using System.Security.Permissions;
using Shared.Messages;

namespace Meldevio.Device.Dtm.Messages
{
    [DataContract]
    public class ReadWriteProtectionResponseMessage : DtmResponseMessageWithSuccessStatus //Ответ состояния аппаратной защиты от записи
    {
        [DataMember]
        public bool IsWriteProtectionEnabled { get; set; }

        public ReadWriteProtectionResponseMessage(bool isSuccessful) : base(isSuccessful)
        {
        }
    }
}
