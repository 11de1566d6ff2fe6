/*
 * Event message carrying a log line from a simple upload simulation and whether that simulation
 * has finished.
 */
namespace Meldevio.Device.Dtm.Messages;

using System.Runtime.Serialization;
using Fdt.Dtm;

[DataContract]
public sealed class SimpleUploadSimulationEventMessage : DtmEventMessage
{
  /// <summary>
  /// SimulationFinished stays false with this constructor, so such messages report progress only.
  /// </summary>
  public SimpleUploadSimulationEventMessage(string logMessage) => LogMessage = logMessage;

  public SimpleUploadSimulationEventMessage(string logMessage, bool simulationFinished)
  {
    LogMessage = logMessage;
    SimulationFinished = simulationFinished;
  }

  [DataMember]
  public string LogMessage { get; private set; }

  [DataMember]
  public bool SimulationFinished { get; private set; }
}
