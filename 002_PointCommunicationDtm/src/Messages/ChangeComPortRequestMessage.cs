/*
 * Carries a UI request to change the COM port. Null or empty names are rejected when the message
 * is built. DeviceModel stores the name on the controller.
 */
namespace PointCommunication.Dtm.Messages
{
    using System;
    using System.Runtime.Serialization;

    using Fdt.Dtm;

    [DataContract]
    public class ChangeComPortRequestMessage : DtmRequestMessage
    {
        [DataMember]
        public string NewComPort { get; private set; }

        public ChangeComPortRequestMessage(string newComPort)
        {
            if (string.IsNullOrEmpty(newComPort))
            {
                throw new ArgumentException("Имя COM порта не может быть пустым", "newComPort");
            }

            NewComPort = newComPort;
        }
    }
}
