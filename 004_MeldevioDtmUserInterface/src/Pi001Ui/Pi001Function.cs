/*
 * Acts as the device user-interface function: it picks a device identifier from the product name,
 * builds the view and its view model, and exposes one public method per device action for the view
 * model to call. Most actions go through the inherited StartSendOperation. Each call passes an
 * operation name, a caption, a request message, the view-model section it targets, usually a
 * handler that copies response data into that section, and for writes a second callback that calls
 * the matching read method. Incoming event messages update connection, message and status state on
 * the same view model. CreateUserInterface must run before any other member here, because only it
 * assigns _viewModelInternal.
 */
using System;
using System.Windows;
using Fdt;
using Fdt.Deployment;
using Fdt.Dtm;
using Fdt.Dtm.CommonComponent.Contract.Configuration;
using Fdt.Dtm.CommonComponent.Contract.DtmOperations;
using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;
using Meldevio.Device.Dtm;
using Meldevio.Device.Dtm.Messages;
using Shared;
using Shared.Enums;
using Shared.Messages;
using Shared.ParametersViewModels;
using DeviceInfo = Meldevio.Device.Dtm.ParametersViewModel.DeviceInfo;
using AlarmLevelSettings = Meldevio.Device.Dtm.AlarmLevelSettings;

namespace Meldevio.Dtm.UserInterface.Pi001Ui
{
    /// <summary>
    /// The attributes register the class as a user-interface function of the hosting framework with
    /// the control type shown. The class keeps one typed view model that every operation below
    /// reads from and writes into.
    /// </summary>
    [DtmUserInterfaceFunction(1)]
    [DtmUserInterfaceFunctionControl(UiControlType.Fdt)]
    public class Pi001Function : DeviceUiFunction
    {
        /// <summary>
        /// Typed reference to the view model that was also stored in the base _viewModel. It stays
        /// null until CreateUserInterface assigns it, so events or operations that arrive earlier
        /// fail with a null reference.
        /// </summary>
        private Pi001ViewModel _viewModelInternal;

        /// <summary>
        /// Only sets the label shown for this function; all other setup waits until
        /// CreateUserInterface.
        /// </summary>
        protected override void Initialize()
        {
            DtmSystemGuiLabel = "ПИ-001";
        }

        /// <summary>
        /// Handles the messages of one batch in list order. Each recognized type maps to exactly
        /// one view-model property or the base disconnection flag.
        /// </summary>
        protected override void ProcessDtmEvents(FdtList<DtmEventMessage> eventMessages)
        {
            foreach (var eventMessage in eventMessages)
            {
                // Every incoming message is logged with its runtime type before dispatch, at
                // warning level regardless of content.
                _logger.LogWarning(this, $"{eventMessage.GetType()} received.");

                switch (eventMessage)
                {
                    // The pattern match binds the typed message, so each case reads only that
                    // message's own fields.
                    case UpdateConnectionStatusMessage message:
                        _viewModelInternal.IsConnected = message.IsConnected;
                        break;

                    case UpdateLastMessage message:
                        _viewModelInternal.AddMessage(message.LastMessage, message.IsError);
                        break;

                    case UpdateDeviceStatusMessage message:
                        _viewModelInternal.DeviceStatus = message.DeviceStatus;
                        break;

                    // This case writes the inherited flag rather than the view model, so the base
                    // class can see whether a disconnection is under way.
                    case IsDisconnectionInProgressMessage message:
                        _isDisconnectionInProgress = message.IsDisconnectionInProgress;
                        break;

                    // An unrecognized message type throws and ends the loop. Any later messages in
                    // the same batch are then left unprocessed.
                    default:
                        throw new NotImplementedException();
                }
            }
        }

        /// <summary>
        /// Maps the DTM product name to a DeviceId, creates the view model and view, and names the
        /// operation group that Release and Close use.
        /// </summary>
        protected override object CreateUserInterface()
        {
            // The match is exact and ordinal. A name that differs in any character falls through
            // to the default case.
            var deviceName = _uiComponent.GetDtmTypeInfo().ProductName;

            DeviceId deviceId;
            switch (deviceName)
            {
                case "ПИ-001-ПЕ/УПЕ HART 7":
                    deviceId = DeviceId.PhE04;
                    break;

                case "ПИ-001-ПЕ/УПЕ HART 5":
                    deviceId = DeviceId.PhE02;
                    break;

                case "ПИ-001-ПС/УПС HART 5":
                    deviceId = DeviceId.PhE01;
                    break;

                case "ПИ-001-ПС/УПС HART 7":
                    deviceId = DeviceId.PhE03;
                    break;

                case "ПИ-001-УП":
                    deviceId = DeviceId.Pi002;
                    break;

                // An unknown product name throws before the view model is built, so no view is
                // returned and _viewModelInternal stays null.
                default:
                    throw new InvalidOperationException();
            }

            // The same instance goes into both fields. The typed field gives this class direct
            // access, and the base field and the view's DataContext share the same object, so
            // changes made here show in the view.
            _viewModelInternal = new Pi001ViewModel(this, deviceId);
            _viewModel = _viewModelInternal;
            var view = new Pi001View { DataContext = _viewModel };

            // This group name is set only here, after the view is built. Release and Close pass
            // it, so they rely on CreateUserInterface having run.
            _operationsGroupName = "pi001OperationsGroup";
            return view;
        }

        /// <summary>
        /// Runs synchronously in the named group and clears the device data held by the view model.
        /// Sections fed from device responses are set to null, while user inputs are reset to fixed
        /// starting values instead of nulled, because their DeviceParameters objects are
        /// dereferenced here.
        /// </summary>
        public override void Release()
        {
            var operation = new DtmOperation(nameof(Release), _ =>
            {
                _viewModelInternal.DeviceStatus = null;
                _viewModelInternal.DeviceInfo.DeviceParameters = null;
                _viewModelInternal.AdditionalDeviceInfo.DeviceParameters = null;
                _viewModelInternal.Measure.DeviceParameters = null;
                _viewModelInternal.MeasureSettings.DeviceParameters = null;
                _viewModelInternal.SensorSettings.DeviceParameters = null;
                _viewModelInternal.AlarmLevelSettings.DeviceParameters = null;
                // From here on, inputs are assigned through their existing DeviceParameters
                // objects, which therefore must not be null when Release runs.
                _viewModelInternal.CurrentLoopInput.DeviceParameters.Value = 4.0f;
                _viewModelInternal.PasswordSettings.DeviceParameters.Password.Value = 123u;
                _viewModelInternal.AdditionalDeviceSettings1.DeviceParameters.AssemblyNumberInput.Value = 0;
                _viewModelInternal.AdditionalDeviceSettings1.DeviceParameters.PollingAddressToWrite = 0;
                _viewModelInternal.PeakDetectorStatus.DeviceParameters = null;
                _viewModelInternal.AdditionalDeviceStatus.DeviceParameters = null;
                _viewModelInternal.PvSimulation.DeviceParameters = null;
                _viewModelInternal.MeasurementsAdjustment.DeviceParameters.MeasurementsAdjustmentType = default;
                _viewModelInternal.MeasurementsAdjustment.DeviceParameters.DeviceMeasurement.Value = 0f;
                _viewModelInternal.MeasurementsAdjustment.DeviceParameters.EtalonValue.Value = 0f;
            });

            // Putting this in the group means Close's CancelAll and WaitAll also cover this reset.
            _dtmOperation.Start(_operationsGroupName, operation, DtmOperationExecutionType.Sync, DtmOperationThreadType.Any);
        }

        /// <summary>
        /// Cancels first and then waits, so WaitAll returns once every operation in the group has
        /// either finished or stopped after cancellation.
        /// </summary>
        protected override void Close()
        {
            _dtmOperation.CancelAll(_operationsGroupName);
            _dtmOperation.WaitAll(_operationsGroupName);
        }

        /// <summary>
        /// Sends a read request and replaces the whole DeviceInfo parameter object with the one
        /// from the response.
        /// </summary>
        public void ReadDeviceInfo()
        {
            StartSendOperation<DeviceInfo, ReadDeviceInfoResponseMessage>(
                nameof(ReadDeviceInfo),
                "Считать информацию об устройстве",
                new ReadDeviceInfoRequestMessage(),
                _viewModelInternal.DeviceInfo,
                response =>
                {
                    _viewModelInternal.DeviceInfo.DeviceParameters = response.DeviceInfo;
                });
        }

        /// <summary>
        /// The operation name is a literal string rather than nameof. The handler replaces the
        /// additional-info parameters with the response object.
        /// </summary>
        public void ReadAdditionalInfo()
        {
            StartSendOperation<AdditionalDeviceInfo, ReadAdditionalDeviceInfoResponseMessage>(
                "ReadAdditionalDeviceInfo",
                "Считать дополнительную информацию об устройстве",
                new ReadAdditionalDeviceInfoRequestMessage(),
                _viewModelInternal.AdditionalDeviceInfo,
                response =>
                {
                    _viewModelInternal.AdditionalDeviceInfo.DeviceParameters = response.AdditionalDeviceInfo;
                });
        }

        /// <summary>
        /// Sends the current user-edited parameters and replaces them with the values the device
        /// returns. The trailing callback calls ReadAdditionalInfo.
        /// </summary>
        public void WriteAdditionalInfo()
        {
            StartSendOperation<AdditionalDeviceInfo, WriteAdditionalDeviceInfoResponseMessage>(
                "WriteAdditionalDeviceInfo",
                "Записать дополнительную информацию об устройстве",
                new WriteAdditionalDeviceInfoRequestMessage(_viewModelInternal.AdditionalDeviceInfo.DeviceParameters),
                _viewModelInternal.AdditionalDeviceInfo,
                response =>
                {
                    _viewModelInternal.AdditionalDeviceInfo.DeviceParameters = response.NewAdditionalDeviceInfo;
                }, () => ReadAdditionalInfo());
        }

        /// <summary>
        /// Read-only query. The whole Measure parameter object is replaced on each successful
        /// response.
        /// </summary>
        public void ReadMeasure()
        {
            StartSendOperation<Measure, ReadMeasureResponseMessage>(
                nameof(ReadMeasure),
                "Считать текущие измеренные данные",
                new ReadMeasureRequestMessage(),
                _viewModelInternal.Measure,
                response =>
                {
                    _viewModelInternal.Measure.DeviceParameters = response.Measure;
                });
        }

        /// <summary>
        /// Reads measurement settings into the same view-model section that WriteMeasureSettings
        /// later sends.
        /// </summary>
        public void ReadMeasureSettings()
        {
            StartSendOperation<MeasureSettings, ReadMeasureSettingsResponseMessage>(
                nameof(ReadMeasureSettings),
                "Считать настройки измерения",
                new ReadMeasureSettingsRequestMessage(),
                _viewModelInternal.MeasureSettings,
                response =>
                {
                    _viewModelInternal.MeasureSettings.DeviceParameters = response.MeasureSettings;
                });
        }

        /// <summary>
        /// Sends the edited settings object as it is. The device's returned settings overwrite it,
        /// and the trailing callback calls ReadMeasureSettings.
        /// </summary>
        public void WriteMeasureSettings()
        {
            StartSendOperation<MeasureSettings, WriteMeasureSettingsResponseMessage>(
                nameof(WriteMeasureSettings),
                "Записать настройки измерения",
                new WriteMeasureSettingsRequestMessage(_viewModelInternal.MeasureSettings.DeviceParameters),
                _viewModelInternal.MeasureSettings,
                response =>
                {
                    _viewModelInternal.MeasureSettings.DeviceParameters = response.NewMeasureSettings;
                }, () => ReadMeasureSettings());
        }

        /// <summary>
        /// Wraps the send in a synchronous operation so the optional confirmation dialog runs
        /// before the request. With useMessageBox false, as ReadColdJunctionState passes, no dialog
        /// is shown at all.
        /// </summary>
        public void ChangeColdJunctionState(bool enable, bool useMessageBox = true)
        {
            var operation = new DtmOperation(nameof(ChangeColdJunctionState), context =>
            {
                // Only disabling asks for confirmation. For enable the result stays Yes, so the
                // request is sent without a prompt.
                if (useMessageBox)
                {
                    // Yes is the default so that the check below passes whenever no dialog was
                    // shown.
                    var messageBoxResult = MessageBoxResult.Yes;
                    if (!enable)
                    {
                        messageBoxResult = _uiComponent.FrameUi.ShowMessageBox("Вы уверены что хотите отключить компенсацию ХС термоэлектрического преобразователя?\nОна будет автоматически включена при перезапуске устройства.", "", MessageBoxButton.YesNo);
                    }
                    // Any answer other than Yes, including a closed dialog, returns without
                    // sending the request.
                    if (messageBoxResult != MessageBoxResult.Yes)
                    {
                        return;
                    }
                }
                // The inner operation gets a distinct name with an Execution suffix. Its generic
                // argument is bool because the target section holds a plain flag, which the
                // handler replaces with the device's reported state.
                StartSendOperation<bool, ChangeColdJunctionStateResponseMessage>(
                    nameof(ChangeColdJunctionState) + "Execution",
                    "Включить/отключить компенсацию ХС",
                    new ChangeColdJunctionStateRequestMessage(enable),
                    _viewModelInternal.IsColdJunctionEnabled,
                    response =>
                    {
                        _viewModelInternal.IsColdJunctionEnabled.DeviceParameters = response.IsColdJunctionEnabled;
                    });
            });
            _dtmOperation.Start(operation, DtmOperationExecutionType.Sync);
        }

        /// <summary>
        /// Reads sensor settings and replaces the whole section with the response object.
        /// </summary>
        public void ReadSensorSettings()
        {
            StartSendOperation<SensorSettings, ReadSensorSettingsResponseMessage>(
                nameof(ReadSensorSettings),
                "Считать тип чувствительного элемента и схему включения",
                new ReadSensorSettingsRequestMessage(),
                _viewModelInternal.SensorSettings,
                response =>
                {
                    _viewModelInternal.SensorSettings.DeviceParameters = response.SensorSettings;
                });
        }

        /// <summary>
        /// Sends the edited sensor settings. The returned settings replace them, and the trailing
        /// callback calls ReadSensorSettings.
        /// </summary>
        public void WriteSensorSettings()
        {
            StartSendOperation<SensorSettings, WriteSensorSettingsResponseMessage>(
                nameof(WriteSensorSettings),
                "Записать тип чувствительного элемента и схему включения",
                new WriteSensorSettingsRequestMessage(_viewModelInternal.SensorSettings.DeviceParameters),
                _viewModelInternal.SensorSettings,
                response =>
                {
                    _viewModelInternal.SensorSettings.DeviceParameters = response.NewSensorSettings;
                }, () => ReadSensorSettings());
        }

        /// <summary>
        /// The value comes from the argument rather than from CurrentLoopInput. No response handler
        /// is given, so the view-model section is not updated from the response.
        /// </summary>
        public void SetCurrentLoopValue(float currentLoopValue)
        {
            StartSendOperation<FloatInput, SetCurrentLoopValueResponseMessage>(
                nameof(SetCurrentLoopValue),
                "Установить значение токовой петли",
                new SetCurrentLoopValueRequestMessage(currentLoopValue),
                _viewModelInternal.CurrentLoopInput);
        }

        /// <summary>
        /// After replacing the alarm settings, a range validator is attached to the high alarm
        /// input of the new object. Validators set on the previous object do not carry over, so
        /// this has to be done after each assignment.
        /// </summary>
        public void ReadAlarmSettings()
        {
            StartSendOperation<AlarmLevelSettings, ReadAlarmLevelSettingsResponseMessage>(
                nameof(ReadAlarmSettings),
                "Считать настройки уровня сигнала ошибки",
                new ReadAlarmLevelSettingsRequestMessage(),
                _viewModelInternal.AlarmLevelSettings,
                response =>
                {
                    _viewModelInternal.AlarmLevelSettings.DeviceParameters = response.AlarmLevelSettings;
                    // Example: 22.0 passes and returns null; 21.0 or 23.5 returns the error text.
                    _viewModelInternal.AlarmLevelSettings.DeviceParameters.HighAlarmCurrentInput.SetValidator((floatValue) =>
                    {
                        // Comparisons are strict, so the end values 21.5 and 23.0 themselves are
                        // accepted.
                        if (floatValue < 21.5 || floatValue > 23.0)
                        {
                            return "Значение тока не может быть менее 21.5 мА или более 23 мА.";
                        }
                        return null;
                    });
                });
        }

        /// <summary>
        /// Same pattern as the read. The response object replaces the sent settings, so the
        /// validator must be attached again. The trailing callback calls ReadAlarmSettings.
        /// </summary>
        public void WriteAlarmSettings()
        {
            StartSendOperation<AlarmLevelSettings, WriteAlarmLevelSettingsResponseMessage>(
                nameof(WriteAlarmSettings),
                "Записать настройки уровня сигнала ошибки",
                new WriteAlarmLevelSettingsRequestMessage(_viewModelInternal.AlarmLevelSettings.DeviceParameters),
                _viewModelInternal.AlarmLevelSettings,
                response =>
                {
                    _viewModelInternal.AlarmLevelSettings.DeviceParameters = response.NewAlarmLevelSettings;
                    // Same 21.5 to 23.0 inclusive range as in ReadAlarmSettings, reattached to the
                    // newly assigned object.
                    _viewModelInternal.AlarmLevelSettings.DeviceParameters.HighAlarmCurrentInput.SetValidator((floatValue) =>
                    {
                        if (floatValue < 21.5 || floatValue > 23.0)
                        {
                            return "Значение тока не может быть менее 21.5 мА или более 23 мА.";
                        }
                        return null;
                    });
                }, () => ReadAlarmSettings());
        }

        /// <summary>
        /// Sends only the assembly-number input value, not the whole settings object. The device's
        /// returned number is written back into the same input, and no re-read callback is given.
        /// </summary>
        public void WriteAssemblyNumber()
        {
            StartSendOperation<AdditionalDeviceSettings, WriteAssemblyNumberResponseMessage>(
                nameof(WriteAssemblyNumber),
                "Записать номер сборки",
                new WriteAssemblyNumberRequestMessage(_viewModelInternal.AdditionalDeviceSettings1.DeviceParameters.AssemblyNumberInput.Value),
                _viewModelInternal.AdditionalDeviceSettings1,
                response =>
                {
                    _viewModelInternal.AdditionalDeviceSettings1.DeviceParameters.AssemblyNumberInput.Value =
                        response.NewAssemblyNumber;
                });
        }

        /// <summary>
        /// Sends the pending polling address and stores the device's returned address in the same
        /// field. It shares the AdditionalDeviceSettings1 section with WriteAssemblyNumber.
        /// </summary>
        public void WritePollingAddress()
        {
            StartSendOperation<AdditionalDeviceSettings, WritePollingAddressResponseMessage>(
                nameof(WritePollingAddress),
                "Записать адрес опроса",
                new WritePollingAddressRequestMessage(_viewModelInternal.AdditionalDeviceSettings1.DeviceParameters.PollingAddressToWrite),
                _viewModelInternal.AdditionalDeviceSettings1,
                response =>
                {
                    _viewModelInternal.AdditionalDeviceSettings1.DeviceParameters.PollingAddressToWrite =
                        response.NewPollingAddress;
                });
        }

        /// <summary>
        /// Read-only query that replaces the whole additional-status section with the response.
        /// </summary>
        public void ReadAdditionalDeviceStatus()
        {
            StartSendOperation<AdditionalDeviceStatus, ReadAdditionalDeviceStatusResponseMessage>(nameof(ReadAdditionalDeviceStatus),
                "Считать дополнительные статусы устройства",
                new ReadAdditionalDeviceStatusRequestMessage(),
                _viewModelInternal.AdditionalDeviceStatus,
                response =>
                {
                    _viewModelInternal.AdditionalDeviceStatus.DeviceParameters = response.AdditionalDeviceStatus;
                });
        }

        /// <summary>
        /// Reads the peak detector values. ResetPeakDetector stores its response in the same
        /// section.
        /// </summary>
        public void ReadPeakDetector()
        {
            StartSendOperation<PeakDetectorStatus, ReadPeakDetectorResponseMessage>(nameof(ReadPeakDetector),
                "Считать пиковый детектор",
                new ReadPeakDetectorRequestMessage(),
                _viewModelInternal.PeakDetectorStatus,
                response =>
                {
                    _viewModelInternal.PeakDetectorStatus.DeviceParameters = response.PeakDetectorStatus;
                });
        }

        /// <summary>
        /// After a reset, the section shows whatever peak detector status the device returns in the
        /// reset response.
        /// </summary>
        public void ResetPeakDetector()
        {
            StartSendOperation<PeakDetectorStatus, ResetPeakDetectorResponseMessage>(nameof(ResetPeakDetector),
                "Сбросить значения пикового детектора",
                new ResetPeakDetectorRequestMessage(),
                _viewModelInternal.PeakDetectorStatus,
                response =>
                {
                    _viewModelInternal.PeakDetectorStatus.DeviceParameters = response.PeakDetectorStatus;
                });
        }

        /// <summary>
        /// Asks for confirmation inside a synchronous operation and sends the reboot only on Yes.
        /// The target section is AdditionalDeviceSettings2, and the response content is ignored.
        /// </summary>
        public void RebootDevice()
        {
            var operation = new DtmOperation(nameof(RebootDevice), context =>
            {
                // The dialog goes through the frame UI of the hosting component rather than a
                // direct WPF MessageBox call.
                var messageBoxResult = _uiComponent.FrameUi.ShowMessageBox("Вы уверены что хотите перезагрузить устройство?", "", MessageBoxButton.YesNo);
                if (messageBoxResult != MessageBoxResult.Yes)
                {
                    return;
                }
                StartSendOperation<object, RebootDeviceResponseMessage>(
                    nameof(RebootDevice) + "Execution",
                    "Перезагрузить устройство",
                    new RebootDeviceRequestMessage(),
                    _viewModelInternal.AdditionalDeviceSettings2,
                    _ =>
                    {
                        // Only for PhE02 and PhE04, the two IDs mapped from the first two product
                        // names, is the cold junction state read back. That read can re-enable it
                        // without a prompt.
                        if (_viewModelInternal.DeviceId == DeviceId.PhE02 ||
                            _viewModelInternal.DeviceId == DeviceId.PhE04)
                        {
                            ReadColdJunctionState();
                        }
                    });
            });
            _dtmOperation.Start(operation, DtmOperationExecutionType.Sync);
        }

        /// <summary>
        /// Same confirm-then-send flow as RebootDevice, with the factory-reset request and the same
        /// section.
        /// </summary>
        public void ResetDeviceToFactory()
        {
            var operation = new DtmOperation(nameof(ResetDeviceToFactory), context =>
            {
                var messageBoxResult = _uiComponent.FrameUi.ShowMessageBox("Вы уверены что хотите произвести сброс устройства на заводские настройки?", "", MessageBoxButton.YesNo);
                if (messageBoxResult != MessageBoxResult.Yes)
                {
                    return;
                }
                StartSendOperation<object, ResetDeviceToFactoryResponseMessage>(
                    nameof(ResetDeviceToFactory) + "Execution",
                    "Сбросить устройство до заводских настроек",
                    new ResetDeviceToFactoryRequestMessage(),
                    _viewModelInternal.AdditionalDeviceSettings2,
                    _ =>
                    {
                        // Same device check as after a reboot, so a factory reset on these two
                        // devices also triggers ReadColdJunctionState.
                        if (_viewModelInternal.DeviceId == DeviceId.PhE02 ||
                        _viewModelInternal.DeviceId == DeviceId.PhE04)
                        {
                            ReadColdJunctionState();
                        }
                    });
            });
            _dtmOperation.Start(operation, DtmOperationExecutionType.Sync);
        }

        /// <summary>
        /// Only the IsPasswordEnabled flag is updated. The rest of PasswordSettings, including the
        /// entered password, is left as it is.
        /// </summary>
        public void ReadWriteProtection()
        {
            StartSendOperation<PasswordSettings, ReadWriteProtectionResponseMessage>(
                nameof(ReadWriteProtection),
                "Считать состояние защиты от записи",
                new ReadWriteProtectionRequestMessage(),
                _viewModelInternal.PasswordSettings,
                response =>
                {
                    // The response field is named for write protection and is stored in the
                    // password-enabled flag.
                    _viewModelInternal.PasswordSettings.DeviceParameters.IsPasswordEnabled = response.IsWriteProtectionEnabled;
                });
        }

        /// <summary>
        /// Sends the entered password value. Afterwards only the enabled flag is updated from the
        /// response, and the trailing callback calls ReadWriteProtection.
        /// </summary>
        public void WritePassword()
        {
            StartSendOperation<PasswordSettings, WritePasswordResponseMessage>(
                nameof(WritePassword),
                "Записать/снять пароль защиты от записи",
                new WritePasswordRequestMessage(_viewModelInternal.PasswordSettings.DeviceParameters.Password.Value),
                _viewModelInternal.PasswordSettings,
                response =>
                {
                    _viewModelInternal.PasswordSettings.DeviceParameters.IsPasswordEnabled = response.IsWriteProtectionEnabled;
                }, () => ReadWriteProtection());
        }

        /// <summary>
        /// Reads the cold junction flag. If the device reports it off, the handler pauses and then
        /// enables it again without a prompt, so it ends up on whenever this read sees it off.
        /// </summary>
        public void ReadColdJunctionState()
        {
            StartSendOperation<bool, ReadColdJunctionStateResponseMessage>(nameof(ReadColdJunctionState),
                "Считать состояние компенсации ХС",
                new ReadColdJunctionStateRequestMessage(),
                _viewModelInternal.IsColdJunctionEnabled,
                response =>
                {
                    _viewModelInternal.IsColdJunctionEnabled.DeviceParameters = response.IsColdJunctionEnabled;
                    // The true branch is empty on purpose; no action is needed when the flag is
                    // already on.
                    if (_viewModelInternal.IsColdJunctionEnabled.DeviceParameters)
                    {
                        // Все нормально, ХС включен
                    }
                    else
                    {
                        // Blocks the current thread for 500 ms before sending the enable request.
                        System.Threading.Thread.Sleep(500);
                        ChangeColdJunctionState(true, useMessageBox: false);
                    }
                });
        }

        /// <summary>
        /// Fills only the DeviceMeasurement value of the adjustment parameters. AdjustMeasurment
        /// later sends that value alongside the reference value.
        /// </summary>
        public void ReadRawPv()
        {
            StartSendOperation<MeasurementsAdjustment, ReadRawPvResponseMessage>(nameof(ReadRawPv),
                "Считать необработанное значение PV",
                new ReadRawPvRequestMessage(),
                _viewModelInternal.MeasurementsAdjustment,
                response =>
                {
                    _viewModelInternal.MeasurementsAdjustment.DeviceParameters.DeviceMeasurement.Value = response.RawPvValue;
                });
        }

        /// <summary>
        /// Takes the adjustment type, the device reading and the reference value from the current
        /// parameters. The caption depends on the type: Zero gets one caption, any other type gets
        /// the other. No response handler is given.
        /// </summary>
        public void AdjustMeasurment()
        {
            var parameters = _viewModelInternal.MeasurementsAdjustment.DeviceParameters;
            StartSendOperation<MeasurementsAdjustment, AdjustMeasurementResponseMessage>(
                nameof(AdjustMeasurment),
                parameters.MeasurementsAdjustmentType == MeasurementsAdjustmentType.Zero ? "Подстроить ноль" : "Подстроить шкалу",
                new AdjustMeasurementRequestMessage(parameters.MeasurementsAdjustmentType, parameters.DeviceMeasurement.Value, parameters.EtalonValue.Value),
                _viewModelInternal.MeasurementsAdjustment);
        }

        /// <summary>
        /// After the device resets the coefficients, both the reference and device-measurement
        /// inputs are cleared to 0. The response content is ignored.
        /// </summary>
        public void ResetMeasurementsAdjustment()
        {
            StartSendOperation<MeasurementsAdjustment, ResetMeasurmentsAdjustmentResponseMessage>(
                nameof(ResetMeasurementsAdjustment),
                "Сбросить коэффициенты подстройки",
                new ResetMeasurmentsAdjustmentRequestMessage(),
                _viewModelInternal.MeasurementsAdjustment,
                _ =>
                {
                    _viewModelInternal.MeasurementsAdjustment.DeviceParameters.EtalonValue.Value = 0;
                    _viewModelInternal.MeasurementsAdjustment.DeviceParameters.DeviceMeasurement.Value = 0;
                });
        }

        /// <summary>
        /// Sends one request directly through SendRequests in an asynchronous operation, without
        /// StartSendOperation and without a view-model section.
        /// </summary>
        public void CheckIsConnected()
        {
            var operation = new DtmOperation(nameof(CheckIsConnected), context =>
            {
                // FdtList is the list type that SendRequests takes, even for a single request.
                var requests = new FdtList<DtmRequestMessage>
                {
                    new CheckIsConnectedRequestMessage()
                };

                var responses = SendRequests(requests);
                // IsConnected is updated only when exactly one response of the expected type comes
                // back. Otherwise it keeps its previous value.
                if (responses.Count == 1 && responses[0] is CheckIsConnectedResponseMessage response)
                {
                    _viewModelInternal.IsConnected = response.IsConnected;
                }
            });
            // Async execution, unlike the confirmation-based operations, which run Sync.
            _dtmOperation.Start(operation, DtmOperationExecutionType.Async);
        }

        /// <summary>
        /// The caption depends on enableSimulation. The device's returned simulation state replaces
        /// the whole section.
        /// </summary>
        public void SetPvSimulationValue(bool enableSimulation, float pvValue)
        {
            StartSendOperation<PvSimulation, SetPvSimulationValueResponseMessage>(
                nameof(SetPvSimulationValue),
                enableSimulation ? "Активировать симуляцию PV" : "Отключить симуляцию PV",
                new SetPvSimulationValueRequestMessage(enableSimulation, pvValue),
                _viewModelInternal.PvSimulation,
                response =>
                {
                    _viewModelInternal.PvSimulation.DeviceParameters = response.PvSimulation;
                });
        }

        /// <summary>
        /// Reads the parameters of the function with that abbreviation and replaces the whole
        /// section with the response object.
        /// </summary>
        public void ReadKvdFunctionParameters()
        {
            StartSendOperation<KvdFunctionParameters, ReadKvdFunctionParametersResponseMessage>(
                nameof(ReadKvdFunctionParameters),
                "Считать параметры функции КВД",
                new ReadKvdFunctionParametersRequestMessage(),
                _viewModelInternal.KvdFunctionParameters,
                response =>
                {
                    _viewModelInternal.KvdFunctionParameters.DeviceParameters = response.KvdFunctionParameters;
                });
        }

        /// <summary>
        /// Sends the edited parameters, replaces them with the returned ones, and passes a trailing
        /// callback that calls ReadKvdFunctionParameters.
        /// </summary>
        public void WriteKvdFunctionParameters()
        {
            StartSendOperation<KvdFunctionParameters, WriteKvdFunctionParametersResponseMessage>(
                nameof(WriteKvdFunctionParameters),
                "Записать параметры функции КВД",
                new WriteKvdFunctionParametersRequestMessage(_viewModelInternal.KvdFunctionParameters.DeviceParameters),
                _viewModelInternal.KvdFunctionParameters,
                response =>
                {
                    _viewModelInternal.KvdFunctionParameters.DeviceParameters = response.NewKvdFunctionParameters;
                }, () => ReadKvdFunctionParameters());
        }
    }
}
