/*
 * Request message for a simple upload simulation, with no data members.
 */
namespace Meldevio.Device.Dtm.Messages;

using System.Runtime.Serialization;
using Fdt.Dtm;

[DataContract]
public sealed class SimpleUploadSimulationRequestMessage : DtmRequestMessage
{
}
