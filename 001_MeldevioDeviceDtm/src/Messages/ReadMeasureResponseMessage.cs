/*
 * Response with a success flag and a Measure payload that has a public setter and stays null until
 * assigned.
 */
using System.Runtime.Serialization;
using Fdt.Dtm;

namespace Meldevio.Device.Dtm.Messages
{
    /// <summary>
    /// Read all Measures Response 
    /// </summary>
    [DataContract]
    public class ReadMeasureResponseMessage : DtmResponseMessageWithSuccessStatus
    {
        [DataMember]
        public Measure Measure { get; set; }

        public ReadMeasureResponseMessage(bool isSuccessful)
            : base(isSuccessful)
        {
        }
    }
}
