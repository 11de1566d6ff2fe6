/*
 * Event message carrying the result of a synchronous data read: either a command number with its
 * response bytes, or an error text.
 */
namespace Meldevio.Device.Dtm.Messages;

using System.Runtime.Serialization;
using Fdt.Dtm;

[DataContract]
public sealed class ReadDataSynchronouslyEventMessage : DtmEventMessage
{
  public ReadDataSynchronouslyEventMessage(int commandNumber, byte[] responseBytes)
  {
    CommandNumber = commandNumber;
    Bytes = responseBytes;
  }

  /// <summary>
  /// With this constructor CommandNumber stays 0 and Bytes stays null.
  /// </summary>
  public ReadDataSynchronouslyEventMessage(string errorMessage) => ErrorMessage = errorMessage;

  [DataMember]
  public int CommandNumber { get; private set; }

  [DataMember]
  public byte[] Bytes { get; private set; }

  [DataMember]
  public string ErrorMessage { get; private set; }
}
