/*
 * Parameterless request for a measurement reading that carries no data of its own.
 */
using System.Runtime.Serialization;
using Fdt.Dtm;

namespace Meldevio.Device.Dtm.Messages
{
    /// <summary>
    /// Read all Measures
    /// </summary>
    [DataContract]
    public class ReadMeasureRequestMessage : DtmRequestMessage
    {
        public ReadMeasureRequestMessage()
        {
        }
    }
}
