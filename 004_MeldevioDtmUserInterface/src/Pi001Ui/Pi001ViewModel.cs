/*
 * Serves as the view model for a family of measuring devices identified by DeviceId. It exposes
 * bindable parameter containers, option lists and RelayCommands, and every device operation is
 * delegated to a single Pi001Function. The constructor fixes the per-model option lists from the
 * DeviceId, wires the commands and sets the current-loop validator. Initialize then runs a fixed
 * sequence of reads, some of which depend on the model, and Release hands teardown to the function
 * object. The containers are the state shared between the view and the function: commands read
 * values from them at execution time.
 */
using Fdt.Dtm.Network.Hart;
using Meldevio.Device.Dtm;
using Meldevio.Device.Dtm.ParametersViewModel;
using Shared;
using Shared.Enums;
using Shared.ParametersViewModels;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Meldevio.Dtm.UserInterface.Pi001Ui
{
    public class Pi001ViewModel : DeviceViewModel
    {
        #region Serializable

        /// <summary>
        /// Set once in the constructor and never changed afterwards; the option lists, the command
        /// set and the model-specific reads in Initialize all branch on it.
        /// </summary>
        public DeviceId DeviceId { get; }

        /// <summary>
        /// The containers in this region are what the view binds to. Apart from the initial values
        /// given here and the validator set in the constructor, this class never writes their
        /// contents; it only reads from them when a command runs.
        /// </summary>
        public DeviceParametersContainer<DeviceInfo> DeviceInfo { get; } = new DeviceParametersContainer<DeviceInfo>();

        public DeviceParametersContainer<AdditionalDeviceInfo> AdditionalDeviceInfo { get; } =
            new DeviceParametersContainer<AdditionalDeviceInfo>();

        /// <summary>
        /// This list and the next three are filled once in the constructor from DeviceId. Any model
        /// the Get…List switches do not name makes the constructor throw.
        /// </summary>
        public IEnumerable<TransferFunction> TransferFunctionList { get; }

        public IEnumerable<SensorType> SensorTypeList { get; }

        public IEnumerable<SensorConnectionScheme> SensorConnectionSchemeList { get; }

        public IEnumerable<AlarmLevel> AlarmLevelList { get; }

        /// <summary>
        /// This list and the next do not depend on the model. Enum.GetValues returns members in
        /// order of their underlying values, and ToList materializes the result once, so bindings
        /// that enumerate it repeatedly see the same list.
        /// </summary>
        public IEnumerable<MeasurementsAdjustmentType> MeasurementAdjustmentTypeList { get; } =
            Enum.GetValues(typeof(MeasurementsAdjustmentType)).Cast<MeasurementsAdjustmentType>().ToList();

        public IEnumerable<SensorCalculationType> SensorCalculationTypeList { get; } =
            Enum.GetValues(typeof(SensorCalculationType)).Cast<SensorCalculationType>().ToList();

        /// <summary>
        /// Holds the polling addresses from 0 up to one less than the model's count, for example 0
        /// to 15 for a 16-address model.
        /// </summary>
        public IEnumerable<byte> PollingAddressesList { get; }

        public DeviceParametersContainer<Measure> Measure { get; } = new DeviceParametersContainer<Measure>();

        public DeviceParametersContainer<MeasureSettings> MeasureSettings { get; } =
            new DeviceParametersContainer<MeasureSettings>();

        public DeviceParametersContainer<PvSimulation> PvSimulation { get; } =
            new DeviceParametersContainer<PvSimulation>();

        public DeviceParametersContainer<bool> IsColdJunctionEnabled { get; } = new DeviceParametersContainer<bool>();

        public DeviceParametersContainer<SensorSettings> SensorSettings { get; } =
            new DeviceParametersContainer<SensorSettings>();

        /// <summary>
        /// Starts at 4.0, the lower bound the constructor's validator accepts, so the initial value
        /// is already in range.
        /// </summary>
        public DeviceParametersContainer<FloatInput> CurrentLoopInput { get; } =
            new DeviceParametersContainer<FloatInput>{DeviceParameters = new FloatInput{Value = 4.0f}};

        public DeviceParametersContainer<AlarmLevelSettings> AlarmLevelSettings { get; } =
            new DeviceParametersContainer<AlarmLevelSettings>();

        /// <summary>
        /// Created with an AdditionalDeviceSettings already in place, as are PasswordSettings and
        /// MeasurementsAdjustment. Containers such as DeviceInfo and PvSimulation are built with no
        /// initializer at all.
        /// </summary>
        public DeviceParametersContainer<AdditionalDeviceSettings> AdditionalDeviceSettings1 { get; } =
            new DeviceParametersContainer<AdditionalDeviceSettings>
            {
                DeviceParameters = new AdditionalDeviceSettings()
            };

        public DeviceParametersContainer<PasswordSettings> PasswordSettings { get; } =
            new DeviceParametersContainer<PasswordSettings> {DeviceParameters = new PasswordSettings()};

        public DeviceParametersContainer<AdditionalDeviceStatus> AdditionalDeviceStatus { get; } =
            new DeviceParametersContainer<AdditionalDeviceStatus>();

        public DeviceParametersContainer<PeakDetectorStatus> PeakDetectorStatus { get; } =
            new DeviceParametersContainer<PeakDetectorStatus>();

        public DeviceParametersContainer<object> AdditionalDeviceSettings2 { get; } =
            new DeviceParametersContainer<object>();

        public DeviceParametersContainer<MeasurementsAdjustment> MeasurementsAdjustment { get; } =
            new DeviceParametersContainer<MeasurementsAdjustment>
                {DeviceParameters = new MeasurementsAdjustment()};

        public DeviceParametersContainer<KvdFunctionParameters> KvdFunctionParameters { get; } =
            new DeviceParametersContainer<KvdFunctionParameters>();

        #endregion

        /// <summary>
        /// The only path to the device. Every command, Initialize and Release call through it, and
        /// the constructor guarantees it is not null.
        /// </summary>
        private readonly Pi001Function _function;

        /// <summary>
        /// The order matters. The function is checked before anything else, the commands are built,
        /// the option lists are derived (and may throw for an unsupported model), the validator is
        /// attached, and only then is CheckIsConnected called.
        /// </summary>
        public Pi001ViewModel(Pi001Function function, DeviceId deviceId)
        {
            // The commands capture this instance and read _function when they execute, so a null
            // here would only surface later. Throwing here stops that from happening.
            _function = function ?? throw new ArgumentNullException(nameof(function));
            DeviceId = deviceId;
            CreateCommands();

            // Each of these helpers throws ArgumentOutOfRangeException for a DeviceId outside
            // PhE01–PhE04 and Pi002, so the object is never built for other models.
            TransferFunctionList = GetTransferFunctionList(deviceId);
            SensorTypeList = GetSensorTypeList(deviceId);
            SensorConnectionSchemeList = GetSensorConnectionSchemeList(deviceId);
            AlarmLevelList = GetAlarmLevelList(deviceId);
            PollingAddressesList = GetPollingAddressesList(deviceId);

            // The lambda returns null for a value from 4.0 to 20.0 inclusive and a message string
            // otherwise. For example, 3.9 or 20.5 yield the message, while 4.0 and 20.0 pass.
            CurrentLoopInput.DeviceParameters.SetValidator(value =>
            {
                if (value < 4.0f || value > 20.0f)
                    return "Значение не может быть меньше 4 мА или больше 20 мА";
                return null;
            });
            // Runs last, after every command, list and validator is in place.
            _function.CheckIsConnected();
        }

        /// <summary>
        /// PhE02 and PhE01 get 16 polling addresses. PhE04, PhE03 and Pi002 get 64.
        /// </summary>
        private static IEnumerable<byte> GetPollingAddressesList(DeviceId deviceId)
        {
            int itemCount;
            switch (deviceId)
            {
                case DeviceId.PhE02:
                case DeviceId.PhE01:
                    itemCount = 16;
                    break;

                case DeviceId.PhE04:
                case DeviceId.PhE03:
                case DeviceId.Pi002:
                    itemCount = 64;
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(deviceId));
            }
            // Range(0, itemCount) gives 0 to itemCount-1, so a 64-address model gets 0 to 63.
            // Every value fits in a byte, so the cast cannot wrap.
            return Enumerable.Range(0, itemCount).Select(item => (byte) item).ToList();
        }

        private static IEnumerable<AlarmLevel> GetAlarmLevelList(DeviceId deviceId)
        {
            switch (deviceId)
            {
                case DeviceId.PhE02:
                case DeviceId.PhE01:
                case DeviceId.PhE04:
                case DeviceId.PhE03:
                case DeviceId.Pi002:
                    return new List<AlarmLevel> { AlarmLevel.Disabled, AlarmLevel.Enabled };

                // All five supported models share the same two alarm levels. Any other id throws,
                // and the exception propagates out of the constructor.
                default:
                    throw new ArgumentOutOfRangeException(nameof(deviceId));
            }
        }

        /// <summary>
        /// PhE04 allows only the one thermocouple scheme, and PhE02, PhE01 and PhE03 allow only the
        /// two-wire scheme. Only Pi002 offers the full set.
        /// </summary>
        private static IEnumerable<SensorConnectionScheme> GetSensorConnectionSchemeList(DeviceId deviceId)
        {
            switch (deviceId)
            {
                case DeviceId.PhE04:
                    return new List<SensorConnectionScheme>
                    {
                        SensorConnectionScheme.TC2
                    };

                case DeviceId.PhE02:
                case DeviceId.PhE01:
                case DeviceId.PhE03:
                    return new List<SensorConnectionScheme>
                    {
                        SensorConnectionScheme.TR2
                    };

                case DeviceId.Pi002:
                    return new List<SensorConnectionScheme>
                    {
                        SensorConnectionScheme.TR2,
                        SensorConnectionScheme.TR3,
                        SensorConnectionScheme.TR4,
                        SensorConnectionScheme.TC2,
                        SensorConnectionScheme.TR22,
                        SensorConnectionScheme.TC_Ext,
                        SensorConnectionScheme.TC
                    };

                // Reached for any DeviceId outside the five models handled above.
                default:
                    throw new ArgumentOutOfRangeException(nameof(deviceId));
            }
        }

        /// <summary>
        /// PhE02 and PhE04 share the thermocouple list, and PhE01 and PhE03 share the
        /// resistance-style list.
        /// </summary>
        private static IEnumerable<SensorType> GetSensorTypeList(DeviceId deviceId)
        {
            switch (deviceId)
            {
                case DeviceId.PhE02:
                case DeviceId.PhE04:
                    return new List<SensorType>
                    {
                        SensorType.PPR,
                        SensorType.PPS,
                        SensorType.PRB,
                        SensorType.GKG,
                        SensorType.MKT,
                        SensorType.XKE,
                        SensorType.XAK,
                        SensorType.HHN,
                        SensorType.A1,
                        SensorType.A2,
                        SensorType.A3,
                        SensorType.XKL,
                        SensorType.MKM
                    };

                // A1 appears in both this list and the thermocouple list above, so it can be
                // chosen on all four PhE models.
                case DeviceId.PhE01:
                case DeviceId.PhE03:
                    return new List<SensorType>
                    {
                        SensorType.A1,
                        SensorType.Pt100,
                        SensorType.M50,
                        SensorType.M100,
                        SensorType.P100,
                        SensorType.P1000,
                        SensorType.Ni100,
                        SensorType.Ni500,
                        SensorType.Ni1000,
                        SensorType.Resistance,
                        SensorType.P500,
                        SensorType.Pt1000,
                        SensorType.P50,
                        SensorType.Pt50,
                        SensorType.Pt500
                    };

                case DeviceId.Pi002:
                    // Pi002 offers every SensorType member except Nothing. A member added to the
                    // enum shows up for this model automatically.
                    return Enum.GetValues(typeof(SensorType)).Cast<SensorType>().Except(new List<SensorType> { SensorType.Nothing }).ToList();

                default:
                    throw new ArgumentOutOfRangeException(nameof(deviceId));
            }
        }

        /// <summary>
        /// Every supported model gets the same two transfer functions. The switch exists only to
        /// reject unknown models with an exception.
        /// </summary>
        private static IEnumerable<TransferFunction> GetTransferFunctionList(DeviceId deviceId)
        {
            switch (deviceId)
            {
                case DeviceId.PhE02:
                case DeviceId.PhE01:
                case DeviceId.PhE03:
                case DeviceId.PhE04:
                case DeviceId.Pi002:
                    return new List<TransferFunction>
                    {
                        TransferFunction.Linear,
                        TransferFunction.SquareRoot
                    };

                default:
                    throw new ArgumentOutOfRangeException(nameof(deviceId));
            }
        }

        /// <summary>
        /// Each command is a thin wrapper with a parameter it ignores. Commands that need a value
        /// read it from a container when they execute, not when they are created here, so they
        /// always use whatever the view has bound at that moment.
        /// </summary>
        private void CreateCommands()
        {
            ReadAdditionalInfoCommand = new RelayCommand(_ => _function.ReadAdditionalInfo());
            WriteAdditionalInfoCommand = new RelayCommand(_ => _function.WriteAdditionalInfo());
            ReadMeasureCommand = new RelayCommand(_ => _function.ReadMeasure());
            ReadMeasureSettingsCommand = new RelayCommand(_ => _function.ReadMeasureSettings());
            WriteMeasureSettingsCommand = new RelayCommand(_ => _function.WriteMeasureSettings());
            // The enable and disable commands differ only in the first argument; both pass true as
            // the second.
            EnableColdJunctionCommand = new RelayCommand(_ => _function.ChangeColdJunctionState(true, true));
            DisableColdJunctionCommand = new RelayCommand(_ => _function.ChangeColdJunctionState(false, true));
            ReadSensorSettingsCommand = new RelayCommand(_ => _function.ReadSensorSettings());
            WriteSensorSettingsCommand = new RelayCommand(_ => _function.WriteSensorSettings());
            // Reads CurrentLoopInput's value at execution time and passes it on directly. The
            // lambda itself does not consult the validator set in the constructor.
            SetCurrentLoopValueCommand = new RelayCommand(_ => _function.SetCurrentLoopValue(CurrentLoopInput.DeviceParameters.Value));
            // The percentage presets map 0–100% onto the 4–20 mA span as 4 + 16 × p. For example,
            // 25% gives 4 + 16 × 0.25 = 8.0, and 75% gives 4 + 16 × 0.75 = 16.0.
            SetCurrentLoopValue0PercentCommand = new RelayCommand(_ => _function.SetCurrentLoopValue(4.0f));
            SetCurrentLoopValue25PercentCommand = new RelayCommand(_ => _function.SetCurrentLoopValue(8.0f));
            SetCurrentLoopValue50PercentCommand = new RelayCommand(_ => _function.SetCurrentLoopValue(12.0f));
            SetCurrentLoopValue75PercentCommand = new RelayCommand(_ => _function.SetCurrentLoopValue(16.0f));
            SetCurrentLoopValue100PercentCommand = new RelayCommand(_ => _function.SetCurrentLoopValue(20.0f));
            // Passes 0.0 as a literal, outside the 4–20 range. This value does not go through
            // CurrentLoopInput, so the validator there is not involved.
            DisableFixedCurrentLoopCommand = new RelayCommand(_ => _function.SetCurrentLoopValue(0.0f));
            ReadAlarmLevelSettingsCommand = new RelayCommand(_ => _function.ReadAlarmSettings());
            WriteAlarmLevelSettingsCommand = new RelayCommand(_ => _function.WriteAlarmSettings());
            WriteAssemblyNumberCommand = new RelayCommand(_ => _function.WriteAssemblyNumber());
            WritePollingAddressCommand = new RelayCommand(_ => _function.WritePollingAddress());
            WritePasswordCommand = new RelayCommand(_ => _function.WritePassword());
            ReadAdditionalDeviceStatusCommand = new RelayCommand(_ => _function.ReadAdditionalDeviceStatus());
            ReadPeakDetectorCommand = new RelayCommand(_ => _function.ReadPeakDetector());
            ResetPeakDetectorCommand = new RelayCommand(_ => _function.ResetPeakDetector());
            RebootDeviceCommand = new RelayCommand(_ => _function.RebootDevice());
            ResetDeviceToFactoryCommand = new RelayCommand(_ => _function.ResetDeviceToFactory());
            ReadRawPvCommand = new RelayCommand(_ => _function.ReadRawPv());
            AdjustMeasurmentCommand = new RelayCommand(_ => _function.AdjustMeasurment());
            ResetMeasuremntsAdjustmentCommand = new RelayCommand(_ => _function.ResetMeasurementsAdjustment());
            // Passes true together with the value read from
            // PvSimulation.DeviceParameters.PvValueInput when the command runs.
            SetPvSimulationValueCommand =
                new RelayCommand(_ => _function.SetPvSimulationValue(true, PvSimulation.DeviceParameters.PvValueInput.Value));
            // This is the same call that Initialize makes before its first measurement read.
            DisablePvSimulationCommand = new RelayCommand(_ => _function.SetPvSimulationValue(false, 0.0f));
            ReadKvdFunctionParametersCommand = new RelayCommand(_ => _function.ReadKvdFunctionParameters());
            WriteKvdFunctionParametersCommand = new RelayCommand(_ => _function.WriteKvdFunctionParameters());
        }

        /// <summary>
        /// The steps run in order, one after another. Device info and additional info are read
        /// first, PV simulation is then switched off, and only after that are the measure and
        /// settings groups read. The model-specific reads sit between the shared ones.
        /// </summary>
        public override void Initialize()
        {
            _function.ReadDeviceInfo();
            _function.ReadAdditionalInfo();
            // Placed before ReadMeasure so that the measurements read next are taken with
            // simulation turned off.
            _function.SetPvSimulationValue(false, 0.0f);
            _function.ReadMeasure();
            _function.ReadMeasureSettings();
            // Only these models read the cold junction state, and only the models on the next
            // check read Kvd parameters. Pi002 is in both sets. A new DeviceId must be added to
            // whichever checks apply.
            if (DeviceId == DeviceId.PhE01 || DeviceId == DeviceId.PhE03 || DeviceId == DeviceId.Pi002)
                _function.ReadColdJunctionState();
            // Runs for every model, between the two model-specific checks.
            _function.ReadSensorSettings();
            if (DeviceId == DeviceId.PhE02 || DeviceId == DeviceId.PhE04 || DeviceId == DeviceId.Pi002)
                _function.ReadKvdFunctionParameters();
            // These four reads run for every model once the model-specific reads are done.
            _function.ReadAlarmSettings();
            _function.ReadWriteProtection();
            _function.ReadPeakDetector();
            _function.ReadAdditionalDeviceStatus();
        }

        /// <summary>
        /// Teardown belongs to the function object; this view model holds nothing else to release.
        /// </summary>
        public override void Release()
        {
            _function.Release();
        }

        #region VmStatus

        /// <summary>
        /// Backing field for DeviceStatus. The setter goes through SetAndNotifyProperty rather than
        /// assigning the field directly.
        /// </summary>
        private DeviceStatus _deviceStatus;

        public DeviceStatus DeviceStatus
        {
            get => _deviceStatus;
            set => SetAndNotifyProperty(ref _deviceStatus, value);
        }

        #endregion

        #region VmCommands

        /// <summary>
        /// The command properties have private setters and are assigned only in CreateCommands,
        /// which the constructor calls once. They are therefore all non-null by the time the
        /// constructor finishes.
        /// </summary>
        public RelayCommand ReadAdditionalInfoCommand { get; private set; }
        public RelayCommand WriteAdditionalInfoCommand { get; private set; }

        public RelayCommand ReadMeasureCommand { get; private set; }

        public RelayCommand ReadMeasureSettingsCommand { get; private set; }
        public RelayCommand WriteMeasureSettingsCommand { get; private set; }

        public RelayCommand EnableColdJunctionCommand { get; private set; }
        public RelayCommand DisableColdJunctionCommand { get; private set; }

        public RelayCommand ReadSensorSettingsCommand { get; private set; }
        public RelayCommand WriteSensorSettingsCommand { get; private set; }

        public RelayCommand SetCurrentLoopValueCommand { get; private set; }
        public RelayCommand SetCurrentLoopValue0PercentCommand { get; private set; }
        public RelayCommand SetCurrentLoopValue25PercentCommand { get; private set; }
        public RelayCommand SetCurrentLoopValue50PercentCommand { get; private set; }
        public RelayCommand SetCurrentLoopValue75PercentCommand { get; private set; }
        public RelayCommand SetCurrentLoopValue100PercentCommand { get; private set; }
        public RelayCommand DisableFixedCurrentLoopCommand { get; private set; }

        public RelayCommand ReadAlarmLevelSettingsCommand { get; private set; }
        public RelayCommand WriteAlarmLevelSettingsCommand { get; private set; }
        public RelayCommand WriteAssemblyNumberCommand { get; private set; }
        public RelayCommand WritePollingAddressCommand { get; private set; }
        public RelayCommand WritePasswordCommand { get; private set; }
        public RelayCommand ReadAdditionalDeviceStatusCommand { get; private set; }
        public RelayCommand ReadPeakDetectorCommand { get; private set; }
        public RelayCommand ResetPeakDetectorCommand { get; private set; }
        public RelayCommand RebootDeviceCommand { get; private set; }
        public RelayCommand ResetDeviceToFactoryCommand { get; private set; }

        public RelayCommand ReadRawPvCommand { get; private set; }
        public RelayCommand AdjustMeasurmentCommand { get; private set; }
        public RelayCommand ResetMeasuremntsAdjustmentCommand { get; private set; }

        public RelayCommand SetPvSimulationValueCommand { get; private set; }

        public RelayCommand DisablePvSimulationCommand { get; private set; }

        public RelayCommand ReadKvdFunctionParametersCommand { get; private set; }

        public RelayCommand WriteKvdFunctionParametersCommand { get; private set; }

        #endregion
    }
}
