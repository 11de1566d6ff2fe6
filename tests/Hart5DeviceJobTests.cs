/*
 * Runs the device jobs whose HART 5 encoding differs from HART 7 against a PhE01 device, sending
 * request messages through the chain and checking the typed responses. One Hart5Device fixture
 * serves every test in the class, so what one test writes to the device carries over to the next,
 * and the scale test clears its adjustment for that reason. The last test also takes the device
 * offline and back online.
 */
using System.Linq;
using Fdt.Dtm.Functions;
using Fdt.Dtm.Network.Hart;
using Meldevio.Device.Dtm;
using Meldevio.Device.Dtm.Infrastructure.Messages;
using Meldevio.Device.Dtm.Messages;
using Shared.Enums;
using Shared.Messages;
using Xunit;

namespace DtmSuite.Tests
{
    /// <summary>
    /// The device jobs whose HART 5 layout (PhE01) differs from HART 7.
    /// </summary>
    public class Hart5DeviceJobTests(Hart5Device chain) : IClassFixture<Hart5Device>
    {
        [Fact]
        public void Reads_and_writes_the_sensor_type_alone()
        {
            // The device first reports a Pt100 sensor; a HART 5 write carries only the sensor
            // type, and the read afterwards shows the new type stored.
            Assert.Equal(SensorType.Pt100, chain.Send<ReadSensorSettingsResponseMessage>(new ReadSensorSettingsRequestMessage()).SensorSettings.SensorType);

            var written = chain.Send<WriteSensorSettingsResponseMessage>(new WriteSensorSettingsRequestMessage(new SensorSettings { SensorType = SensorType.Ni100 })).NewSensorSettings;

            Assert.Equal(SensorType.Ni100, written.SensorType);
            Assert.Equal(SensorType.Ni100, chain.Send<ReadSensorSettingsResponseMessage>(new ReadSensorSettingsRequestMessage()).SensorSettings.SensorType);
        }

        [Fact]
        public void Adjusts_the_scale_from_the_raw_value_without_a_leading_byte()
        {
            var raw = chain.Send<ReadRawPvResponseMessage>(new ReadRawPvRequestMessage()).RawPvValue;

            // Scale adjustment maps the raw reading onto twice its value; the expected PV of 43 is
            // a raw 21.5 doubled.
            Assert.True(chain.Send<AdjustMeasurementResponseMessage>(new AdjustMeasurementRequestMessage(MeasurementsAdjustmentType.Scale, raw, 2 * raw)).IsSuccessful);

            Assert.Equal(43f, chain.Send<ReadMeasureResponseMessage>(new ReadMeasureRequestMessage()).Measure.PVValue);
            // Clears the adjustment so later tests on the shared fixture read the unscaled value.
            chain.Send<ResetMeasurmentsAdjustmentResponseMessage>(new ResetMeasurmentsAdjustmentRequestMessage());
        }

        [Fact]
        public void Writes_kvd_parameters_without_the_leading_byte()
        {
            var written = new KvdFunctionParameters { SensorCalculationType = SensorCalculationType.KVD };
            (written.KvdCoefficientA.Value, written.KvdCoefficientB.Value, written.KvdCoefficientR0.Value) = (0.5, 0.25, 1000);

            // Only the read-back is asserted; it shows the HART 5 layout kept all three
            // coefficients.
            chain.Send<WriteKvdFunctionParametersResponseMessage>(new WriteKvdFunctionParametersRequestMessage(written));
            var read = chain.Send<ReadKvdFunctionParametersResponseMessage>(new ReadKvdFunctionParametersRequestMessage()).KvdFunctionParameters;

            Assert.Equal((0.5, 0.25, 1000.0), (read.KvdCoefficientA.Value, read.KvdCoefficientB.Value, read.KvdCoefficientR0.Value));
        }

        [Fact]
        public void Writes_alarm_settings_without_a_high_current()
        {
            var settings = chain.Send<ReadAlarmLevelSettingsResponseMessage>(new ReadAlarmLevelSettingsRequestMessage()).AlarmLevelSettings;
            settings.AlarmLevel = AlarmLevel.Enabled;

            Assert.True(chain.Send<WriteAlarmLevelSettingsResponseMessage>(new WriteAlarmLevelSettingsRequestMessage(settings)).IsSuccessful);

            Assert.Equal(AlarmLevel.Enabled, chain.Send<ReadAlarmLevelSettingsResponseMessage>(new ReadAlarmLevelSettingsRequestMessage()).AlarmLevelSettings.AlarmLevel);
        }

        [Fact]
        public void A_new_polling_address_is_used_at_the_next_connect()
        {
            Assert.Equal(HartNetworkData.PollingAddressRangeSelection.Address0To15, chain.Send<GetPollingAddressRangeResponseMessage>(new GetPollingAddressRangeRequestMessage()).AddressRange);
            Assert.Equal(3, chain.Send<WritePollingAddressResponseMessage>(new WritePollingAddressRequestMessage(3)).NewPollingAddress);
            // Besides writing the address to the device, the DTM is told the new address for its
            // next connection.
            chain.Send<ChangeDeviceAddressResponseMessage>(new ChangeDeviceAddressRequestMessage(3));

            chain.Frame.GoOffline(chain.Device);
            // Going offline reports disconnection in progress to the window as true and then
            // false, in that order.
            Assert.Equal(new[] { true, false }, chain.Window.Events.OfType<IsDisconnectionInProgressMessage>().Select(e => e.IsDisconnectionInProgress));
            // Offline, function 2 is enabled, whereas the HART 7 tests find it disabled while
            // connected.
            Assert.True(chain.Device.PublishedFunctions.FunctionItems.Cast<UiFunction>().Single(function => function.FunctionId == 2).Enabled);
            chain.Frame.GoOnline(chain.Device);

            Assert.True(chain.Send<CheckIsConnectedResponseMessage>(new CheckIsConnectedRequestMessage()).IsConnected);
            // Reconnecting at the new address still finds the PhE01 device.
            Assert.Equal(DeviceId.PhE01, chain.Send<ReadDeviceInfoResponseMessage>(new ReadDeviceInfoRequestMessage()).DeviceInfo.DeviceId);
        }
    }
}
