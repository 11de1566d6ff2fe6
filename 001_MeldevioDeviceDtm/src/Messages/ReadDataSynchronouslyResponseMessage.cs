/*
 * Response message for a synchronous data read; it declares no data members.
 */
namespace Meldevio.Device.Dtm.Messages;

using System.Runtime.Serialization;
using Fdt.Dtm;

[DataContract]
public sealed class ReadDataSynchronouslyResponseMessage : DtmResponseMessage
{
}
