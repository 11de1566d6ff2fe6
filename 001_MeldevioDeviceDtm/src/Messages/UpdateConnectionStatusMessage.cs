/*
 * Event message reporting whether the connection is up, fixed at construction.
 */
namespace Meldevio.Device.Dtm.Messages;

using System.Runtime.Serialization;
using Fdt.Dtm;

[DataContract]
public sealed class UpdateConnectionStatusMessage(bool isConnected) : DtmEventMessage
{
  [DataMember]
  public bool IsConnected { get; private set; } = isConnected;
}
