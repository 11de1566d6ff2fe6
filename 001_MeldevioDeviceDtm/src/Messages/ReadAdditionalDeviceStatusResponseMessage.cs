/*
 * Response with the base class's success flag and an AdditionalDeviceStatus payload set after
 * construction, which stays null unless assigned.
 */
using System.Runtime.Serialization;

using Fdt.Dtm;

namespace Meldevio.Device.Dtm.Messages
{
    /// <summary>
    /// Read Additional Device Status Response
    /// </summary>
    [DataContract]
    public class ReadAdditionalDeviceStatusResponseMessage : DtmResponseMessageWithSuccessStatus
    {
        [DataMember]
        public AdditionalDeviceStatus AdditionalDeviceStatus { get; set; }

        public ReadAdditionalDeviceStatusResponseMessage(bool isSuccessful) : base(isSuccessful)
        {
        }
    }
}
