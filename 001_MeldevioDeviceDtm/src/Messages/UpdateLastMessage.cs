/*
 * Event message carrying the latest message text and whether it is an error.
 */
namespace Meldevio.Device.Dtm.Messages;

using System;
using System.Runtime.Serialization;
using Fdt.Dtm;

[DataContract]
public class UpdateLastMessage : DtmEventMessage
{
  public UpdateLastMessage(string lastMessage, bool isError)
  {
    // Null or empty text throws ArgumentException, so a message built here always has non-empty
    // text.
    if (string.IsNullOrEmpty(lastMessage))
      throw new ArgumentException("Строка была пустой или имела неопределенное значение.");

    LastMessage = lastMessage;
    IsError = isError;
  }

  [DataMember]
  public string LastMessage { get; private set; }

  [DataMember]
  public bool IsError { get; private set; }
}
