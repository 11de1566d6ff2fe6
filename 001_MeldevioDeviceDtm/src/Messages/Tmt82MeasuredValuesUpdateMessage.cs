/*
 * Event message carrying either two sensor values with their raw values and a device temperature,
 * or a communication error text.
 */
namespace Meldevio.Device.Dtm.Messages;

using System.Runtime.Serialization;
using Fdt.Dtm;

[DataContract]
public sealed class Tmt82MeasuredValuesUpdateMessage : DtmEventMessage
{
  /// <summary>
  /// Sets the error flag and text and leaves all five floats at 0, so receivers must check
  /// CommunicationErrorOccurred before reading values.
  /// </summary>
  public Tmt82MeasuredValuesUpdateMessage(string error)
  {
    CommunicationErrorOccurred = true;
    ErrorText = error;
  }

  /// <summary>
  /// Here CommunicationErrorOccurred stays false and ErrorText stays null.
  /// </summary>
  public Tmt82MeasuredValuesUpdateMessage(float sensorValue1, float sensorRawValue1, float sensorValue2, float sensorRawValue2, float deviceTempValue)
  {
    SensorValue1 = sensorValue1;
    SensorRawValue1 = sensorRawValue1;
    SensorValue2 = sensorValue2;
    SensorRawValue2 = sensorRawValue2;
    DeviceTempValue = deviceTempValue;
  }

  [DataMember]
  public float SensorValue1 { get; private set; }

  [DataMember]
  public float SensorRawValue1 { get; private set; }

  [DataMember]
  public float SensorValue2 { get; private set; }

  [DataMember]
  public float SensorRawValue2 { get; private set; }

  [DataMember]
  public float DeviceTempValue { get; private set; }

  [DataMember]
  public bool CommunicationErrorOccurred { get; private set; }

  [DataMember]
  public string? ErrorText { get; private set; }
}
