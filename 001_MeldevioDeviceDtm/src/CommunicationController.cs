/*
 * Drives a HART field device from an FDT device DTM: each public method builds one or more HART
 * transaction requests, sends them through SendRequestAndProcessResponse from
 * DeviceCommunicationControllerBase, decodes fixed byte offsets of each reply into a settings
 * object, and wraps the outcome in a response message whose success flag is the AND of every
 * exchange it made. CheckDeviceType has to run before the others, because it reads command 0 at
 * the base DeviceAddress, rejects unsupported devices, records _deviceId and builds the long
 * address in _deviceAddressInternal that every later request targets. Many methods then branch on
 * _deviceId, because PhE01 and PhE02 use different command numbers, payloads or reply layouts from
 * PhE03, PhE04 and Pi002. Multi-byte values are sent by reversing BitConverter output, which on a
 * little-endian host puts the most-significant byte first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Fdt;
using Fdt.Communication.Hart;
using Fdt.Dtm;
using Fdt.Dtm.Network.Hart;
using Meldevio.Device.Dtm.ParametersViewModel;
using Meldevio.Device.Dtm.Messages;
using Shared;
using Shared.Enums;
using Shared.Infrastructure;
using Shared.Messages;
using Shared.ParametersViewModels;

namespace Meldevio.Device.Dtm
{
    /// <summary>
    /// Results are gathered in locals that the reply handlers capture and are read right after
    /// SendRequestAndProcessResponse returns, so every method relies on the handler having finished
    /// by the time that call returns.
    /// </summary>
    public class CommunicationController : DeviceCommunicationControllerBase
    {
        /// <summary>
        /// Same object as the base device model, held as DeviceModel so that FunctionByIdDictionary
        /// and UpdateFunctions can be reached without casting on each use.
        /// </summary>
        private readonly DeviceModel _deviceModelInternal;
        /// <summary>
        /// Model identity set by CheckDeviceId during the device check and read by every per-model
        /// switch below, so those methods only take the intended branch once a device check has
        /// decoded the model.
        /// </summary>
        private DeviceId _deviceId;

        public CommunicationController(DeviceModelBase deviceModel) : base(deviceModel)
        {
            // The cast throws InvalidCastException when the model passed in is not a DeviceModel,
            // so this controller can only be built for that model type.
            _deviceModelInternal = (DeviceModel)deviceModel;
        }

        /// <summary>
        /// Identifies the connected device from its command 0 reply and, if it is a supported model
        /// matching the DTM's active device type, stores its long address for all later requests.
        /// Unsupported devices make the reply handler throw. If SendRequestAndProcessResponse
        /// reports failure, the result is SupportsConfiguration rather than Supported.
        /// </summary>
        protected override DeviceTypeCheckResult CheckDeviceType()
        {
            // При проверке типа устройства недоступен клиент, поэтому его нужно заблокировать.
            _deviceModelInternal.FunctionByIdDictionary[2].Enabled = false;
            // UpdateFunctions follows every Enabled change in this class, so the new flag on
            // function 2 is applied before the device exchange begins.
            _deviceModelInternal.UpdateFunctions();

            // Чтение кода поддерживаемого протокола (0).
            var commandNumber = (byte)0;
            // The request goes to DeviceAddress from the base class with the preamble count raised
            // by 3, because _deviceAddressInternal is only built once this reply has been decoded.
            var request = new HartTransactionRequest(commandNumber)
            {
                CommunicationData = Methods.CreateCommunicationData(_preambuleCount + 3, _isPrimaryMaster, DeviceAddress, commandNumber)
            };

            // All identification happens inside the reply handler, and _deviceAddressInternal is
            // replaced only when the handler gets past every check without throwing.
            var success = SendRequestAndProcessResponse(
                request,
                response =>
                {
                    SendInfoMessage("Проверка устройства...", false);

                    // Byte 4 is the byte ReadDeviceInfo stores as HartVersion. It selects how the
                    // device type is formed: 7 packs manufacturer and type into 16 bits after an
                    // extended-type check, 5 uses the type byte alone after a manufacturer check,
                    // and any other value is rejected.
                    var hart = response.CommunicationData[4];
                    var manufacturer = response.CommunicationData[1];
                    var manuDeviceType = response.CommunicationData[2];

                    ushort deviceType = 0;
                    if (hart == 7)
                    {
                        // Bytes 17 and 18 form a big-endian 16-bit value that must be in the
                        // allowed list. For example, 0x12 and 0x34 give 0x1234, which would be
                        // rejected because it is not listed.
                        var expanded = (response.CommunicationData[17] << 8) + response.CommunicationData[18];
                        var availableDeviceTypes = new[] { 0x60B2 };
                        if (!availableDeviceTypes.Contains(expanded))
                        {
                            ThrowDeviceIsNotSupportedException();
                        }

                        // The manufacturer byte becomes the high byte and the device type byte the
                        // low byte, so manufacturer 0x12 with type 0x34 yields 0x1234, which
                        // CheckDeviceId then casts to DeviceId.
                        deviceType = manufacturer;
                        deviceType = (ushort)(deviceType << 8);
                        deviceType += manuDeviceType;
                    }
                    else if (hart == 5)
                    {
                        // Revision 5 replies are accepted only from the listed manufacturer byte,
                        // and the DeviceId comes from the type byte alone, so the same type byte
                        // maps to a different DeviceId under revision 5 than under revision 7.
                        var availableManufacturers = new byte[] {0xFD};
                        if (!availableManufacturers.Contains(manufacturer))
                        {
                            ThrowDeviceIsNotSupportedException();
                        }

                        deviceType = manuDeviceType;
                    }
                    else
                    {
                        ThrowDeviceIsNotSupportedException();
                    }

                    // Throws unless the decoded id is one of the known models paired with the
                    // DTM's active device type, and stores _deviceId as a side effect.
                    CheckDeviceId((DeviceId)deviceType);

                    // 9-й, 10-й и 11-й байты идентификатора Hart устройства.
                    var longAddress = (response.CommunicationData[9] << 16) + (response.CommunicationData[10] << 8) + response.CommunicationData[11];
                    // Bytes 9 to 11 are joined into a 24-bit value and split back into bytes:
                    // 0x01, 0x02, 0x03 give 0x010203, then Address3, Address4 and Address5 become
                    // 0x01, 0x02 and 0x03. With manufacturer and device type ahead of them, these
                    // make up the five address bytes.
                    var hartLongAddress = new HartLongAddress
                    {
                        Address1 = manufacturer,
                        Address2 = manuDeviceType,
                        Address3 = (byte)(longAddress >> 16),
                        Address4 = (byte)((longAddress >> 8) & 0xFF),
                        Address5 = (byte)(longAddress & 0xFF)
                    };

                    // Every later request passes this object to CreateCommunicationData, with
                    // custom addressing selected so that the long address just built is used.
                    _deviceAddressInternal = new HartDeviceAddress(0, "shortTag", "longTag", HartDeviceAddress.AddressingModeSelection.WithCustomAddress, hartLongAddress);
                });

            // Function 2 stays disabled after the check whether the device was accepted or not.
            // OnDisconnected is the only place in this class that turns it back on.
            _deviceModelInternal.FunctionByIdDictionary[2].Enabled = false;
            _deviceModelInternal.UpdateFunctions();

            if (!success)
            {
                // A transport failure does not throw here. It produces SupportsConfiguration,
                // while an unsupported device throws from inside the reply handler instead of
                // reaching this line.
                return DeviceTypeCheckResult.SupportsConfiguration;
            }

            return DeviceTypeCheckResult.Supported;
        }

        /// <summary>
        /// Undoes the lock set in CheckDeviceType by re-enabling function 2 once the connection
        /// drops, and applies the change through UpdateFunctions.
        /// </summary>
        protected override void OnDisconnected()
        {
            _deviceModelInternal.FunctionByIdDictionary[2].Enabled = true;
            _deviceModelInternal.UpdateFunctions();
        }

        protected override DtmEventMessage CreateUpdateConnectionStatusMessage(bool isConnected)
        {
            return new UpdateConnectionStatusMessage(isConnected);
        }

        protected override DtmEventMessage CreateUpdateLastMessage(string lastMessage, bool isError)
        {
            return new UpdateLastMessage(lastMessage, isError);
        }

        /// <summary>
        /// The raw status integer is split into named flags by CreateDeviceStatus before it is
        /// wrapped in the event message.
        /// </summary>
        protected override DtmEventMessage CreateUpdateDeviceStatusMessage(int deviceStatus)
        {
            return new UpdateDeviceStatusMessage(CreateDeviceStatus(deviceStatus));
        }

        /// <summary>
        /// Always throws FdtInvalidStateException, so callers never continue past it. The compiler
        /// cannot see this, which is why the switch cases in CheckDeviceId still end with break.
        /// </summary>
        private void ThrowDeviceIsNotSupportedException()
        {
            throw new FdtInvalidStateException("Устройство не поддерживается.");
        }

        /// <summary>
        /// Stores the id first, then requires each known model to be paired with one specific
        /// ActiveDeviceType GUID of the running DTM. A mismatch, or any id outside the five listed
        /// cases, throws. Because _deviceId is assigned before the check, it keeps the rejected
        /// value after a throw.
        /// </summary>
        private void CheckDeviceId(DeviceId deviceId)
        {
            _deviceId = deviceId;
            var dtmId = _deviceModel.DtmComponent.RuntimeInformation.ActiveDeviceType;
            switch (_deviceId)
            {
                case DeviceId.PhE01:
                    if (dtmId != new Guid("{C1C65FAA-882B-4F40-89C9-18106D210CAB}"))
                    {
                        ThrowDeviceIsNotSupportedException();
                    }
                    break;
                case DeviceId.PhE02:
                    if (dtmId != new Guid("{309668CB-9C41-4F34-A711-CE629B7D5795}"))
                    {
                        ThrowDeviceIsNotSupportedException();
                    }
                    break;
                case DeviceId.PhE03:
                    if (dtmId != new Guid("{7A5E446A-AF16-4FAB-B289-37337A0399C7}"))
                    {
                        ThrowDeviceIsNotSupportedException();
                    }
                    break;
                case DeviceId.PhE04:
                    if (dtmId != new Guid("{8EB0A71E-22C3-4F05-A8E3-7C5E49991E33}"))
                    {
                        ThrowDeviceIsNotSupportedException();
                    }
                    break;
                case DeviceId.Pi002:
                    if (dtmId != new Guid("{C487B88E-AD80-46C1-ABDF-220089A81DCE}"))
                    {
                        ThrowDeviceIsNotSupportedException();
                    }
                    break;
                // Any decoded id that is not one of the five cases above is rejected, so adding a
                // model means adding both a case here and branches in the per-model switches
                // below.
                default:
                    ThrowDeviceIsNotSupportedException();
                    break;
            }
        }

        /// <summary>
        /// Combines command 0 (identity and versions) and command 210 (checksums, sensor-change
        /// flag and body type) into one DeviceInfo. Both exchanges are attempted. If either fails,
        /// the response carries no DeviceInfo, even though part of it may already be filled.
        /// </summary>
        public ReadDeviceInfoResponseMessage ReadDeviceInfo()
        {
            var success = true;
            var deviceInfo = new ParametersViewModel.DeviceInfo();

            var commandNumber = (byte)0;
            var request = new HartTransactionRequest(commandNumber)
            {
                CommunicationData = Methods.CreateCommunicationData(_preambuleCount, _isPrimaryMaster, _deviceAddressInternal, commandNumber)
            };

            success &= SendRequestAndProcessResponse(
                request,
                response =>
                {
                    // 9-й, 10-й и 11-й байты идентификатора Hart устройства.
                    deviceInfo.Uid = (response.CommunicationData[9] << 16) + (response.CommunicationData[10] << 8) + response.CommunicationData[11];
                    // Offsets 6 and 7 of the command 0 reply hold the software and hardware
                    // versions, and offset 5 holds the device revision. ReadAlarmLevelSettings
                    // uses the same byte 6 for its version gate.
                    deviceInfo.SoftwareVersion = response.CommunicationData[6];
                    deviceInfo.HardwareVersion = response.CommunicationData[7];

                    deviceInfo.HartVersion = response.CommunicationData[4];
                    deviceInfo.DeviceRevision = response.CommunicationData[5];

                    // Mirrors CheckDeviceType for version 5, where only byte 2 is used. Every
                    // other version builds manufacturer << 8 | type, so bytes 0x12 and 0x34 give
                    // 0x1234.
                    if (deviceInfo.HartVersion == 5)
                    {
                        deviceInfo.DeviceId = (DeviceId)response.CommunicationData[2];
                    }
                    else
                    {
                        ushort devId = response.CommunicationData[1];
                        devId = (ushort)(devId << 8);
                        devId += response.CommunicationData[2];
                        deviceInfo.DeviceId = (DeviceId)devId;
                    }
                });

            commandNumber = 210;
            request = new HartTransactionRequest(commandNumber)
            {
                CommunicationData = Methods.CreateCommunicationData(_preambuleCount, _isPrimaryMaster, _deviceAddressInternal, commandNumber)
            };

            success &= SendRequestAndProcessResponse(
                request,
                response =>
                {
                    // Command 210 reply layout: 16-bit values from GetUshort at offsets 0 and 2, a
                    // flag at 5 that is true only for the exact value 1, and the body type at 6.
                    // Byte 4 is not read.
                    deviceInfo.SoftwareCrc = DeviceCommunicationControllerBase.GetUshort(response.CommunicationData, 0);
                    deviceInfo.MetrologicSoftwareCrc = DeviceCommunicationControllerBase.GetUshort(response.CommunicationData, 2);
                    // This version string is not read from the device; it is always reported as
                    // 1.0.
                    deviceInfo.MetrologicSoftwareVersion = "1.0";
                    deviceInfo.CanChangeSensor = response.CommunicationData[5] == 1;
                    deviceInfo.BodyType = (Enums.BodyType)response.CommunicationData[6];
                });

            if (!success)
            {
                return new ReadDeviceInfoResponseMessage(false);
            }

            return new ReadDeviceInfoResponseMessage(true) {DeviceInfo = deviceInfo};
        }
        
        /// <summary>
        /// Reads transfer function, range and damping from command 15 and the sensor unit from
        /// command 14. Both exchanges are attempted even when the first fails, and only the
        /// combined result decides whether MeasureSettings is returned.
        /// </summary>
        public ReadMeasureSettingsResponseMessage ReadMeasureSettings()
        {
            var measureSettings = new MeasureSettings();

            var commandNumber = (byte) 15;
            var request = new HartTransactionRequest(commandNumber)
            {
                CommunicationData = Methods.CreateCommunicationData(_preambuleCount, _isPrimaryMaster, _deviceAddressInternal, commandNumber)
            };

            var success = SendRequestAndProcessResponse(
                request,
                response =>
                {
                    // Command 15 reply offsets used here: transfer function at 1, upper range
                    // float at 3, lower at 7 and damping at 11. Byte 0 is read separately by
                    // ReadAlarmLevelSettings, and byte 15 by ReadWriteProtection.
                    measureSettings.TransferFunction = (TransferFunction)response.CommunicationData[1];
                    measureSettings.PvUpperValueInput.Value = GetFloat(response.CommunicationData, 3);
                    measureSettings.PvLowerValueInput.Value = GetFloat(response.CommunicationData, 7);
                    measureSettings.PvDempferInput.Value = GetFloat(response.CommunicationData, 11);
                });

            commandNumber = 14;
            request = new HartTransactionRequest(commandNumber)
            {
                CommunicationData = Methods.CreateCommunicationData(_preambuleCount, _isPrimaryMaster, _deviceAddressInternal, commandNumber)
            };

            success &= SendRequestAndProcessResponse(
                request,
                response =>
                {
                    // Only the unit byte at offset 3 of command 14 is taken here.
                    // WriteMeasureSettings and ReadMeasure read the sensor limits from offsets 4
                    // and 8 of the same reply.
                    measureSettings.SensorUnitCode = (UnitCode)response.CommunicationData[3];
                });

            if (!success)
            {
                return new ReadMeasureSettingsResponseMessage(false);
            }

            return new ReadMeasureSettingsResponseMessage(true) { MeasureSettings = measureSettings };
        }

        /// <summary>
        /// Checks the requested range against the sensor limits from command 14, then writes range
        /// with unit (35), damping (34) and transfer function (47) in that order, collecting each
        /// echoed value into newMeasureSettings. If the limits read fails, nothing is written.
        /// After that point, each write is sent even when an earlier one failed.
        /// </summary>
        public WriteMeasureSettingsResponseMessage WriteMeasureSettings(MeasureSettings measureSettings)
        {
            var commandNumber = (byte)14;
            var request = new HartTransactionRequest(commandNumber)
            {
                CommunicationData = Methods.CreateCommunicationData(_preambuleCount, _isPrimaryMaster, _deviceAddressInternal, commandNumber)
            };

            //Проверка на минимум и максимум сенсора.
            var success = SendRequestAndProcessResponse(
                request,
                response =>
                {
                    // The upper limit is at offset 4 and the lower at 8. Values equal to a limit
                    // pass. For example, a sensor spanning 0 to 100 with a requested range of -5
                    // to 50 throws on the lower bound from inside the handler.
                    var sensorSensorUpperLimit = DeviceCommunicationControllerBase.GetFloat(response.CommunicationData, 4);
                    var sensorSensorLowerLimit = DeviceCommunicationControllerBase.GetFloat(response.CommunicationData, 8);

                    if (measureSettings.PvLowerValueInput.Value < sensorSensorLowerLimit)
                    {
                        throw new InvalidOperationException("Минимум диапазона не может быть меньше минимума сенсора.");
                    }

                    if (measureSettings.PvUpperValueInput.Value > sensorSensorUpperLimit)
                    {
                        throw new InvalidOperationException("Максимум диапазона не может быть больше максимума сенсора.");
                    }
                });

            if (!success)
            {
                return new WriteMeasureSettingsResponseMessage(false);
            }

            // Holds only what the device echoes back, so the result reflects the device's accepted
            // values rather than the caller's input.
            var newMeasureSettings = new MeasureSettings();

            commandNumber = (byte)35;
            // Nine-byte payload: the unit code, then the upper and lower range values as 4-byte
            // floats, each reversed so the most-significant byte is sent first.
            var data = new List<byte> { (byte)measureSettings.SensorUnitCode };
            data.AddRange(BitConverter.GetBytes(measureSettings.PvUpperValueInput.Value).Reverse());
            data.AddRange(BitConverter.GetBytes(measureSettings.PvLowerValueInput.Value).Reverse());

            request = new HartTransactionRequest(commandNumber)
            {
                CommunicationData = Methods.CreateCommunicationData(_preambuleCount, _isPrimaryMaster, _deviceAddressInternal, commandNumber, data.ToArray())
            };

            success &= SendRequestAndProcessResponse(
                request,
                response =>
                {
                    // The reply echoes the payload layout, with the unit at 0, the upper value at
                    // 1 and the lower value at 5.
                    newMeasureSettings.SensorUnitCode = (UnitCode)response.CommunicationData[0];
                    newMeasureSettings.PvUpperValueInput.Value = GetFloat(response.CommunicationData, 1);
                    newMeasureSettings.PvLowerValueInput.Value = GetFloat(response.CommunicationData, 5);
                });

            commandNumber = (byte)34;
            data = new List<byte>();
            // Five bytes: the damping float, reversed, followed by one trailing zero byte.
            data.AddRange(BitConverter.GetBytes(measureSettings.PvDempferInput.Value).Reverse());
            data.Add(0);

            request = new HartTransactionRequest(commandNumber)
            {
                CommunicationData = Methods.CreateCommunicationData(_preambuleCount, _isPrimaryMaster, _deviceAddressInternal, commandNumber, data.ToArray())
            };

            success &= SendRequestAndProcessResponse(
                request,
                response =>
                {
                    // Only damping is taken from this reply, at offset 0.
                    newMeasureSettings.PvDempferInput.Value = GetFloat(response.CommunicationData, 0);
                });

            commandNumber = (byte)47;
            // Single-byte payload carrying the TransferFunction enum value. The echo at reply
            // offset 0 fills the result.
            data = new List<byte>{ (byte)measureSettings.TransferFunction };

            request = new HartTransactionRequest(commandNumber)
            {
                CommunicationData = Methods.CreateCommunicationData(_preambuleCount, _isPrimaryMaster, _deviceAddressInternal, commandNumber, data.ToArray())
            };

            success &= SendRequestAndProcessResponse(
                request,
                response =>
                {
                    newMeasureSettings.TransferFunction = (TransferFunction)response.CommunicationData[0];
                });


            // Returns before the pause on failure, so only a fully successful write waits the one
            // second.
            if (!success)
            {
                return new WriteMeasureSettingsResponseMessage(success);
            }

            // Нужна пауза перед командой команды 14, иначе не вернет правильное значение.
            Thread.Sleep(1000);

            return new WriteMeasureSettingsResponseMessage(success) { NewMeasureSettings = newMeasureSettings };
        }

        /// <summary>
        /// Sends 1 to enable or 0 to disable. The reported state is true only when reply byte 0 is
        /// exactly 1, whatever was requested.
        /// </summary>
        public ChangeColdJunctionStateResponseMessage ChangeColdJunctionState(bool enable)
        {
            var isColdJunctionEnabled = false;
            const byte commandNumber = 218;
            var request = new HartTransactionRequest(commandNumber)
            {
                CommunicationData = Methods.CreateCommunicationData(_preambuleCount, _isPrimaryMaster, _deviceAddressInternal, commandNumber, new[] { (byte) (enable ? 1 : 0) })
            };

            var success = SendRequestAndProcessResponse(
                request,
                response =>
                {
                    isColdJunctionEnabled = response.CommunicationData[0] == 1;
                });

            if (!success)
            {
                return new ChangeColdJunctionStateResponseMessage(false);
            }

            return new ChangeColdJunctionStateResponseMessage(true) { IsColdJunctionEnabled = isColdJunctionEnabled };
        }

        /// <summary>
        /// Reads the sensor-change flag from command 210 (byte 5, as in ReadDeviceInfo), then the
        /// sensor type and, for the newer models, the connection scheme from a model-specific
        /// command. An unknown _deviceId throws NotSupportedException after command 210 has already
        /// been sent.
        /// </summary>
        public ReadSensorSettingsResponseMessage ReadSensorSettings()
        {
            var sensorSettings = new SensorSettings();

            //Чтение бита для блокировки смены датчика
            var commandNumber = (byte)210;
            var request = new HartTransactionRequest(commandNumber)
            {
                CommunicationData = Methods.CreateCommunicationData(_preambuleCount, _isPrimaryMaster, _deviceAddressInternal, commandNumber)
            };

            var success = SendRequestAndProcessResponse(
                request,
                response =>
                {
                    sensorSettings.CanChangeSensor = response.CommunicationData[5] == 1;
                });

            // PhE01 and PhE02 use command 219, whose reply carries only the type. PhE03, PhE04 and
            // Pi002 use 214, whose reply also carries the connection scheme at offset 1.
            switch (_deviceId)
            {
                case DeviceId.PhE01:
                case DeviceId.PhE02:
                    commandNumber = 219;
                    request = new HartTransactionRequest(commandNumber)
                    {
                        CommunicationData = Methods.CreateCommunicationData(_preambuleCount, _isPrimaryMaster, _deviceAddressInternal, commandNumber)
                    };
                    break;
                case DeviceId.PhE03:
                case DeviceId.PhE04:
                case DeviceId.Pi002:
                    commandNumber = 214;
                    request = new HartTransactionRequest(commandNumber)
                    {
                        CommunicationData = Methods.CreateCommunicationData(_preambuleCount, _isPrimaryMaster, _deviceAddressInternal, commandNumber)
                    };
                    break;
                default:
                    throw new NotSupportedException();
            }

            success &= SendRequestAndProcessResponse(
                request,
                response =>
                {
                    // The handler runs after the switch, so the captured commandNumber already
                    // holds 219 or 214 and selects the layout. Any other value throws.
                    if (commandNumber == 219)
                    {
                        sensorSettings.SensorType = (SensorType)response.CommunicationData[0];
                    }
                    else if (commandNumber == 214)
                    {
                        sensorSettings.SensorType = (SensorType)response.CommunicationData[0];
                        sensorSettings.SensorConnectionScheme = (SensorConnectionScheme)response.CommunicationData[1];
                    }
                    else
                    {
                        throw new InvalidOperationException();
                    }
                });

            if (!success)
            {
                return new ReadSensorSettingsResponseMessage(false);
            }

            return new ReadSensorSettingsResponseMessage(true) {SensorSettings = sensorSettings};
        }

        /// <summary>
        /// Writes the sensor type with command 220 (one byte) for PhE01 and PhE02, or type,
        /// connection scheme and math type with command 215 (three bytes) for the newer models.
        /// CanChangeSensor is not sent; it is copied from the input into the result.
        /// </summary>
        public WriteSensorSettingsResponseMessage WriteSensorSettings(SensorSettings sensorSettings)
        {
            var newSensorSettings = new SensorSettings {CanChangeSensor = sensorSettings.CanChangeSensor};

            HartTransactionRequest request;
            switch (_deviceId)
            {
                case DeviceId.PhE01:
                case DeviceId.PhE02:
                    const byte commandNumber1 = 220;
                    request = new HartTransactionRequest(commandNumber1)
                    {
                        CommunicationData = Methods.CreateCommunicationData(_preambuleCount, _isPrimaryMaster,
                            _deviceAddressInternal, commandNumber1, new[] {(byte) sensorSettings.SensorType})
                    };
                    break;
                case DeviceId.PhE03:
                case DeviceId.PhE04:
                case DeviceId.Pi002:
                    const byte commandNumber2 = 215;
                    var data = new[]
                    {
                        (byte) sensorSettings.SensorType, (byte) sensorSettings.SensorConnectionScheme,
                        (byte) sensorSettings.SensorMathType
                    };

                    request = new HartTransactionRequest(commandNumber2)
                    {
                        CommunicationData = Methods.CreateCommunicationData(_preambuleCount, _isPrimaryMaster,
                            _deviceAddressInternal, commandNumber2, data)
                    };
                    break;
                default:
                    throw new NotSupportedException();
            }

            var success = SendRequestAndProcessResponse(
                request,
                response =>
                {
                    // The layout is chosen by the command number in the response. A reply with any
                    // other number leaves newSensorSettings at its defaults, apart from
                    // CanChangeSensor.
                    if (response.CommandNumber == 220)
                    {
                        newSensorSettings.SensorType = (SensorType) response.CommunicationData[0];
                    }
                    else if (response.CommandNumber == 215)
                    {
                        newSensorSettings.SensorType = (SensorType) response.CommunicationData[0];
                        newSensorSettings.SensorConnectionScheme = (SensorConnectionScheme) response.CommunicationData[1];
                        newSensorSettings.SensorMathType = (SensorMathType) response.CommunicationData[2];
                    }
                });

            if (!success)
            {
                return new WriteSensorSettingsResponseMessage(false);
            }

            return new WriteSensorSettingsResponseMessage(true) { NewSensorSettings = newSensorSettings };
        }

        /// <summary>
        /// Builds AlarmLevelSettings from up to four exchanges: command 0 for the software version
        /// gate, command 15 for the alarm level, command 207 for the high alarm current on the
        /// newer models, and command 222 only when the version gate is met.
        /// </summary>
        public ReadAlarmLevelSettingsResponseMessage ReadAlarmLevelSettings()
        {
            var alarmLevelSettings = new AlarmLevelSettings();

            var commandNumber = (byte)0;
            var request = new HartTransactionRequest(commandNumber)
            {
                CommunicationData = Methods.CreateCommunicationData(_preambuleCount, _isPrimaryMaster, _deviceAddressInternal, commandNumber)
            };

            var success = SendRequestAndProcessResponse(
                request,
                response =>
               {
                   // Byte 6 is the value ReadDeviceInfo stores as SoftwareVersion. A value of 2 or
                   // higher enables the 222/223 exchanges here and in WriteAlarmLevelSettings. If
                   // this exchange fails, the flag stays false and 222 is skipped.
                   var deviceVersion = response.CommunicationData[6];
                   alarmLevelSettings.IsSoftwareGreaterOrEqual2 = deviceVersion >= 2;
               });

            commandNumber = 15;
            request = new HartTransactionRequest(commandNumber)
            {
                CommunicationData = Methods.CreateCommunicationData(_preambuleCount, _isPrimaryMaster, _deviceAddressInternal, commandNumber)
            };

            success &= SendRequestAndProcessResponse(
                request,
                response =>
                {
                    // Same command 15 reply as in ReadMeasureSettings, with the alarm level taken
                    // from byte 0.
                    alarmLevelSettings.AlarmLevel = (AlarmLevel)response.CommunicationData[0];
                });

            switch (_deviceId)
            {
                // PhE01 and PhE02 have no high alarm current exchange, so HighAlarmCurrentInput
                // keeps its initial value.
                case DeviceId.PhE01:
                case DeviceId.PhE02:
                    break;
                case DeviceId.PhE03:
                case DeviceId.PhE04:
                case DeviceId.Pi002:
                    commandNumber = 207;
                    request = new HartTransactionRequest(commandNumber)
                    {
                        CommunicationData = Methods.CreateCommunicationData(_preambuleCount, _isPrimaryMaster, _deviceAddressInternal, commandNumber)
                    };

                    success &= SendRequestAndProcessResponse(
                        request,
                        response =>
                        {
                            // The high alarm current is a single float at offset 0 of the command
                            // 207 reply.
                            alarmLevelSettings.HighAlarmCurrentInput.Value = DeviceCommunicationControllerBase.GetFloat(response.CommunicationData, 0);
                        });
                    break;
                default:
                    throw new NotSupportedException();
            }

            if (alarmLevelSettings.IsSoftwareGreaterOrEqual2)
            {
                commandNumber = 222;
                request = new HartTransactionRequest(commandNumber)
                {
                    CommunicationData = Methods.CreateCommunicationData(_preambuleCount, _isPrimaryMaster, _deviceAddressInternal, commandNumber)
                };

                success &= SendRequestAndProcessResponse(
                    request,
                    response =>
                    {
                        // Only an exact 1 counts as enabled.
                        alarmLevelSettings.SetErrorIfSensorMalfunction = response.CommunicationData[0] == 1;
                    });
            }

            if (!success)
            {
                return new ReadAlarmLevelSettingsResponseMessage(false);
            }

            return new ReadAlarmLevelSettingsResponseMessage(true) { AlarmLevelSettings = alarmLevelSettings };
        }

        /// <summary>
        /// Writes the high alarm current (208, newer models only), the alarm level (100) and, when
        /// the caller's IsSoftwareGreaterOrEqual2 is set, the sensor-malfunction flag (223). The
        /// version gate is not re-read from the device; it comes from the caller, for example from
        /// the settings ReadAlarmLevelSettings returned.
        /// </summary>
        public WriteAlarmLevelSettingsResponseMessage WriteAlarmLevelSettings(AlarmLevelSettings alarmLevelSettings)
        {
            bool success = true;
            var newAlarmLevelSettings = new AlarmLevelSettings();

            byte commandNumber;
            byte[] data;
            HartTransactionRequest request;

            switch (_deviceId)
            {
                case DeviceId.PhE01:
                case DeviceId.PhE02:
                    break;
                case DeviceId.PhE03:
                case DeviceId.PhE04:
                case DeviceId.Pi002:
                commandNumber = 208;
                    // Four-byte float, most-significant byte first. The echoed value is read back
                    // from offset 0.
                    data = BitConverter.GetBytes(alarmLevelSettings.HighAlarmCurrentInput.Value).Reverse().ToArray();
                    request = new HartTransactionRequest(commandNumber)
                    {
                        CommunicationData = Methods.CreateCommunicationData(_preambuleCount, _isPrimaryMaster, _deviceAddressInternal, commandNumber, data)
                    };

                    success &= SendRequestAndProcessResponse(
                        request,
                        response =>
                        {
                            newAlarmLevelSettings.HighAlarmCurrentInput.Value = DeviceCommunicationControllerBase.GetFloat(response.CommunicationData, 0);
                        });
                    break;
                default:
                    throw new NotSupportedException();
            }

            // Sent for every model, even when the 208 exchange before it failed.
            commandNumber = 100;
            request = new HartTransactionRequest(commandNumber)
            {
                CommunicationData = Methods.CreateCommunicationData(_preambuleCount, _isPrimaryMaster, _deviceAddressInternal, commandNumber, new[] { (byte)alarmLevelSettings.AlarmLevel })
            };

            success &= SendRequestAndProcessResponse(
                request,
                response =>
                {
                    newAlarmLevelSettings.AlarmLevel = (AlarmLevel)response.CommunicationData[0];
                });

            if (alarmLevelSettings.IsSoftwareGreaterOrEqual2)
            {
                // The result's version flag is copied from the input. When the input flag is
                // false, it stays false and command 223 is not sent.
                newAlarmLevelSettings.IsSoftwareGreaterOrEqual2 = alarmLevelSettings.IsSoftwareGreaterOrEqual2;

                commandNumber = 223;
                data = new[] { (byte)(alarmLevelSettings.SetErrorIfSensorMalfunction ? 1 : 0) };
                request = new HartTransactionRequest(commandNumber)
                {
                    CommunicationData = Methods.CreateCommunicationData(_preambuleCount, _isPrimaryMaster, _deviceAddressInternal, commandNumber, data)
                };

                success &= SendRequestAndProcessResponse(
                    request,
                    response =>
                    {
                        newAlarmLevelSettings.SetErrorIfSensorMalfunction = response.CommunicationData[0] == 1;
                    });
            }

            if (!success)
            {
                return new WriteAlarmLevelSettingsResponseMessage(false);
            }

            return new WriteAlarmLevelSettingsResponseMessage(true) { NewAlarmLevelSettings = newAlarmLevelSettings };
        }

        /// <summary>
        /// Only the low 24 bits are sent, high byte first: 0x00ABCDEF goes out as AB CD EF, and
        /// 0x01ABCDEF is also sent as AB CD EF because the byte casts drop the top byte. The three
        /// echoed bytes are reassembled the same way.
        /// </summary>
        public WriteAssemblyNumberResponseMessage WriteAssemblyNumber(uint assemblyNumber)
        {
            uint newAssemblyNumber = 0;

            const byte commandNumber = 19;
            var data = new[]
            {
                (byte) (assemblyNumber >> 16),
                (byte) (assemblyNumber >> 8),
                (byte) (assemblyNumber & 0xFF)
            };

            var request = new HartTransactionRequest(commandNumber)
            {
                CommunicationData = Methods.CreateCommunicationData(_preambuleCount, _isPrimaryMaster, _deviceAddressInternal, commandNumber, data)
            };

            var success = SendRequestAndProcessResponse(
                request,
                response =>
                {
                    newAssemblyNumber = ((uint) response.CommunicationData[0] << 16) +
                                        ((uint) response.CommunicationData[1] << 8) + response.CommunicationData[2];
                });

            if (!success)
            {
                return new WriteAssemblyNumberResponseMessage(false);
            }

            return new WriteAssemblyNumberResponseMessage(true) { NewAssemblyNumber = newAssemblyNumber };
        }

        /// <summary>
        /// PhE01 and PhE02 receive only the address byte. The newer models receive a second byte
        /// that is 1 when the address is 0 and 0 otherwise, so address 0 sends 00 01 and address 5
        /// sends 05 00. The returned address is reply byte 0.
        /// </summary>
        public WritePollingAddressResponseMessage WritePollingAddress(byte pollingAddress)
        {
            byte newPollingAddress = 0;

            const byte commandNumber = 6;
            byte[] data;

            switch (_deviceId)
            {
                case DeviceId.PhE01:
                case DeviceId.PhE02:
                    data = new[]
                    {
                        pollingAddress,
                    };
                    break;
                case DeviceId.PhE03:
                case DeviceId.PhE04:
                case DeviceId.Pi002:
                    data = new[]
                    {
                        pollingAddress, (byte)(pollingAddress == 0 ? 1 : 0)
                    };
                    break;
                default:
                    throw new NotSupportedException();
            }

            var request = new HartTransactionRequest(commandNumber)
            {
                CommunicationData = Methods.CreateCommunicationData(_preambuleCount, _isPrimaryMaster, _deviceAddressInternal, commandNumber, data)
            };

            var success = SendRequestAndProcessResponse(
                request,
                response =>
                {
                    newPollingAddress = response.CommunicationData[0];
                });

            if (!success)
            {
                return new WritePollingAddressResponseMessage(false);
            }

            return new WritePollingAddressResponseMessage(true) { NewPollingAddress = newPollingAddress };
        }

        /// <summary>
        /// Four floats from command 227, at offsets 0, 4, 8 and 12: factory minimum and maximum,
        /// then user minimum and maximum.
        /// </summary>
        public ReadPeakDetectorResponseMessage ReadPeakDetector()
        {
            var peakDetectorStatus = new PeakDetectorStatus();

            var commandNumber = (byte)227;
            var request = new HartTransactionRequest(commandNumber)
            {
                CommunicationData = Methods.CreateCommunicationData(_preambuleCount, _isPrimaryMaster, _deviceAddressInternal, commandNumber)
            };

            var success = SendRequestAndProcessResponse(
                request,
                response =>
                {
                    peakDetectorStatus.PvFactoryMin = GetFloat(response.CommunicationData, 0);
                    peakDetectorStatus.PvFactoryMax = GetFloat(response.CommunicationData, 4);
                    peakDetectorStatus.PvUserMin = GetFloat(response.CommunicationData, 8);
                    peakDetectorStatus.PvUserMax = GetFloat(response.CommunicationData, 12);
                });
            
            if (!success)
            {
                return new ReadPeakDetectorResponseMessage(false);
            }

            return new ReadPeakDetectorResponseMessage(true) { PeakDetectorStatus = peakDetectorStatus };
        }

        /// <summary>
        /// Sends 228 without a reply handler, then re-reads through ReadPeakDetector. Success needs
        /// both exchanges, and the returned status is the reading taken after the reset.
        /// </summary>
        public ResetPeakDetectorResponseMessage ResetPeakDetector()
        {
            const byte commandNumber = 228;
            var request = new HartTransactionRequest(commandNumber)
            {
                CommunicationData = Methods.CreateCommunicationData(_preambuleCount, _isPrimaryMaster, _deviceAddressInternal, commandNumber)
            };

            var success = SendRequestAndProcessResponse(request);

            var readResponse = ReadPeakDetector();

            success &= readResponse.IsSuccessful;
            if (!success)
            {
                return new ResetPeakDetectorResponseMessage(false);
            }

            return new ResetPeakDetectorResponseMessage(true) { PeakDetectorStatus = readResponse.PeakDetectorStatus };
        }

        /// <summary>
        /// The protection state is byte 15 of the command 15 reply. Values other than 0 or 1 leave
        /// it false.
        /// </summary>
        public ReadWriteProtectionResponseMessage ReadWriteProtection()
        {
            var isWriteProtectionEnabled = false;

            var commandNumber = (byte) 15;
            var request = new HartTransactionRequest(commandNumber)
            {
                CommunicationData = Methods.CreateCommunicationData(_preambuleCount, _isPrimaryMaster, _deviceAddressInternal, commandNumber)
            };

            var success = SendRequestAndProcessResponse(
                request,
                response =>
                {
                    if (response.CommunicationData[15] == 0)
                    {
                        isWriteProtectionEnabled = false;
                    }
                    else if (response.CommunicationData[15] == 1)
                    {
                        isWriteProtectionEnabled = true;
                    }
                });

            if (!success)
            {
                return new ReadWriteProtectionResponseMessage(false);
            }

            return new ReadWriteProtectionResponseMessage(true) {IsWriteProtectionEnabled = isWriteProtectionEnabled};
        }

        /// <summary>
        /// Has no exchange of its own; it is derived from command 48 through
        /// ReadAdditionalDeviceStatus by inverting the cold-junction-disabled bit, 0x10 of the
        /// first status byte.
        /// </summary>
        public ReadColdJunctionStateResponseMessage ReadColdJunctionState()
        {
            var response = ReadAdditionalDeviceStatus();
            if (!response.IsSuccessful)
            {
                return new ReadColdJunctionStateResponseMessage(false);
            }

            return new ReadColdJunctionStateResponseMessage(true) { IsColdJunctionEnabled = !response.AdditionalDeviceStatus.ThermopairColdJunctionDisabled };
        }

        /// <summary>
        /// The payload is the single byte 1. PhE01 and PhE02 replies carry the float at offset 0,
        /// and every other model puts it at offset 1, after one leading byte.
        /// </summary>
        public ReadRawPvResponseMessage ReadRawPv()
        {
            var rawPvValue = 0f;

            const byte commandNumber = 204;
            var request = new HartTransactionRequest(commandNumber)
            {
                CommunicationData = Methods.CreateCommunicationData(_preambuleCount, _isPrimaryMaster, _deviceAddressInternal, commandNumber, new[] { (byte)1 })
            };

            var success = SendRequestAndProcessResponse(
                request,
                response =>
                {
                    if (_deviceId == DeviceId.PhE01 || _deviceId == DeviceId.PhE02)
                    {
                        rawPvValue = GetFloat(response.CommunicationData, 0);
                    }
                    else
                    {
                        rawPvValue = GetFloat(response.CommunicationData, 1);
                    }
                });

            if (!success)
            {
                return new ReadRawPvResponseMessage(false);
            }

            return new ReadRawPvResponseMessage(true) {RawPvValue = rawPvValue};
        }

        /// <summary>
        /// Sends the raw and reference values as two big-endian floats. PhE03, PhE04 and Pi002 get
        /// a leading byte 1, which makes 9 bytes instead of 8. Only the exchange's success is
        /// reported.
        /// </summary>
        public AdjustMeasurementResponseMessage AdjustMeasurement(MeasurementsAdjustmentType adjustmentType, float raw, float etalon)
        {
            // Any adjustment type other than Zero is sent as command 203.
            byte commandNumber;
            if (adjustmentType == MeasurementsAdjustmentType.Zero)
            {
                commandNumber = 202;
            }
            else
            {
                commandNumber = 203;
            }

            var data = new List<byte>();

            switch (_deviceId)
            {
                case DeviceId.PhE01:
                case DeviceId.PhE02:
                    break;
                case DeviceId.PhE03:
                case DeviceId.PhE04:
                case DeviceId.Pi002:
                    data.Add(1);
                    break;
                default:
                    throw new NotSupportedException();
            }

            data.AddRange(BitConverter.GetBytes(raw).Reverse());
            data.AddRange(BitConverter.GetBytes(etalon).Reverse());

            var request = new HartTransactionRequest(commandNumber)
            {
                CommunicationData = Methods.CreateCommunicationData(_preambuleCount, _isPrimaryMaster, _deviceAddressInternal, commandNumber, data.ToArray())
            };

            var success = SendRequestAndProcessResponse(request);

            return new AdjustMeasurementResponseMessage(success);
        }

        /// <summary>
        /// Command 205 with the payload byte 1. No reply data is decoded; only the exchange's
        /// success is reported.
        /// </summary>
        public ResetMeasurmentsAdjustmentResponseMessage ResetMeasurmentsAdjustment()
        {
            const byte commandNumber = 205;
            var request = new HartTransactionRequest(commandNumber)
            {
                CommunicationData = Methods.CreateCommunicationData(_preambuleCount, _isPrimaryMaster, _deviceAddressInternal, commandNumber, new[] { (byte)1 })
            };

            var success = SendRequestAndProcessResponse(request);

            return new ResetMeasurmentsAdjustmentResponseMessage(success);
        }
        
        /// <summary>
        /// Reads the calculation type and three 8-byte coefficients from command 216. PhE03 and
        /// Pi002 send the byte 1 and must get it back as reply byte 0, which shifts every field one
        /// place right. All other ids, PhE04 included, send no data and read fields from offset 0.
        /// </summary>
        public ReadKvdFunctionParametersResponseMessage ReadKvdFunctionParameters()
        {
            var kvdFunctionParameters = new KvdFunctionParameters();

            const byte commandNumber = 216;
            byte[] data = null;
            switch (_deviceId)
            {
                case DeviceId.PhE03:
                case DeviceId.Pi002:
                    data = new byte[] {1};
                    break;
            }

            var request = new HartTransactionRequest(commandNumber)
            {
                CommunicationData = Methods.CreateCommunicationData(_preambuleCount, _isPrimaryMaster, _deviceAddressInternal, commandNumber, data)
            };

            var success = SendRequestAndProcessResponse(
                request,
                response =>
                {
                    switch (_deviceId)
                    {
                        case DeviceId.PhE03:
                        case DeviceId.Pi002:
                            if (response.CommunicationData[0] != 1)
                            {
                                throw new InvalidOperationException("Неверный ответ.");
                            }

                            kvdFunctionParameters.SensorCalculationType = (SensorCalculationType)response.CommunicationData[1];
                            kvdFunctionParameters.KvdCoefficientA.Value = BitConverter.ToDouble(response.CommunicationData.Skip(2).Take(8).Reverse().ToArray(), 0);
                            kvdFunctionParameters.KvdCoefficientB.Value = BitConverter.ToDouble(response.CommunicationData.Skip(10).Take(8).Reverse().ToArray(), 0);
                            kvdFunctionParameters.KvdCoefficientR0.Value = BitConverter.ToDouble(response.CommunicationData.Skip(18).Take(8).Reverse().ToArray(), 0);
                            break;
                        default:
                            kvdFunctionParameters.SensorCalculationType = (SensorCalculationType) response.CommunicationData[0];
                            kvdFunctionParameters.KvdCoefficientA.Value = BitConverter.ToDouble(response.CommunicationData.Skip(1).Take(8).Reverse().ToArray(), 0);
                            kvdFunctionParameters.KvdCoefficientB.Value = BitConverter.ToDouble(response.CommunicationData.Skip(9).Take(8).Reverse().ToArray(), 0);
                            kvdFunctionParameters.KvdCoefficientR0.Value = BitConverter.ToDouble(response.CommunicationData.Skip(17).Take(8).Reverse().ToArray(), 0);
                            break;
                    }
                });

            if (!success)
            {
                return new ReadKvdFunctionParametersResponseMessage(false);
            }

            return new ReadKvdFunctionParametersResponseMessage(true) { KvdFunctionParameters = kvdFunctionParameters };
        }

        /// <summary>
        /// The payload is an optional leading 1 (PhE03 and Pi002), the type byte and three reversed
        /// doubles, so 25 or 26 bytes in all. After the write, the parameters are re-read with
        /// ReadKvdFunctionParameters, and success requires both exchanges.
        /// </summary>
        public WriteKvdFunctionParametersResponseMessage WriteKvdFunctionParameters(KvdFunctionParameters kvdFunctionParameters)
        {
            const byte commandNumber = 217;
            var data = new List<byte>();

            switch (_deviceId)
            {
                case DeviceId.PhE03:
                case DeviceId.Pi002:
                    data.Add(1);
                    break;
            }

            data.Add((byte) kvdFunctionParameters.SensorCalculationType);
            data.AddRange(BitConverter.GetBytes(kvdFunctionParameters.KvdCoefficientA.Value).Reverse());
            data.AddRange(BitConverter.GetBytes(kvdFunctionParameters.KvdCoefficientB.Value).Reverse());
            data.AddRange(BitConverter.GetBytes(kvdFunctionParameters.KvdCoefficientR0.Value).Reverse());

            var request = new HartTransactionRequest(commandNumber)
            {
                CommunicationData = Methods.CreateCommunicationData(_preambuleCount, _isPrimaryMaster, _deviceAddressInternal, commandNumber, data.ToArray())
            };

            var success = SendRequestAndProcessResponse(request);

            var readResponse = ReadKvdFunctionParameters();

            success &= readResponse.IsSuccessful;
            if (!success)
            {
                return new WriteKvdFunctionParametersResponseMessage(false);
            }

            return new WriteKvdFunctionParametersResponseMessage(true) { NewKvdFunctionParameters = kvdFunctionParameters };
        }

        // Чтение дополнительной информации об устройстве.
        public ReadAdditionalDeviceInfoResponseMessage ReadAdditionalDeviceInfo()
        {
            // Combines command 13 (tag, descriptor and date) and command 12 (note). Both are
            // attempted, and the info is returned only when both succeed.
            AdditionalDeviceInfo additionalInfo = new AdditionalDeviceInfo();

            byte commandNumber = 13;
            HartTransactionRequest request = new HartTransactionRequest(commandNumber) {
                CommunicationData = Methods.CreateCommunicationData(_preambuleCount, _isPrimaryMaster, _deviceAddressInternal, commandNumber)
            };

            bool isSuccessful = SendRequestAndProcessResponse(request, (response) => {
                // Получение дополнительных данных об устройстве.
                additionalInfo.Tag = PackedString.GetString(response.CommunicationData.Take(6).ToArray());
                // Command 13 field split: 6 bytes of tag, 12 of descriptor, then day, month and
                // year at 18, 19 and 20, with the year stored as an offset from 1900. A zero day
                // or month makes the DateTime constructor throw ArgumentOutOfRangeException.
                additionalInfo.Description = PackedString.GetString(response.CommunicationData.Skip(6).Take(12).ToArray());
                additionalInfo.Date = new DateTime(response.CommunicationData[20] + 1900, response.CommunicationData[19], response.CommunicationData[18]);
            });


            commandNumber = 12;
            request = new HartTransactionRequest(commandNumber) {
                CommunicationData = Methods.CreateCommunicationData(_preambuleCount, _isPrimaryMaster, _deviceAddressInternal, commandNumber)
            };

            isSuccessful &= SendRequestAndProcessResponse(request, (response) => {
                // Получение дополнительных данных об устройстве.
                additionalInfo.Note = PackedString.GetString(response.CommunicationData.Take(24).ToArray());
            });


            if (isSuccessful)
            {
                return new ReadAdditionalDeviceInfoResponseMessage(isSuccessful) {
                    AdditionalDeviceInfo = additionalInfo,
                };
            }
            else
            {
                return new ReadAdditionalDeviceInfoResponseMessage(isSuccessful);
            }
        }

        // Запись дополнительной информации об устройстве.
        public WriteAdditionalDeviceInfoResponseMessage WriteAdditionalDeviceInfo(AdditionalDeviceInfo additionalDeviceInfo)
        {
            AdditionalDeviceInfo newAdditionalInfo = new AdditionalDeviceInfo();

            // Tag, descriptor and date are written in the same order command 13 reads them.
            // Template lengths of 8 and 16 characters line up with the 6- and 12-byte packed
            // fields, followed by day, month and year minus 1900.
            List<byte> commandByteTagDescriptorDate = new List<byte>();
            commandByteTagDescriptorDate.AddRange(PackedString.GetBytes(PackedString.GetTemplateString(additionalDeviceInfo.Tag, 8)));
            commandByteTagDescriptorDate.AddRange(PackedString.GetBytes(PackedString.GetTemplateString(additionalDeviceInfo.Description, 16)));
            commandByteTagDescriptorDate.Add((byte)additionalDeviceInfo.Date.Day);
            commandByteTagDescriptorDate.Add((byte)additionalDeviceInfo.Date.Month);
            // A year outside 1900 to 2155 does not fit one byte, and the cast keeps only the low 8
            // bits of the difference.
            commandByteTagDescriptorDate.Add((byte)(additionalDeviceInfo.Date.Year - 1900));

            byte commandNumber = 18;
            HartTransactionRequest request = new HartTransactionRequest(commandNumber) {
                CommunicationData = Methods.CreateCommunicationData(_preambuleCount, _isPrimaryMaster, _deviceAddressInternal, commandNumber, commandByteTagDescriptorDate.ToArray())
            };

            bool isSuccessful = SendRequestAndProcessResponse(request, (response) => {
                // The reply is decoded with the same offsets as in ReadAdditionalDeviceInfo.
                newAdditionalInfo.Tag = PackedString.GetString(response.CommunicationData.Take(6).ToArray());
                newAdditionalInfo.Description = PackedString.GetString(response.CommunicationData.Skip(6).Take(12).ToArray());
                newAdditionalInfo.Date = new DateTime(response.CommunicationData[20] + 1900, response.CommunicationData[19], response.CommunicationData[18]);
            });


            commandNumber = 17;
            // The note uses a 32-character template, matching the 24-byte note field that
            // ReadAdditionalDeviceInfo decodes.
            byte[] dataNote = PackedString.GetBytes(PackedString.GetTemplateString(additionalDeviceInfo.Note, 32));
            request = new HartTransactionRequest(commandNumber) {
                CommunicationData = Methods.CreateCommunicationData(_preambuleCount, _isPrimaryMaster, _deviceAddressInternal, commandNumber, dataNote)
            };

            isSuccessful &= SendRequestAndProcessResponse(request, (response) => {
                // Unlike the read path, the whole reply is decoded here, with no length cut.
                newAdditionalInfo.Note = PackedString.GetString(response.CommunicationData);
            });

            if (isSuccessful)
            {
                return new WriteAdditionalDeviceInfoResponseMessage(isSuccessful) {
                    NewAdditionalDeviceInfo = additionalDeviceInfo,
                };
            }
            else
            {
                return new WriteAdditionalDeviceInfoResponseMessage(isSuccessful);
            }
        }

        // Чтение параметров прибора.
        public ReadMeasureResponseMessage ReadMeasure()
        {
            // Reads command 1 (unit at 0, primary value float at 1), command 2 (floats at 0 and 4)
            // and command 14 (sensor maximum at 4, minimum at 8). All three are attempted, and the
            // measure is returned only if all succeed.
            Measure measure = new Measure();

            byte commandNumber = 01;
            HartTransactionRequest request = new HartTransactionRequest(commandNumber) {
                CommunicationData = Methods.CreateCommunicationData(_preambuleCount, _isPrimaryMaster, _deviceAddressInternal, commandNumber)
            };

            bool isSuccessful = SendRequestAndProcessResponse(request, (response) => {
                measure.PVValue = GetFloat(response.CommunicationData, 1);
                measure.UnitCode = (UnitCode)response.CommunicationData[0];
            });


            commandNumber = 02;
            request = new HartTransactionRequest(commandNumber) { CommunicationData = Methods.CreateCommunicationData(_preambuleCount, _isPrimaryMaster, _deviceAddressInternal, commandNumber) };

            isSuccessful &= SendRequestAndProcessResponse(request, (response) => {
                measure.SourceValue = GetFloat(response.CommunicationData, 0); // Raw.
                measure.Percent = GetFloat(response.CommunicationData, 4);
            });


            commandNumber = 14;
            request = new HartTransactionRequest(commandNumber) {
                CommunicationData = Methods.CreateCommunicationData(_preambuleCount, _isPrimaryMaster, _deviceAddressInternal, commandNumber)
            };

            isSuccessful &= SendRequestAndProcessResponse(request, (response) => {
                measure.SensorMax = GetFloat(response.CommunicationData, 4);
                measure.SensorMin = GetFloat(response.CommunicationData, 8);
            });


            if (isSuccessful)
            {
                return new ReadMeasureResponseMessage(isSuccessful) {
                    Measure = measure,
                };
            }

            return new ReadMeasureResponseMessage(isSuccessful);
        }

        // Установка текущей петли.
        public SetCurrentLoopValueResponseMessage SetCurrentLoopValue(float currentLoopValue)
        {
            // Sends the value as a big-endian float with command 40. The reported value is the
            // float read from reply offset 0, not the argument.
            float newCurrentLoopValue = 0.0f;


            byte commandNumber = 40;
            HartTransactionRequest request = new HartTransactionRequest(commandNumber) {
                CommunicationData = Methods.CreateCommunicationData(_preambuleCount, _isPrimaryMaster, _deviceAddressInternal, commandNumber, BitConverter.GetBytes(currentLoopValue).Reverse().ToArray())
            };

            bool isSuccessful = SendRequestAndProcessResponse(request, (response) => {
                newCurrentLoopValue = GetFloat(response.CommunicationData, 0);
            });


            if (isSuccessful)
            {
                return new SetCurrentLoopValueResponseMessage(isSuccessful) {
                    NewCurrentLoopValue = newCurrentLoopValue
                };
            }
            else
            {
                return new SetCurrentLoopValueResponseMessage(isSuccessful);
            }
        }

        // Чтение дополнительного статуса устройства.
        public ReadAdditionalDeviceStatusResponseMessage ReadAdditionalDeviceStatus()
        {
            AdditionalDeviceStatus additionalDeviceStatus = null;

            byte commandNumber = 48;
            byte[] commandData = new byte[9];
            HartTransactionRequest request = new HartTransactionRequest(commandNumber) {
                CommunicationData = Methods.CreateCommunicationData(_preambuleCount, _isPrimaryMaster, _deviceAddressInternal, commandNumber, commandData)
            };

            bool isSuccessful = SendRequestAndProcessResponse(request, (response) => {
                // Bytes 0 and 1 are decoded as device-specific status and byte 8 as the
                // standardized one; bytes 2 to 7 are not used. additionalDeviceStatus stays null
                // if the handler never runs.
                byte statusDeviceSpecific0Value = response.CommunicationData[0];
                byte statusDeviceSpecific1Value = response.CommunicationData[1];
                byte statusStandartdized0Value = response.CommunicationData[8];

                additionalDeviceStatus = CreateAdditionalDeviceStatus(statusDeviceSpecific0Value, statusDeviceSpecific1Value, statusStandartdized0Value);
            });


            if (isSuccessful)
            {
                return new ReadAdditionalDeviceStatusResponseMessage(isSuccessful) {
                    AdditionalDeviceStatus = additionalDeviceStatus
                };
            }
            else
            {
                return new ReadAdditionalDeviceStatusResponseMessage(isSuccessful);
            }
        }

        // Перезагрузка устройства.
        public RebootDeviceResponseMessage RebootDevice()
        {
            // Command 42 without a reply handler, so only the exchange's success is reported.
            byte commandNumber = 42;
            HartTransactionRequest request = new HartTransactionRequest(commandNumber) {
                CommunicationData = Methods.CreateCommunicationData(_preambuleCount, _isPrimaryMaster, _deviceAddressInternal, commandNumber)
            };

            bool isSuccessful = SendRequestAndProcessResponse(request);

            return new RebootDeviceResponseMessage(isSuccessful);
        }

        // Сброс устройства к заводским настройкам.
        public ResetDeviceToFactoryResponseMessage ResetDeviceToFactory()
        {
            // A successful exchange counts as complete only when the reply carries no data bytes.
            // Any payload in the reply makes the reported result false.
            bool isResetComplete = false;


            byte commandNumber = 206;
            HartTransactionRequest request = new HartTransactionRequest(commandNumber) {
                CommunicationData = Methods.CreateCommunicationData(_preambuleCount, _isPrimaryMaster, _deviceAddressInternal, commandNumber)
            };

            bool isSuccessful = SendRequestAndProcessResponse(request, (response) => {
                if (response.CommunicationData.Length == 0)
                {
                    isResetComplete = true;
                }
            });


            if (isSuccessful)
            {
                return new ResetDeviceToFactoryResponseMessage(isResetComplete);
            }
            else
            {
                return new ResetDeviceToFactoryResponseMessage(isSuccessful);
            }
        }

        // Запись пароля для защиты записи.
        public WritePasswordResponseMessage WritePassword(uint password)
        {
            bool isWriteProtectionEnabled = false;



            byte commandNumber = 213;
            // Four bytes, most-significant first on a little-endian host, so 0x01020304 goes out
            // as 01 02 03 04. Reply byte 0 of exactly 1 reports protection enabled; 0 or any other
            // value reports it disabled.
            byte[] passwordBytes = BitConverter.GetBytes(password).Reverse().ToArray();
            HartTransactionRequest request = new HartTransactionRequest(commandNumber) {
                CommunicationData = Methods.CreateCommunicationData(_preambuleCount, _isPrimaryMaster, _deviceAddressInternal, commandNumber, passwordBytes)
            };

            bool isSuccessful = SendRequestAndProcessResponse(request, (response) => {
                if (response.CommunicationData[0] == 0)
                {
                    isWriteProtectionEnabled = false;
                }
                else if (response.CommunicationData[0] == 1)
                {
                    isWriteProtectionEnabled = true;
                }
            });

            if (isSuccessful)
            {
                return new WritePasswordResponseMessage(isSuccessful) {
                    IsWriteProtectionEnabled = isWriteProtectionEnabled
                };
            }
            else
            {
                return new WritePasswordResponseMessage(isSuccessful);
            }
        }

        // Симуляция сенсоров.
        public SetPvSimulationValueResponseMessage SetPvSimulationValue(bool enableSimulation, float value)
        {
            PvSimulation pvSimulation = new PvSimulation();

            byte commandNumber = 229;
            // Five bytes: 1 or 0 for simulation on or off, then the value as a big-endian float.
            // The reply echoes the same layout, with the flag true only for exactly 0x01.
            List<byte> commandData = new List<byte>();
            commandData.Add(enableSimulation ? (byte)1 : (byte)0);
            commandData.AddRange(BitConverter.GetBytes(value).Reverse());
            HartTransactionRequest request = new HartTransactionRequest(commandNumber) {
                CommunicationData = Methods.CreateCommunicationData(_preambuleCount, _isPrimaryMaster, _deviceAddressInternal, commandNumber, commandData.ToArray())
            };

            bool isSuccessful = SendRequestAndProcessResponse(request, (response) => {
                pvSimulation.SimulationActive = (response.CommunicationData[0] == 0x01);
                pvSimulation.PvValueInput.Value = GetFloat(response.CommunicationData, 1);
            });


            if (isSuccessful)
            {
                return new SetPvSimulationValueResponseMessage(isSuccessful) {
                    PvSimulation = pvSimulation
                };
            }
            else
            {
                return new SetPvSimulationValueResponseMessage(isSuccessful);
            }
        }

        // Создание состояния устройства.
        private AdditionalDeviceStatus CreateAdditionalDeviceStatus(
            byte statusDeviceSpecific0Value,
            byte statusDeviceSpecific1Value,
            byte statusStandartdized0Value)
        {
            // Maps bits 0x01 to 0x20 of the first byte, 0x01 to 0x10 of the second, and 0x02,
            // 0x04, 0x08, 0x20 and 0x80 of the standardized byte. For example, a first byte of
            // 0x12 sets the primary open-circuit and cold-junction-disabled flags. Bits 0x01, 0x10
            // and 0x40 of the standardized byte are ignored.
            AdditionalDeviceStatus result = new AdditionalDeviceStatus() {
                PrimarySensitiveElementInShortCurcuit = ((statusDeviceSpecific0Value & 0x01) != 0),
                PrimarySensitiveElementInOpenCurcuit = ((statusDeviceSpecific0Value & 0x02) != 0),
                SecondarySensitiveElementInShortCurcuit = ((statusDeviceSpecific0Value & 0x04) != 0),
                SecondarySensitiveElementInOpenCurcuit = ((statusDeviceSpecific0Value & 0x08) != 0),
                ThermopairColdJunctionDisabled = ((statusDeviceSpecific0Value & 0x10) != 0),
                CoreTemperatureOutOfRange = ((statusDeviceSpecific0Value & 0x20) != 0),

                DeviceSettingsSectorDamaged = ((statusDeviceSpecific1Value & 0x01) != 0),
                ReserveDeviceSettingsSectorDamaged = ((statusDeviceSpecific1Value & 0x02) != 0),
                FactorySettingsSectorDamaged = ((statusDeviceSpecific1Value & 0x04) != 0),
                SoftwareCrcError = ((statusDeviceSpecific1Value & 0x08) != 0),
                MetrologicSoftwareCrcError = ((statusDeviceSpecific1Value & 0x10) != 0),

                RomDamaged = ((statusStandartdized0Value & 0x02) != 0),
                RamDamaged = ((statusStandartdized0Value & 0x04) != 0),
                WatchdogWorked = ((statusStandartdized0Value & 0x08) != 0),
                EnvironmentParametersOutOfRange = ((statusStandartdized0Value & 0x20) != 0),
                WriteProtectionEnabled = ((statusStandartdized0Value & 0x80) != 0),
            };

            return result;
        }

        // Проверка полученного состояния.
        private DeviceStatus CreateDeviceStatus(int deviceStatusValue)
        {
            // Each flag is one bit of the low byte, from 0x80 down to 0x01. For example, 0x50 sets
            // ConfigurationChanged and AdditionalDeviceStatusAvailable, and any bits above 0xFF
            // are ignored.
            DeviceStatus result = new DeviceStatus() {
                DeviceFaulty = ((deviceStatusValue & 0x80) != 0),
                ConfigurationChanged = ((deviceStatusValue & 0x40) != 0),
                ColdStart = ((deviceStatusValue & 0x20) != 0),
                AdditionalDeviceStatusAvailable = ((deviceStatusValue & 0x10) != 0),
                AnalogOutputFixed = ((deviceStatusValue & 0x08) != 0),
                AnalogOutputInSaturation = ((deviceStatusValue & 0x04) != 0),
                SecondaryVariableOutOfRange = ((deviceStatusValue & 0x02) != 0),
                PrimaryVariableOutOfRange = ((deviceStatusValue & 0x01) != 0),
            };

            return result;
        }
    }
}
