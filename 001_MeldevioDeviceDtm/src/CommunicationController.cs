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
    /// This class runs the HART command exchanges for this device family. Every request except the
    /// type check goes to the long address learned during that check, and the command layouts vary
    /// by _deviceId.
    /// </summary>
    public class CommunicationController : DeviceCommunicationControllerBase
    {
        private readonly DeviceModel _deviceModelInternal;
        private DeviceId _deviceId;

        public CommunicationController(DeviceModelBase deviceModel) : base(deviceModel)
        {
            _deviceModelInternal = (DeviceModel)deviceModel;
        }

        protected override DeviceTypeCheckResult CheckDeviceType()
        {
            // При проверке типа устройства недоступен клиент, поэтому его нужно заблокировать.
            _deviceModelInternal.FunctionByIdDictionary[2].Enabled = false;
            _deviceModelInternal.UpdateFunctions();

            // Чтение кода поддерживаемого протокола (0).
            var commandNumber = (byte)0;
            var request = new HartTransactionRequest(commandNumber)
            {
                CommunicationData = Methods.CreateCommunicationData(_preambuleCount + 3, _isPrimaryMaster, DeviceAddress, commandNumber)
            };

            var success = SendRequestAndProcessResponse(
                request,
                response =>
                {
                    SendInfoMessage("Проверка устройства...", false);

                    var hart = (byte) response.CommunicationData[4];
                    var manufacturer = response.CommunicationData[1];
                    var manuDeviceType = response.CommunicationData[2];

                    ushort deviceType = 0;
                    if (hart == 7)
                    {
                        // The expanded device type is read big-endian from bytes 17 and 18; for
                        // example, 0x60 and 0xB2 give 0x60B2, the only value accepted here.
                        var expanded = (response.CommunicationData[17] << 8) + response.CommunicationData[18];
                        var availableDeviceTypes = new[] { 0x60B2 };
                        if (!availableDeviceTypes.Contains(expanded))
                        {
                            ThrowDeviceIsNotSupportedException();
                        }

                        // The 16-bit id puts the manufacturer byte high and the device type byte
                        // low; for example, manufacturer 0x12 and type 0x34 give 0x1234.
                        // ReadDeviceInfo composes non-HART-5 ids the same way, so both must stay
                        // in step.
                        deviceType = manufacturer;
                        deviceType = (ushort)(deviceType << 8);
                        deviceType += manuDeviceType;
                    }
                    else if (hart == 5)
                    {
                        var availableManufacturers = new byte[] {0xFD};
                        if (!availableManufacturers.Contains(manufacturer))
                        {
                            ThrowDeviceIsNotSupportedException();
                        }

                        // For HART 5 only the one-byte device type is used as the id, after the
                        // manufacturer byte has been checked against the accepted list.
                        deviceType = manuDeviceType;
                    }
                    else
                    {
                        // Only HART 5 and HART 7 responses are accepted; any other revision byte
                        // throws.
                        ThrowDeviceIsNotSupportedException();
                    }

                    // This sets _deviceId, which every later per-device switch depends on, so the
                    // type check has to complete before any other method is called.
                    CheckDeviceId((DeviceId)deviceType);

                    // 9-й, 10-й и 11-й байты идентификатора Hart устройства.
                    var longAddress = (response.CommunicationData[9] << 16) + (response.CommunicationData[10] << 8) + response.CommunicationData[11];
                    // The long address is built in order: manufacturer, device type, then the
                    // three identifier bytes. All later requests go to _deviceAddressInternal, so
                    // they use this address.
                    var hartLongAddress = new HartLongAddress
                    {
                        Address1 = manufacturer,
                        Address2 = manuDeviceType,
                        Address3 = (byte)(longAddress >> 16),
                        Address4 = (byte)((longAddress >> 8) & 0xFF),
                        Address5 = (byte)(longAddress & 0xFF)
                    };

                    // The short address 0 and the tag texts are fixed here; the custom addressing
                    // mode makes the long address above the one in effect.
                    _deviceAddressInternal = new HartDeviceAddress(0, "shortTag", "longTag", HartDeviceAddress.AddressingModeSelection.WithCustomAddress, hartLongAddress);
                });

            _deviceModelInternal.FunctionByIdDictionary[2].Enabled = false;
            _deviceModelInternal.UpdateFunctions();

            // Unsupported devices are reported by throwing from the handler. A false result here
            // only means the exchange itself did not succeed.
            if (!success)
            {
                return DeviceTypeCheckResult.SupportsConfiguration;
            }

            return DeviceTypeCheckResult.Supported;
        }

        protected override void OnDisconnected()
        {
            // The function disabled during the type check is turned back on when the connection
            // closes.
            _deviceModelInternal.FunctionByIdDictionary[2].Enabled = true;
            _deviceModelInternal.UpdateFunctions();
        }

        private void ThrowDeviceIsNotSupportedException()
        {
            throw new FdtInvalidStateException("Устройство не поддерживается.");
        }

        /// <summary>
        /// Each known device id must match the device type GUID of the active DTM, so a device of
        /// one model cannot be opened under another model's DTM. Any id not listed here throws.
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
                default:
                    ThrowDeviceIsNotSupportedException();
                    break;
            }
        }

        public ReadDeviceInfoResponseMessage ReadDeviceInfo()
        {
            var success = true;
            var deviceInfo = new ParametersViewModel.DeviceInfo();

            var commandNumber = (byte)0;
            var request = new HartTransactionRequest(commandNumber)
            {
                CommunicationData = Methods.CreateCommunicationData(_preambuleCount, _isPrimaryMaster, _deviceAddressInternal, commandNumber)
            };

            // Command 210 is still sent if command 0 fails; the two results are combined into one
            // success flag.
            success &= SendRequestAndProcessResponse(
                request,
                response =>
                {
                    // 9-й, 10-й и 11-й байты идентификатора Hart устройства.
                    deviceInfo.Uid = (response.CommunicationData[9] << 16) + (response.CommunicationData[10] << 8) + response.CommunicationData[11];
                    deviceInfo.SoftwareVersion = response.CommunicationData[6];
                    deviceInfo.HardwareVersion = response.CommunicationData[7];

                    deviceInfo.HartVersion = response.CommunicationData[4];
                    deviceInfo.DeviceRevision = response.CommunicationData[5];

                    // HART 5 devices report a one-byte id. Later revisions combine the
                    // manufacturer byte and the type byte, as in CheckDeviceType.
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
                    // In the command 210 reply, offsets 0 and 2 hold two 2-byte CRCs, and byte 5
                    // equal to 1 means the sensor can be changed. Any other value there reads as
                    // false.
                    deviceInfo.SoftwareCrc = DeviceCommunicationControllerBase.GetUshort(response.CommunicationData, 0);
                    deviceInfo.MetrologicSoftwareCrc = DeviceCommunicationControllerBase.GetUshort(response.CommunicationData, 2);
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
                    // In the command 15 reply, byte 0 holds the alarm level, byte 1 the transfer
                    // function, and the floats for upper value, lower value and damping are at
                    // offsets 3, 7 and 11.
                    measureSettings.TransferFunction = (TransferFunction)(int)response.CommunicationData[1];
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
                    // In the command 14 reply, byte 3 holds the sensor unit code.
                    measureSettings.SensorUnitCode = (UnitCode) (int) response.CommunicationData[3];
                });

            if (!success)
            {
                return new ReadMeasureSettingsResponseMessage(false);
            }

            return new ReadMeasureSettingsResponseMessage(true) { MeasureSettings = measureSettings };
        }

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
                    // In the command 14 response, the sensor upper limit is at offset 4 and the
                    // lower limit at offset 8, each a 4-byte float.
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

            // The returned settings are filled only from the device's replies to commands 35, 34
            // and 47, not from the caller's input. This lets the caller see what the device
            // actually accepted.
            var newMeasureSettings = new MeasureSettings();

            commandNumber = (byte)35;
            var data = new List<byte> { (byte)measureSettings.SensorUnitCode };
            // BitConverter gives the float's bytes in machine order. On a little-endian machine,
            // Reverse turns them into the big-endian order that the response parsing expects. The
            // payload is the unit code, then the upper value, then the lower value, 9 bytes in
            // all.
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
                    newMeasureSettings.SensorUnitCode = (UnitCode) (int) response.CommunicationData[0];
                    newMeasureSettings.PvUpperValueInput.Value = GetFloat(response.CommunicationData, 1);
                    newMeasureSettings.PvLowerValueInput.Value = GetFloat(response.CommunicationData, 5);
                });

            commandNumber = (byte)34;
            data = new List<byte>();
            // The payload is a 4-byte big-endian damping value followed by one extra zero byte, 5
            // bytes in all.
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
                    newMeasureSettings.PvDempferInput.Value = GetFloat(response.CommunicationData, 0);
                });

            commandNumber = (byte)47;
            // The transfer function goes out as a single byte, so its enum values must fit in
            // 0..255.
            data = new List<byte>{ (byte)measureSettings.TransferFunction };

            request = new HartTransactionRequest(commandNumber)
            {
                CommunicationData = Methods.CreateCommunicationData(_preambuleCount, _isPrimaryMaster, _deviceAddressInternal, commandNumber, data.ToArray())
            };

            success &= SendRequestAndProcessResponse(
                request,
                response =>
                {
                    newMeasureSettings.TransferFunction = (TransferFunction) (int) response.CommunicationData[0];
                });


            // On any failed step, no new settings are attached. The earlier commands may already
            // have been applied by the device.
            if (!success)
            {
                return new WriteMeasureSettingsResponseMessage(success);
            }

            // Нужна пауза перед командой команды 14, иначе не вернет правильное значение.
            Thread.Sleep(1000);

            return new WriteMeasureSettingsResponseMessage(success) { NewMeasureSettings = newMeasureSettings };
        }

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

            // Devices of the first group are read with command 219, which returns only the sensor
            // type. The others use command 214, which also returns the connection scheme. An id
            // outside both groups throws before anything more is sent.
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
                    // commandNumber is captured by the handler, so the branch taken follows the
                    // value chosen in the switch above. Any other value throws.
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

        public WriteSensorSettingsResponseMessage WriteSensorSettings(SensorSettings sensorSettings)
        {
            // CanChangeSensor is copied from the input, because neither write command returns it.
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
                    // The payload is sensor type, connection scheme and math type, one byte each,
                    // and the reply echoes them in the same order.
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
                    // The branch is chosen by the command number carried in the response. A reply
                    // with any other number leaves the new settings at their defaults.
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
                   // Byte 6 of the command 0 reply is the same byte ReadDeviceInfo stores as
                   // SoftwareVersion. A value of 2 or more enables the sensor malfunction setting,
                   // commands 222 and 223.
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
                    alarmLevelSettings.AlarmLevel = (AlarmLevel)response.CommunicationData[0];
                });

            // Devices of the first group have no high alarm current command, so their
            // HighAlarmCurrentInput keeps its default.
            switch (_deviceId)
            {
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
                            alarmLevelSettings.HighAlarmCurrentInput.Value = DeviceCommunicationControllerBase.GetFloat(response.CommunicationData, 0);
                        });
                    break;
                default:
                    throw new NotSupportedException();
            }

            // Command 222 is sent only when the software version is 2 or more. Otherwise
            // SetErrorIfSensorMalfunction stays false.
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
        /// This writes the high alarm current (second group only), then the alarm level, then the
        /// malfunction setting. The returned settings are built from the device's echoed replies.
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
                    Debug.Fail("WriteAlarmLevelSettings debug.");
                    // The current value is sent as 4 big-endian bytes, in the same way as the
                    // floats in WriteMeasureSettings.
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

            // The version gate comes from the caller's settings rather than a fresh read, so the
            // caller must pass settings obtained from ReadAlarmLevelSettings. When the gate is
            // off, the returned flag stays false.
            if (alarmLevelSettings.IsSoftwareGreaterOrEqual2)
            {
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

        public WriteAssemblyNumberResponseMessage WriteAssemblyNumber(uint assemblyNumber)
        {
            uint newAssemblyNumber = 0;

            const byte commandNumber = 19;
            // Only the low 24 bits are sent; for example, 0x01020304 goes out as 0x02, 0x03, 0x04,
            // and the top byte is dropped.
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
                    // The echoed three bytes are put back together high byte first, so the result
                    // never exceeds 0xFFFFFF.
                    newAssemblyNumber = ((uint) response.CommunicationData[0] << 16) +
                                        ((uint) response.CommunicationData[1] << 8) + response.CommunicationData[2];
                });

            if (!success)
            {
                return new WriteAssemblyNumberResponseMessage(false);
            }

            return new WriteAssemblyNumberResponseMessage(true) { NewAssemblyNumber = newAssemblyNumber };
        }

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
                    // Devices of the second group take a second byte: 1 when the polling address
                    // is 0 and 0 otherwise. For example, address 0 sends 0x00 0x01 and address 5
                    // sends 0x05 0x00.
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
                    // Only the first byte of the reply, the address, is read back.
                    newPollingAddress = response.CommunicationData[0];
                });

            if (!success)
            {
                return new WritePollingAddressResponseMessage(false);
            }

            return new WritePollingAddressResponseMessage(true) { NewPollingAddress = newPollingAddress };
        }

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
                    // The reply holds four consecutive 4-byte floats: factory minimum and maximum,
                    // then user minimum and maximum.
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

        public ResetPeakDetectorResponseMessage ResetPeakDetector()
        {
            const byte commandNumber = 228;
            var request = new HartTransactionRequest(commandNumber)
            {
                CommunicationData = Methods.CreateCommunicationData(_preambuleCount, _isPrimaryMaster, _deviceAddressInternal, commandNumber)
            };

            // The reset reply carries no values, so the status is read again. Both steps must
            // succeed for the result to count as successful.
            var success = SendRequestAndProcessResponse(request);

            var readResponse = ReadPeakDetector();

            success &= readResponse.IsSuccessful;
            if (!success)
            {
                return new ResetPeakDetectorResponseMessage(false);
            }

            return new ResetPeakDetectorResponseMessage(true) { PeakDetectorStatus = readResponse.PeakDetectorStatus };
        }

        public ReadWriteProtectionResponseMessage ReadWriteProtection()
        {
            var isReadWriteProtectionActivated = false;

            var commandNumber = (byte) 15;
            var request = new HartTransactionRequest(commandNumber)
            {
                CommunicationData = Methods.CreateCommunicationData(_preambuleCount, _isPrimaryMaster, _deviceAddressInternal, commandNumber)
            };

            var success = SendRequestAndProcessResponse(
                request,
                response =>
                {
                    // Byte 15 of the command 15 reply holds the protection flag. Values other than
                    // 0 and 1 leave the result false.
                    if (response.CommunicationData[15] == 0)
                    {
                        isReadWriteProtectionActivated = false;
                    }
                    else if (response.CommunicationData[15] == 1)
                    {
                        isReadWriteProtectionActivated = true;
                    }
                });

            if (!success)
            {
                return new ReadWriteProtectionResponseMessage(false);
            }

            return new ReadWriteProtectionResponseMessage(true) {IsWriteProtectionEnabled = isReadWriteProtectionActivated};
        }

        public ReadColdJunctionStateResponseMessage ReadColdJunctionState()
        {
            var response = ReadAdditionalDeviceStatus();
            if (!response.IsSuccessful)
            {
                return new ReadColdJunctionStateResponseMessage(false);
            }

            // The device reports a "cold junction disabled" flag, so it is inverted here to give
            // the enabled state.
            return new ReadColdJunctionStateResponseMessage(true) { IsColdJunctionEnabled = !response.AdditionalDeviceStatus.ThermopairColdJunctionDisabled };
        }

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
                    // Devices of the first group put the float at offset 0. The others put one
                    // leading byte first, so their float starts at offset 1.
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

        public AdjustMeasurementResponseMessage AdjustMeasurement(MeasurementsAdjustmentType adjustmentType, float raw, float etalon)
        {
            // Any adjustment type other than Sensor is sent as command 203.
            byte commandNumber;
            if (adjustmentType == MeasurementsAdjustmentType.Sensor)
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
                    // Devices of the second group expect a leading byte 1 before the two floats.
                    // The first group sends just the raw and reference values, 8 bytes against 9.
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

            // The reply is not parsed; only whether the exchange succeeded is returned.
            var success = SendRequestAndProcessResponse(request);

            return new AdjustMeasurementResponseMessage(success);
        }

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
        
        public ReadKvdFunctionParametersResponseMessage ReadKvdFunctionParameters()
        {
            var kvdFunctionParameters = new KvdFunctionParameters();

            const byte commandNumber = 216;
            // Only PhE03 and Pi002 send a request byte 1. Every other id, including ids outside
            // the known groups, sends no payload.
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
                            // PhE03 and Pi002 echo the request byte first, and any other first
                            // byte throws. Because of this echo, every field in their reply sits
                            // one byte later than for the other devices.
                            if (response.CommunicationData[0] != 1)
                            {
                                throw new InvalidOperationException("Неверный ответ.");
                            }

                            kvdFunctionParameters.SensorCalculationType = (SensorCalculationType)response.CommunicationData[1];
                            // Each coefficient is an 8-byte big-endian double, reversed before
                            // BitConverter reads it. For PhE03 and Pi002 they start at offsets 2,
                            // 10 and 18; for the others at 1, 9 and 17.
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

        public WriteKvdFunctionParametersResponseMessage WriteKvdFunctionParameters(KvdFunctionParameters kvdFunctionParameters)
        {
            const byte commandNumber = 217;
            var data = new List<byte>();

            switch (_deviceId)
            {
                case DeviceId.PhE03:
                case DeviceId.Pi002:
                    // The leading byte 1 must go to the same ids that ReadKvdFunctionParameters
                    // sends it to, so that the write payload and the read layout stay aligned.
                    data.Add(1);
                    break;
            }

            // The payload is the calculation type byte followed by three 8-byte big-endian
            // doubles, 25 bytes in all, or 26 with the leading byte.
            data.Add((byte) kvdFunctionParameters.SensorCalculationType);
            data.AddRange(BitConverter.GetBytes(kvdFunctionParameters.KvdCoefficientA.Value).Reverse());
            data.AddRange(BitConverter.GetBytes(kvdFunctionParameters.KvdCoefficientB.Value).Reverse());
            data.AddRange(BitConverter.GetBytes(kvdFunctionParameters.KvdCoefficientR0.Value).Reverse());

            var request = new HartTransactionRequest(commandNumber)
            {
                CommunicationData = Methods.CreateCommunicationData(_preambuleCount, _isPrimaryMaster, _deviceAddressInternal, commandNumber, data.ToArray())
            };

            var success = SendRequestAndProcessResponse(request);

            // The parameters are read back after the write, and the whole call counts as
            // successful only if both steps succeed.
            var readResponse = ReadKvdFunctionParameters();

            success &= readResponse.IsSuccessful;
            if (!success)
            {
                return new WriteKvdFunctionParametersResponseMessage(false);
            }

            // The returned parameters are the caller's own values. The read-back only affects
            // whether the call is reported as successful.
            return new WriteKvdFunctionParametersResponseMessage(true) { NewKvdFunctionParameters = kvdFunctionParameters };
        }
    }
}
