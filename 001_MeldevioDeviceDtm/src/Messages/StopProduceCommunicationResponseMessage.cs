/*
 * Response message for stopping produced communication, with no data members.
 */
namespace Meldevio.Device.Dtm.Messages;

using System.Runtime.Serialization;
using Fdt.Dtm;

[DataContract]
public sealed class StopProduceCommunicationResponseMessage : DtmResponseMessage
{
}
