using System;
using System.Linq;
using Fdt;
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
    /// The device jobs of a HART 7 model (PhE03) through 001, 002's serial port and the stand-in.
    /// </summary>
    public class Hart7DeviceJobTests(Hart7Device chain) : IClassFixture<Hart7Device>
    {
        private Measure ReadMeasure() => chain.Send<ReadMeasureResponseMessage>(new ReadMeasureRequestMessage()).Measure;

        [Fact]
        public void Connect_identifies_the_device_and_tells_the_ui()
        {
            // The fixture has already connected, so the check succeeds and function 2 is disabled
            // while online.
            Assert.True(chain.Send<CheckIsConnectedResponseMessage>(new CheckIsConnectedRequestMessage()).IsConnected);
            Assert.False(chain.Device.PublishedFunctions.FunctionItems.Cast<UiFunction>().Single(function => function.FunctionId == 2).Enabled);
            Assert.Contains(chain.Window.Events, e => e is UpdateConnectionStatusMessage { IsConnected: true });
            // LastMessages collects the texts the DTM showed; the connect must have shown this
            // progress text and sent a device status update to the window.
            Assert.Contains("Проверка устройства...", chain.LastMessages);
            Assert.Contains(chain.Window.Events, e => e is UpdateDeviceStatusMessage);
        }

        [Fact]
        public void Reads_the_device_info()
        {
            var info = chain.Send<ReadDeviceInfoResponseMessage>(new ReadDeviceInfoRequestMessage()).DeviceInfo;

            Assert.Equal((DeviceId.PhE03, 7, 0x1234, 2, true), (info.DeviceId, info.HartVersion, info.Uid, info.SoftwareVersion, info.CanChangeSensor));
        }

        [Fact]
        public void Writes_the_additional_info_that_is_read_back()
        {
            var written = new AdditionalDeviceInfo { Tag = "TT-101", Description = "REACTOR 2", Note = "CHECKED", Date = new DateTime(2024, 5, 17) };

            Assert.True(chain.Send<WriteAdditionalDeviceInfoResponseMessage>(new WriteAdditionalDeviceInfoRequestMessage(written)).IsSuccessful);
            var read = chain.Send<ReadAdditionalDeviceInfoResponseMessage>(new ReadAdditionalDeviceInfoRequestMessage()).AdditionalDeviceInfo;

            // Text fields are trimmed before comparing, so trailing fill in the read-back does not
            // matter; the date must come back exactly.
            Assert.Equal(("TT-101", "REACTOR 2", "CHECKED", new DateTime(2024, 5, 17)), (read.Tag.Trim(), read.Description.Trim(), read.Note.Trim(), read.Date));
        }

        [Fact]
        public void Reads_the_measured_value_with_its_range_and_current()
        {
            var measure = ReadMeasure();

            // A PV of 21.5 equal to its percent fits a 0 to 100 range; the current is 4 plus 16
            // times 0.215, giving 7.44 on the 4 to 20 mA span, and the sensor limits are -200 to
            // 850.
            Assert.Equal((21.5f, 21.5f, 4 + 16 * 0.215f, -200f, 850f), (measure.PVValue, measure.Percent, measure.SourceValue, measure.SensorMin, measure.SensorMax));
        }

        [Fact]
        public void Writes_measure_settings_within_the_sensor_limits_and_refuses_others_before_sending()
        {
            var settings = chain.Send<ReadMeasureSettingsResponseMessage>(new ReadMeasureSettingsRequestMessage()).MeasureSettings;
            settings.PvLowerValueInput.Value = -300;
            // -300 lies below the sensor minimum of -200, so the write reports failure and the
            // HART 14 range-minimum error appears among the messages.
            Assert.False(chain.Send<WriteMeasureSettingsResponseMessage>(new WriteMeasureSettingsRequestMessage(settings)).IsSuccessful);
            Assert.Contains("Команда HART 14. Ошибка. Минимум диапазона не может быть меньше минимума сенсора.", chain.LastMessages);

            settings.PvLowerValueInput.Value = -50;
            settings.PvUpperValueInput.Value = 150;
            settings.PvDempferInput.Value = 2;
            Assert.True(chain.Send<WriteMeasureSettingsResponseMessage>(new WriteMeasureSettingsRequestMessage(settings)).IsSuccessful);
            var read = chain.Send<ReadMeasureSettingsResponseMessage>(new ReadMeasureSettingsRequestMessage()).MeasureSettings;

            Assert.Equal((-50f, 150f, 2f), (read.PvLowerValueInput.Value, read.PvUpperValueInput.Value, read.PvDempferInput.Value));
            // Restores the 0 to 100 range that other tests on the shared fixture rely on for a
            // percent equal to the PV.
            settings.PvLowerValueInput.Value = 0;
            settings.PvUpperValueInput.Value = 100;
            chain.Send<WriteMeasureSettingsResponseMessage>(new WriteMeasureSettingsRequestMessage(settings));
        }

        [Fact]
        public void Switches_the_cold_junction_compensation_and_reboot_switches_it_on_again()
        {
            // Disabling compensation is confirmed by the change response, a separate read and the
            // thermocouple flag in the additional status.
            Assert.False(chain.Send<ChangeColdJunctionStateResponseMessage>(new ChangeColdJunctionStateRequestMessage(false)).IsColdJunctionEnabled);
            Assert.False(chain.Send<ReadColdJunctionStateResponseMessage>(new ReadColdJunctionStateRequestMessage()).IsColdJunctionEnabled);
            Assert.True(chain.Send<ReadAdditionalDeviceStatusResponseMessage>(new ReadAdditionalDeviceStatusRequestMessage()).AdditionalDeviceStatus.ThermopairColdJunctionDisabled);

            // Rebooting switches compensation back on, so the test needs no cleanup of its own.
            Assert.True(chain.Send<RebootDeviceResponseMessage>(new RebootDeviceRequestMessage()).IsSuccessful);

            Assert.True(chain.Send<ReadColdJunctionStateResponseMessage>(new ReadColdJunctionStateRequestMessage()).IsColdJunctionEnabled);
        }

        [Fact]
        public void Writes_sensor_type_and_connection_scheme()
        {
            // The math type is sent too, but only type, connection scheme and the
            // changeable-sensor flag are checked on read-back.
            var written = new SensorSettings { SensorType = SensorType.Pt500, SensorConnectionScheme = SensorConnectionScheme.TR4, SensorMathType = SensorMathType.Avg };

            Assert.True(chain.Send<WriteSensorSettingsResponseMessage>(new WriteSensorSettingsRequestMessage(written)).IsSuccessful);
            var read = chain.Send<ReadSensorSettingsResponseMessage>(new ReadSensorSettingsRequestMessage()).SensorSettings;

            Assert.Equal((SensorType.Pt500, SensorConnectionScheme.TR4, true), (read.SensorType, read.SensorConnectionScheme, read.CanChangeSensor));
        }

        [Fact]
        public void Fixes_the_loop_current_until_it_is_released()
        {
            // Fixing the loop at 12 echoes 12, and the measure's current follows it.
            Assert.Equal(12f, chain.Send<SetCurrentLoopValueResponseMessage>(new SetCurrentLoopValueRequestMessage(12f)).NewCurrentLoopValue);
            Assert.Equal(12f, ReadMeasure().SourceValue);

            // A value of 0 releases the fixed current, so the measure no longer reports 12.
            chain.Send<SetCurrentLoopValueResponseMessage>(new SetCurrentLoopValueRequestMessage(0f));
            Assert.NotEqual(12f, ReadMeasure().SourceValue);
        }

        [Fact]
        public void Writes_alarm_settings_with_high_current_and_malfunction_flag()
        {
            var settings = chain.Send<ReadAlarmLevelSettingsResponseMessage>(new ReadAlarmLevelSettingsRequestMessage()).AlarmLevelSettings;
            settings.AlarmLevel = AlarmLevel.Enabled;
            settings.SetErrorIfSensorMalfunction = true;
            // The high alarm current belongs to the HART 7 settings; the read-back also reports
            // software version 2 or later, matching the device info.
            settings.HighAlarmCurrentInput.Value = 22.5f;

            Assert.True(chain.Send<WriteAlarmLevelSettingsResponseMessage>(new WriteAlarmLevelSettingsRequestMessage(settings)).IsSuccessful);
            var read = chain.Send<ReadAlarmLevelSettingsResponseMessage>(new ReadAlarmLevelSettingsRequestMessage()).AlarmLevelSettings;

            Assert.Equal((AlarmLevel.Enabled, true, 22.5f, true), (read.AlarmLevel, read.SetErrorIfSensorMalfunction, read.HighAlarmCurrentInput.Value, read.IsSoftwareGreaterOrEqual2));
        }

        [Fact]
        public void Writes_the_low_24_bits_of_the_assembly_number()
        {
            // Only the low 24 bits survive: 0x7F123456 masked to three bytes drops 0x7F and leaves
            // 0x123456.
            Assert.Equal(0x123456u, chain.Send<WriteAssemblyNumberResponseMessage>(new WriteAssemblyNumberRequestMessage(0x7F123456)).NewAssemblyNumber);
        }

        [Fact]
        public void Peak_detector_follows_the_value_until_it_is_reset()
        {
            // Simulating 80 and then ending the simulation leaves 80 as the highest value the peak
            // detector has seen.
            chain.Send<SetPvSimulationValueResponseMessage>(new SetPvSimulationValueRequestMessage(true, 80f));
            chain.Send<SetPvSimulationValueResponseMessage>(new SetPvSimulationValueRequestMessage(false, 0f));
            Assert.Equal(80f, chain.Send<ReadPeakDetectorResponseMessage>(new ReadPeakDetectorRequestMessage()).PeakDetectorStatus.PvUserMax);

            // Reset sets the user minimum and maximum to the present PV of 21.5, while the factory
            // maximum keeps 80.
            var reset = chain.Send<ResetPeakDetectorResponseMessage>(new ResetPeakDetectorRequestMessage()).PeakDetectorStatus;

            Assert.Equal((21.5f, 21.5f, 80f), (reset.PvUserMin, reset.PvUserMax, reset.PvFactoryMax));
        }

        [Fact]
        public void Simulates_the_measured_value()
        {
            var simulation = chain.Send<SetPvSimulationValueResponseMessage>(new SetPvSimulationValueRequestMessage(true, 55.5f)).PvSimulation;
            Assert.Equal((true, 55.5f), (simulation.SimulationActive, simulation.PvValueInput.Value));
            Assert.Equal(55.5f, ReadMeasure().PVValue);

            // Ending the simulation brings back the real PV of 21.5.
            chain.Send<SetPvSimulationValueResponseMessage>(new SetPvSimulationValueRequestMessage(false, 0f));
            Assert.Equal(21.5f, ReadMeasure().PVValue);
        }

        [Fact]
        public void Adjusts_the_zero_from_the_raw_value_and_resets_the_adjustment()
        {
            var raw = chain.Send<ReadRawPvResponseMessage>(new ReadRawPvRequestMessage()).RawPvValue;
            Assert.Equal(21.5f, raw);

            // Zero adjustment makes the raw 21.5 read as 25.
            Assert.True(chain.Send<AdjustMeasurementResponseMessage>(new AdjustMeasurementRequestMessage(MeasurementsAdjustmentType.Zero, raw, 25f)).IsSuccessful);
            Assert.Equal(25f, ReadMeasure().PVValue);

            Assert.True(chain.Send<ResetMeasurmentsAdjustmentResponseMessage>(new ResetMeasurmentsAdjustmentRequestMessage()).IsSuccessful);
            Assert.Equal(21.5f, ReadMeasure().PVValue);
        }

        [Fact]
        public void Password_protects_against_writes_and_only_the_same_password_unlocks()
        {
            // Writing password 777 switches write protection on, seen in the response, a separate
            // read and the additional status flag.
            Assert.True(chain.Send<WritePasswordResponseMessage>(new WritePasswordRequestMessage(777)).IsWriteProtectionEnabled);
            Assert.True(chain.Send<ReadWriteProtectionResponseMessage>(new ReadWriteProtectionRequestMessage()).IsWriteProtectionEnabled);
            Assert.True(chain.Send<ReadAdditionalDeviceStatusResponseMessage>(new ReadAdditionalDeviceStatusRequestMessage()).AdditionalDeviceStatus.WriteProtectionEnabled);

            // While protected, a write such as the assembly number fails and the HART 19
            // protection error appears among the messages.
            Assert.False(chain.Send<WriteAssemblyNumberResponseMessage>(new WriteAssemblyNumberRequestMessage(5)).IsSuccessful);
            Assert.Contains("Команда HART 19. Ошибка. Устройство в режиме защиты от записи.", chain.LastMessages);
            // A different password does not unlock and is itself refused.
            Assert.False(chain.Send<WritePasswordResponseMessage>(new WritePasswordRequestMessage(1)).IsSuccessful);

            // Repeating 777 switches protection off again, leaving the shared device writable for
            // the other tests.
            Assert.False(chain.Send<WritePasswordResponseMessage>(new WritePasswordRequestMessage(777)).IsWriteProtectionEnabled);
            Assert.False(chain.Send<ReadWriteProtectionResponseMessage>(new ReadWriteProtectionRequestMessage()).IsWriteProtectionEnabled);
        }

        [Fact]
        public void Writes_kvd_parameters_after_the_leading_byte()
        {
            // On HART 7 the calculation type travels as a leading byte ahead of the coefficients,
            // so the read-back checks it along with them.
            var written = new KvdFunctionParameters { SensorCalculationType = SensorCalculationType.Poly };
            (written.KvdCoefficientA.Value, written.KvdCoefficientB.Value, written.KvdCoefficientR0.Value) = (1e-3, -2e-7, 50);

            Assert.True(chain.Send<WriteKvdFunctionParametersResponseMessage>(new WriteKvdFunctionParametersRequestMessage(written)).IsSuccessful);
            var read = chain.Send<ReadKvdFunctionParametersResponseMessage>(new ReadKvdFunctionParametersRequestMessage()).KvdFunctionParameters;

            Assert.Equal((SensorCalculationType.Poly, 1e-3, -2e-7, 50.0), (read.SensorCalculationType, read.KvdCoefficientA.Value, read.KvdCoefficientB.Value, read.KvdCoefficientR0.Value));
        }

        [Fact]
        public void Resets_the_device_to_factory_settings()
        {
            // Enabling the alarm first gives the reset something to undo; afterwards the alarm
            // level reads Disabled.
            var settings = chain.Send<ReadAlarmLevelSettingsResponseMessage>(new ReadAlarmLevelSettingsRequestMessage()).AlarmLevelSettings;
            settings.AlarmLevel = AlarmLevel.Enabled;
            chain.Send<WriteAlarmLevelSettingsResponseMessage>(new WriteAlarmLevelSettingsRequestMessage(settings));

            Assert.True(chain.Send<ResetDeviceToFactoryResponseMessage>(new ResetDeviceToFactoryRequestMessage()).IsSuccessful);

            Assert.Equal(AlarmLevel.Disabled, chain.Send<ReadAlarmLevelSettingsResponseMessage>(new ReadAlarmLevelSettingsRequestMessage()).AlarmLevelSettings.AlarmLevel);
        }

        [Fact]
        public void Tells_the_polling_address_range_of_hart_7()
        {
            // HART 7 offers polling addresses 0 to 63, where the HART 5 device offers 0 to 15.
            Assert.Equal(HartNetworkData.PollingAddressRangeSelection.Address0To63, chain.Send<GetPollingAddressRangeResponseMessage>(new GetPollingAddressRangeRequestMessage()).AddressRange);
        }

        [Fact]
        public void An_unknown_request_is_refused()
        {
            // A request type of the communication DTM is not one the device window handles, so
            // Send throws ArgumentException.
            Assert.Throws<ArgumentException>(() => chain.Window.Send(new PointCommunication.Dtm.Messages.CheckConnectionStatusRequestMessage()));
        }

        [Fact]
        public void Static_function_48_reports_no_error_until_the_device_reports_status()
        {
            // The provider is built for the fixture's communication DTM, and Run returns the
            // single result parameter of function 48.
            var provider = chain.Frame.CreateStaticFunctionProvider(typeof(DeviceModel).Assembly, chain.Communication);
            string Run() => provider.EndExecute(provider.BeginExecute(48, new FdtList<FunctionArgument>(), (progress, state) => { }, null, null)).ResultParameters.Single().Value;

            Assert.Equal("NoError", Run());
            // Switching compensation off makes the device report status, after which function 48
            // yields CommunicationError.
            chain.Send<ChangeColdJunctionStateResponseMessage>(new ChangeColdJunctionStateRequestMessage(false));
            try
            {
                Assert.Equal("CommunicationError", Run());
            }
            finally
            {
                // Compensation goes back on even if the assertion fails, so the shared device does
                // not stay with it off.
                chain.Send<ChangeColdJunctionStateResponseMessage>(new ChangeColdJunctionStateRequestMessage(true));
            }
        }
    }
}
