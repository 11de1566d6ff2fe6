/*
 * Response message with a success flag for setting a PV simulation value.
 */
namespace Meldevio.Device.Dtm.Messages;

using System.Runtime.Serialization;
using Fdt.Dtm;
using Infrastructure;

[DataContract]
public class SetPvSimulationValueResponseMessage : DtmResponseMessageWithSuccessStatus
{
  public SetPvSimulationValueResponseMessage(bool isSuccessful) : base(isSuccessful)
  {
  }

  /// <summary>
  /// The constructor does not fill this; it is set afterwards.
  /// </summary>
  [DataMember]
  public PvSimulation PvSimulation { get; set; }
}
