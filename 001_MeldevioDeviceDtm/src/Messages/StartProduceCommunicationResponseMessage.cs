namespace Meldevio.Device.Dtm.Messages;

using System.Runtime.Serialization;
using Fdt.Dtm;

/// <summary>
/// Empty acknowledgement that the load test was started.
/// </summary>
[DataContract]
public sealed class StartProduceCommunicationResponseMessage : DtmResponseMessage
{
}
