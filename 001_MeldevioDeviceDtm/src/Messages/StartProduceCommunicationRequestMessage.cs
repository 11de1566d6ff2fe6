/*
 * Request message that starts produced communication, carrying packet count and size, two delays,
 * and switches for waiting on packet requests, stopping on a communication error and caching
 * notifications.
 */
namespace Meldevio.Device.Dtm.Messages;

using System.Runtime.Serialization;
using Fdt.Dtm;

[DataContract]
public sealed class StartProduceCommunicationRequestMessage : DtmRequestMessage
{
  public StartProduceCommunicationRequestMessage(int packetCount,
      int packetSize,
      int requestDelay,
      int packetDelay,
      bool waitPacketRequests,
      bool stopProduceRequestsOnCommunicationError,
      bool cacheNotifications)
  {
    // Each argument is copied unchanged; no range checks are made, so zero or negative counts and
    // delays pass through.
    PacketCount = packetCount;
    PacketSize = packetSize;
    RequestDelay = requestDelay;
    PacketDelay = packetDelay;
    WaitPacketRequests = waitPacketRequests;
    StopProduceRequestsOnCommunicationError = stopProduceRequestsOnCommunicationError;
    CacheNotifications = cacheNotifications;
  }

  [DataMember]
  public int PacketCount { get; private set; }

  [DataMember]
  public int PacketSize { get; private set; }

  /// <summary>
  /// RequestDelay and CacheNotifications have public setters and can change after construction; the
  /// other members cannot.
  /// </summary>
  [DataMember]
  public int RequestDelay { get; set; }

  [DataMember]
  public int PacketDelay { get; private set; }

  [DataMember]
  public bool WaitPacketRequests { get; private set; }

  [DataMember]
  public bool StopProduceRequestsOnCommunicationError { get; private set; }

  [DataMember]
  public bool CacheNotifications { get; set; }
}
