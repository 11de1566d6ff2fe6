/*
 * Response with a success flag and the raw primary variable as a float, which reads 0 until set.
 */
using System.Runtime.Serialization;
using Fdt.Dtm;

namespace Meldevio.Device.Dtm.Messages
{
    /// <summary>
    /// Read the raw primary variable Response
    /// </summary>
    [DataContract]
   public class ReadRawPvResponseMessage:DtmResponseMessageWithSuccessStatus
    {
        [DataMember]
       public float RawPvValue { get; set; }

       public ReadRawPvResponseMessage(bool isSuccessful) : base(isSuccessful)
        {
        }
    }
}
