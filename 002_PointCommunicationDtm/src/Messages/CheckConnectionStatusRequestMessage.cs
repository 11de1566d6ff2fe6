namespace PointCommunication.Dtm.Messages
{
    using Fdt.Dtm;
    using System.Runtime.Serialization;

    /// <summary>
    /// Asks the DTM whether the serial port is currently connected.
    /// </summary>
    [DataContract]
    public class CheckConnectionStatusRequestMessage : DtmRequestMessage
    {
    }
}
