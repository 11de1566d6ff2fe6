// Stand-in for the ПИ-001 transmitter itself: its identity, its settings and the HART commands
// the device DTM sends. Writes change the state that later reads return; the measured value is
// computed from a sensor temperature, the adjustment, the simulation and the fixed current.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Shared.Enums;

namespace Pi001Device
{
    public class Transmitter
    {
        private const byte WriteProtected = 7, TooLarge = 3, TooSmall = 4, InvalidSelection = 2, AccessRestricted = 16, NotImplemented = 64;

        private static readonly byte[] ConfigurationWrites = { 6, 17, 18, 19, 34, 35, 47, 100, 202, 203, 205, 206, 208, 215, 217, 220, 223 };

        private readonly DeviceId _model;
        private readonly byte[] _uid = { 0x00, 0x12, 0x34 };

        // Settings (restored by command 206).
        private byte _units, _transferFunction, _alarmLevel, _sensorType, _scheme, _mathType, _calculationType;
        private float _upperValue, _lowerValue, _damping, _highAlarmCurrent, _gain, _offset;
        private double _kvdA, _kvdB, _kvdR0;
        private bool _setErrorIfSensorMalfunction;
        private byte[] _tag, _descriptor, _date, _message, _assemblyNumber;

        // Run-time state.
        private bool _coldJunctionEnabled = true, _simulation, _writeProtected;
        private uint _password;
        private float _simulationValue, _fixedCurrent, _factoryMin = float.MaxValue, _factoryMax = float.MinValue, _userMin, _userMax;

        public Transmitter(DeviceId model)
        {
            _model = model;
            DeviceId = (int)model;
            HartRevision = (byte)(IsGroupA ? 5 : 7);
            RestoreDefaults();
            _userMin = _userMax = PrimaryValue;
        }

        public byte HartRevision { get; set; }

        public int DeviceId { get; set; }

        public byte SoftwareRevision { get; set; } = 2;

        public byte PollingAddress { get; set; }

        /// <summary>
        /// The temperature at the sensor, °C.
        /// </summary>
        public float SensorTemperature { get; set; } = 21.5f;

        private bool IsGroupA => _model == Shared.Enums.DeviceId.PhE01 || _model == Shared.Enums.DeviceId.PhE02;

        private bool HasKvdPrefix => _model == Shared.Enums.DeviceId.PhE03 || _model == Shared.Enums.DeviceId.Pi002;

        private bool IsThermocouple => _model == Shared.Enums.DeviceId.PhE02 || _model == Shared.Enums.DeviceId.PhE04;

        private byte Manufacturer => (byte)(HartRevision == 5 ? 0xFD : DeviceId >> 8);

        private float PrimaryValue => _simulation ? _simulationValue : _gain * SensorTemperature + _offset;

        private float Percent => (PrimaryValue - _lowerValue) / (_upperValue - _lowerValue) * 100;

        private float LoopCurrent => _fixedCurrent != 0 ? _fixedCurrent : 4 + 16 * Percent / 100;

        private byte DeviceSpecificStatus0 => (byte)(_coldJunctionEnabled ? 0 : 0x10);

        private byte StandardizedStatus0 => (byte)(_writeProtected ? 0x80 : 0);

        /// <summary>
        /// Status byte of every reply: analog output fixed, more status available.
        /// </summary>
        public byte DeviceStatus => (byte)((_fixedCurrent != 0 ? 0x08 : 0) | (DeviceSpecificStatus0 != 0 ? 0x10 : 0));

        /// <summary>
        /// A short frame must carry this device's polling address, a long frame its long address
        /// (the master and burst bits of the first byte aside).
        /// </summary>
        public bool IsAddressedBy(byte[] address)
        {
            if (address.Length == 1) return (address[0] & 0x3F) == PollingAddress;
            return (address[0] & 0x3F) == (Manufacturer & 0x3F) && address[1] == (byte)DeviceId && address.Skip(2).SequenceEqual(_uid);
        }

        private void RestoreDefaults()
        {
            (_units, _transferFunction, _alarmLevel) = (32, 0, 0);
            (_upperValue, _lowerValue, _damping, _highAlarmCurrent) = (100f, 0f, 1f, 21.5f);
            (_gain, _offset) = (1f, 0f);
            (_sensorType, _scheme, _mathType) = IsThermocouple ? ((byte)19, (byte)1, (byte)0) : ((byte)9, (byte)5, (byte)0);
            (_calculationType, _kvdA, _kvdB, _kvdR0) = (1, 3.9083e-3, -5.775e-7, 100.0);
            _setErrorIfSensorMalfunction = false;
            _tag = Pack("PI-001", 8);
            _descriptor = Pack("TEMPERATURE", 16);
            _date = new byte[] { 1, 1, 120 };
            _message = Pack("", 32);
            _assemblyNumber = new byte[3];
        }

        /// <summary>
        /// Answers one command: response code and data.
        /// </summary>
        public (byte, byte[]) Process(byte command, byte[] data)
        {
            if (_writeProtected && ConfigurationWrites.Contains(command)) return (WriteProtected, Array.Empty<byte>());
            var reply = Answer(command, data);
            var value = PrimaryValue;
            (_factoryMin, _factoryMax) = (Math.Min(_factoryMin, value), Math.Max(_factoryMax, value));
            (_userMin, _userMax) = (Math.Min(_userMin, value), Math.Max(_userMax, value));
            return reply;
        }

        private (byte, byte[]) Answer(byte command, byte[] data)
        {
            switch (command)
            {
                case 0:
                    return Ok(Identity());
                case 1:
                    return Ok(new[] { _units }.Concat(F32(PrimaryValue)));
                case 2:
                    return Ok(F32(LoopCurrent).Concat(F32(Percent)));
                case 6:
                    if (data[0] > (HartRevision == 5 ? 15 : 63)) return (InvalidSelection, Array.Empty<byte>());
                    PollingAddress = data[0];
                    return Ok(data);
                case 12:
                    return Ok(_message);
                case 13:
                    return Ok(_tag.Concat(_descriptor).Concat(_date));
                case 14:
                    return Ok(_uid.Concat(new[] { _units }).Concat(F32(IsThermocouple ? 1372f : 850f)).Concat(F32(IsThermocouple ? -270f : -200f)).Concat(F32(10f)));
                case 15:
                    return Ok(new[] { _alarmLevel, _transferFunction, _units }.Concat(F32(_upperValue)).Concat(F32(_lowerValue)).Concat(F32(_damping))
                        .Concat(new[] { (byte)(_writeProtected ? 1 : 0), (byte)250, (byte)0 }));
                case 17:
                    _message = data.Take(24).ToArray();
                    return Ok(_message);
                case 18:
                    (_tag, _descriptor, _date) = (data.Take(6).ToArray(), data.Skip(6).Take(12).ToArray(), data.Skip(18).Take(3).ToArray());
                    return Ok(_tag.Concat(_descriptor).Concat(_date));
                case 19:
                    _assemblyNumber = data.Take(3).ToArray();
                    return Ok(_assemblyNumber);
                case 34:
                    _damping = ToF32(data, 0);
                    return Ok(F32(_damping));
                case 35:
                    (_units, _upperValue, _lowerValue) = (data[0], ToF32(data, 1), ToF32(data, 5));
                    return Ok(new[] { _units }.Concat(F32(_upperValue)).Concat(F32(_lowerValue)));
                case 40:
                    var current = ToF32(data, 0);
                    if (current != 0 && current < 3.8f) return (TooSmall, Array.Empty<byte>());
                    if (current > 21f) return (TooLarge, Array.Empty<byte>());
                    _fixedCurrent = current;
                    return Ok(F32(_fixedCurrent));
                case 42:
                    (_coldJunctionEnabled, _fixedCurrent, _simulation) = (true, 0, false);
                    return Ok();
                case 47:
                    _transferFunction = data[0];
                    return Ok(data.Take(1));
                case 48:
                    return Ok(new byte[] { DeviceSpecificStatus0, 0, 0, 0, 0, 0, 0, 0, StandardizedStatus0 });
                case 100:
                    _alarmLevel = data[0];
                    return Ok(data.Take(1));
                case 202:
                case 203:
                    var prefix = IsGroupA ? 0 : 1;
                    var (raw, reference) = (ToF32(data, prefix), ToF32(data, prefix + 4));
                    if (command == 202) _offset = reference - _gain * raw;
                    else _gain = (reference - _offset) / raw;
                    return Ok(data);
                case 204:
                    return Ok((IsGroupA ? Array.Empty<byte>() : new byte[] { 1 }).Concat(F32(SensorTemperature)));
                case 205:
                    (_gain, _offset) = (1f, 0f);
                    return Ok(data);
                case 206:
                    RestoreDefaults();
                    return Ok();
                case 207 when !IsGroupA:
                    return Ok(F32(_highAlarmCurrent));
                case 208 when !IsGroupA:
                    var alarmCurrent = ToF32(data, 0);
                    if (alarmCurrent < 21.5f) return (TooSmall, Array.Empty<byte>());
                    if (alarmCurrent > 23f) return (TooLarge, Array.Empty<byte>());
                    _highAlarmCurrent = alarmCurrent;
                    return Ok(F32(_highAlarmCurrent));
                case 210:
                    return Ok(new byte[] { 0x5A, 0x3C, 0xC3, 0xA5, 0, 1, 0 });
                case 213:
                    var password = (uint)((data[0] << 24) | (data[1] << 16) | (data[2] << 8) | data[3]);
                    if (!_writeProtected) (_password, _writeProtected) = (password, true);
                    else if (password == _password) _writeProtected = false;
                    else return (AccessRestricted, Array.Empty<byte>());
                    return Ok(new[] { (byte)(_writeProtected ? 1 : 0) });
                case 214 when !IsGroupA:
                    return Ok(new[] { _sensorType, _scheme, _mathType });
                case 215 when !IsGroupA:
                    (_sensorType, _scheme, _mathType) = (data[0], data[1], data[2]);
                    return Ok(data.Take(3));
                case 216:
                    return Ok((HasKvdPrefix ? new byte[] { 1 } : Array.Empty<byte>()).Concat(new[] { _calculationType }).Concat(F64(_kvdA)).Concat(F64(_kvdB)).Concat(F64(_kvdR0)));
                case 217:
                    var offset = HasKvdPrefix ? 1 : 0;
                    (_calculationType, _kvdA, _kvdB, _kvdR0) = (data[offset], ToF64(data, offset + 1), ToF64(data, offset + 9), ToF64(data, offset + 17));
                    return Ok(data);
                case 218:
                    _coldJunctionEnabled = data[0] == 1;
                    return Ok(data.Take(1));
                case 219 when IsGroupA:
                    return Ok(new[] { _sensorType });
                case 220 when IsGroupA:
                    _sensorType = data[0];
                    return Ok(data.Take(1));
                case 222:
                    return Ok(new[] { (byte)(_setErrorIfSensorMalfunction ? 1 : 0) });
                case 223:
                    _setErrorIfSensorMalfunction = data[0] == 1;
                    return Ok(data.Take(1));
                case 227:
                    return Ok(F32(_factoryMin).Concat(F32(_factoryMax)).Concat(F32(_userMin)).Concat(F32(_userMax)));
                case 228:
                    _userMin = _userMax = PrimaryValue;
                    return Ok();
                case 229:
                    (_simulation, _simulationValue) = (data[0] == 1, ToF32(data, 1));
                    return Ok(new[] { (byte)(_simulation ? 1 : 0) }.Concat(F32(_simulationValue)));
                default:
                    return (NotImplemented, Array.Empty<byte>());
            }
        }

        private IEnumerable<byte> Identity()
        {
            var identity = new List<byte> { 0xFE, Manufacturer, (byte)DeviceId, 5, HartRevision, 1, SoftwareRevision, 0x08, 0 };
            identity.AddRange(_uid);
            if (HartRevision == 7)
            {
                identity.AddRange(new byte[] { 5, 0, 0, 1, 0, 0x60, 0xB2, 0, 0, 0 });
            }
            return identity;
        }

        private static (byte, byte[]) Ok(IEnumerable<byte> data = null) => (0, (data ?? Array.Empty<byte>()).ToArray());

        private static IEnumerable<byte> F32(float value) => BitConverter.GetBytes(value).Reverse();

        private static IEnumerable<byte> F64(double value) => BitConverter.GetBytes(value).Reverse();

        private static float ToF32(byte[] data, int index) => BitConverter.ToSingle(data.Skip(index).Take(4).Reverse().ToArray(), 0);

        private static double ToF64(byte[] data, int index) => BitConverter.ToDouble(data.Skip(index).Take(8).Reverse().ToArray(), 0);

        /// <summary>
        /// HART packed ASCII: 6 bits a character, 4 characters in 3 bytes, padded with spaces.
        /// </summary>
        private static byte[] Pack(string text, int length)
        {
            var characters = Encoding.ASCII.GetBytes(text.PadRight(length).ToUpperInvariant());
            var packed = new byte[length * 3 / 4];
            for (var i = 0; i < length; i += 4)
            {
                var bits = characters.Skip(i).Take(4).Aggregate(0, (sum, c) => (sum << 6) | (c & 0x3F));
                packed[i / 4 * 3] = (byte)(bits >> 16);
                packed[i / 4 * 3 + 1] = (byte)(bits >> 8);
                packed[i / 4 * 3 + 2] = (byte)bits;
            }
            return packed;
        }
    }
}
