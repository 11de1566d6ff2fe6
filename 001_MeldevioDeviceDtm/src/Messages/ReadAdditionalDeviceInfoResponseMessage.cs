/*
 * Response with the base class's success flag and an AdditionalDeviceInfo payload set after
 * construction, which stays null unless assigned.
 */
using System.Runtime.Serialization;

using Fdt.Dtm;

namespace Meldevio.Device.Dtm.Messages
{
    /// <summary>
    /// Read Additional Device Information Response
    /// </summary>
    [DataContract]
    public class ReadAdditionalDeviceInfoResponseMessage : DtmResponseMessageWithSuccessStatus
    {
        [DataMember]
        public AdditionalDeviceInfo AdditionalDeviceInfo { get; set; }

        public ReadAdditionalDeviceInfoResponseMessage(bool isSuccessful) : base(isSuccessful)
        {
        }
    }
}
