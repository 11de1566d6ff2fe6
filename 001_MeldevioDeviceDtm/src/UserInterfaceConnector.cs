/*
 * Answers request messages passed to ProcessUiMessage by matching each request's runtime type. For
 * most types it calls the CommunicationController method of the same name with the request's
 * payload and returns that method's response. Three requests use no controller method. The
 * connection check reads IsConnected, the polling address range comes from the model's HART
 * network data, and an address change rewrites the stored HART short address and gives the updated
 * address to the controller. GetKnownMessageTypes lists those requests with their responses and
 * several notification messages.
 */
using Fdt.Dtm;
using Fdt.Dtm.Network;
using Fdt.Dtm.Network.Hart;
using Fdt.Dtm.Topology;
using Fdt.Hart;
using Shared.Infrastructure;
using Meldevio.Device.Dtm.Messages;
using Meldevio.Device.Dtm.Infrastructure.Messages;
using Meldevio.Device.Dtm.ParametersViewModel;
using Shared.Messages;
using System;
using System.Collections.Generic;

namespace Meldevio.Device.Dtm
{
    /// <summary>
    /// The model and its controller are captured once in the constructor, and every
    /// ProcessUiMessage call shares them.
    /// </summary>
    public class UserInterfaceConnector : UserInterfaceConnectorBase
    {
        private readonly DeviceModel _deviceModel;
        private readonly CommunicationController _communicationController;

        /// <summary>
        /// A null deviceModel fails here with NullReferenceException, because DtmComponent is read
        /// for the base call before any other step.
        /// </summary>
        public UserInterfaceConnector(DeviceModel deviceModel) : base(deviceModel.DtmComponent)
        {
            _deviceModel = deviceModel;

            // The cast requires the model's controller to be a CommunicationController; any other
            // type throws InvalidCastException while the connector is being constructed.
            _communicationController = (CommunicationController)_deviceModel.CommunicationController;
        }

        /// <summary>
        /// Each handled request gives exactly one response, and result stays null only if the
        /// called controller method returns null. Type patterns never match null, so a null message
        /// falls to the default branch.
        /// </summary>
        public override DtmResponseMessage ProcessUiMessage(DtmRequestMessage message)
        {
            DtmResponseMessage result = null;

            // Cases are tested top to bottom and the first type match wins, so a new case for a
            // derived message type must come before any case for its base type.
            switch (message)
            {
                case ReadDeviceInfoRequestMessage _:
                    result = _communicationController.ReadDeviceInfo();
                    break;
                case ReadAdditionalDeviceInfoRequestMessage _:
                    result = _communicationController.ReadAdditionalDeviceInfo();
                    break;
                // Write requests pass only their payload property; the controller builds the
                // response, including any success status.
                case WriteAdditionalDeviceInfoRequestMessage writeAdditionalDeviceInfoRequestMessage:
                    result = _communicationController.WriteAdditionalDeviceInfo(writeAdditionalDeviceInfoRequestMessage.AdditionalDeviceInfo);
                    break;
                case ReadMeasureRequestMessage _:
                    result = _communicationController.ReadMeasure();
                    break;
                case ReadMeasureSettingsRequestMessage _:
                    result = _communicationController.ReadMeasureSettings();
                    break;
                case WriteMeasureSettingsRequestMessage writeMeasureSettingsRequestMessage:
                    result = _communicationController.WriteMeasureSettings(writeMeasureSettingsRequestMessage.MeasureSettings);
                    break;
                // The Enable flag from the request is passed unchanged;
                // ReadColdJunctionStateRequestMessage further down reads the state back.
                case ChangeColdJunctionStateRequestMessage changeColdJunctionStateRequestMessage:
                    result = _communicationController.ChangeColdJunctionState(changeColdJunctionStateRequestMessage.Enable);
                    break;
                case ReadSensorSettingsRequestMessage _:
                    result = _communicationController.ReadSensorSettings();
                    break;
                case WriteSensorSettingsRequestMessage writeSensorSettingsRequestMessage:
                    result = _communicationController.WriteSensorSettings(writeSensorSettingsRequestMessage.SensorSettings);
                    break;
                case SetCurrentLoopValueRequestMessage setCurrentLoopValueRequestMessage:
                    result = _communicationController.SetCurrentLoopValue(setCurrentLoopValueRequestMessage.CurrentLoopValue);
                    break;
                case ReadAlarmLevelSettingsRequestMessage _:
                    result = _communicationController.ReadAlarmLevelSettings();
                    break;
                case WriteAlarmLevelSettingsRequestMessage writeAlarmLevelSettingsRequestMessage:
                    result = _communicationController.WriteAlarmLevelSettings(writeAlarmLevelSettingsRequestMessage.AlarmLevelSettings);
                    break;
                case WriteAssemblyNumberRequestMessage writeAssemblyNumberRequestMessage:
                    result = _communicationController.WriteAssemblyNumber(writeAssemblyNumberRequestMessage.AssemblyNumber);
                    break;
                // Unlike ChangeDeviceAddressRequestMessage below, this polling address write goes
                // through a controller method and does not touch the model's stored network data.
                case WritePollingAddressRequestMessage writePollingAddressRequestMessage:
                    result = _communicationController.WritePollingAddress(writePollingAddressRequestMessage.PollingAddress);
                    break;
                case ReadAdditionalDeviceStatusRequestMessage _:
                    result = _communicationController.ReadAdditionalDeviceStatus();
                    break;
                case ReadPeakDetectorRequestMessage _:
                    result = _communicationController.ReadPeakDetector();
                    break;
                case ResetPeakDetectorRequestMessage _:
                    result = _communicationController.ResetPeakDetector();
                    break;
                // Reboot and factory reset are single controller calls with no payload; the
                // connector adds no confirmation or state change of its own.
                case RebootDeviceRequestMessage _:
                    result = _communicationController.RebootDevice();
                    break;
                case ResetDeviceToFactoryRequestMessage _:
                    result = _communicationController.ResetDeviceToFactory();
                    break;
                case ReadWriteProtectionRequestMessage _:
                    result = _communicationController.ReadWriteProtection();
                    break;
                case WritePasswordRequestMessage writePasswordRequestMessage:
                    result = _communicationController.WritePassword(writePasswordRequestMessage.Password);
                    break;
                case ReadColdJunctionStateRequestMessage _:
                    result = _communicationController.ReadColdJunctionState();
                    break;
                case ReadRawPvRequestMessage _:
                    result = _communicationController.ReadRawPv();
                    break;
                // The adjustment type, raw value and reference value are passed in that order;
                // ResetMeasurmentsAdjustmentRequestMessage below calls the reset method.
                case AdjustMeasurementRequestMessage adjustMeasurementRequestMessage:
                    result = _communicationController.AdjustMeasurement(adjustMeasurementRequestMessage.AdjustmentType, adjustMeasurementRequestMessage.Raw, adjustMeasurementRequestMessage.Etalon);
                    break;
                case ResetMeasurmentsAdjustmentRequestMessage _:
                    result = _communicationController.ResetMeasurmentsAdjustment();
                    break;
                // Answered locally from the controller's IsConnected property, with no controller
                // method called.
                case CheckIsConnectedRequestMessage _:
                    result = new CheckIsConnectedResponseMessage(_communicationController.IsConnected);
                    break;
                // The simulation flag and the PV value are passed together, so one message both
                // switches simulation and sets the value.
                case SetPvSimulationValueRequestMessage setPvSimulationValueRequestMessage:
                    result = _communicationController.SetPvSimulationValue(setPvSimulationValueRequestMessage.EnableSimulation, setPvSimulationValueRequestMessage.PvValue);
                    break;
                case ReadKvdFunctionParametersRequestMessage _:
                    result = _communicationController.ReadKvdFunctionParameters();
                    break;
                // The write message's constructor refuses null, so the parameters passed here are
                // non-null.
                case WriteKvdFunctionParametersRequestMessage writeKvdFunctionParametersRequestMessage:
                    result = _communicationController.WriteKvdFunctionParameters(writeKvdFunctionParametersRequestMessage.KvdFunctionParameters);
                    break;

                case GetPollingAddressRangeRequestMessage _:
                    // Only the first network data item of the HART basic protocol is read, and the
                    // cast requires it to be NetworkData<HartNetworkData>, otherwise
                    // InvalidCastException is thrown.
                    var hartBasicNetworkDataInfo = _deviceModel.NetworkData.GetNetworkDataInfo(HartBasicInfo.ProtocolId);
                    var hartBasicNetworkDataItem = (NetworkData<HartNetworkData>)hartBasicNetworkDataInfo.NetworkDataItems[0];
                    // Value is read from the PollingAddressRange property of that item and handed
                    // to the response constructor.
                    result = new GetPollingAddressRangeResponseMessage(hartBasicNetworkDataItem.ProtocolSpecificNetworkData.PollingAddressRange.Value);
                    break;

                case ChangeDeviceAddressRequestMessage changeDeviceAddressRequestMessage:
                    // The address info is fetched, its first HART device address is changed in
                    // place, and then the whole info is written back with SetAddressInfo.
                    var hartAddressInfo = _deviceModel.NetworkData.GetAddressInfo(HartBasicInfo.ProtocolId);
                    var hartDeviceAddress = (DeviceAddress<HartDeviceAddress>)hartAddressInfo.DeviceAddresses[0];
                    // Only the short address field is replaced; every other field of the stored
                    // HART address keeps its value.
                    hartDeviceAddress.ProtocolSpecificDeviceAddress.ShortAddress = changeDeviceAddressRequestMessage.Address;
                    _deviceModel.NetworkData.SetAddressInfo(hartAddressInfo);
                    // The controller receives the same address object that was just updated and
                    // stored, so the model and the controller hold the same short address.
                    _communicationController.DeviceAddress = hartDeviceAddress.ProtocolSpecificDeviceAddress;
                    result = new ChangeDeviceAddressResponseMessage();
                    break;

                // A request type not listed above throws ArgumentException rather than returning
                // null.
                default:
                    throw new ArgumentException();
            }

            return result;
        }

        /// <summary>
        /// Builds a new list on each call. Each request handled in ProcessUiMessage appears
        /// together with its response type. The Update..., IsDisconnectionInProgressMessage and
        /// other notification types listed here have no case in ProcessUiMessage. A new request
        /// case keeps this pairing by adding both its request and response types here.
        /// </summary>
        public override List<Type> GetKnownMessageTypes()
        {
            var list = new List<Type>();

            // Notification types come first and have no matching request.
            // UpdateDeviceStatusMessage and IsDisconnectionInProgressMessage are added further
            // down in the same way.
            list.Add(typeof(UpdateConnectionStatusMessage));
            list.Add(typeof(UpdateDeviceInfoMessage));
            list.Add(typeof(UpdateAdditionalDeviceInfoMessage));
            list.Add(typeof(ReadDeviceInfoRequestMessage));
            list.Add(typeof(ReadDeviceInfoResponseMessage));
            list.Add(typeof(ReadAdditionalDeviceInfoRequestMessage));
            list.Add(typeof(ReadAdditionalDeviceInfoResponseMessage));
            list.Add(typeof(UpdateIsAdditionalDeviceInfoLoadingMessage));
            list.Add(typeof(UpdateIsDeviceInfoLoadingMessage));
            list.Add(typeof(WriteAdditionalDeviceInfoRequestMessage));
            list.Add(typeof(WriteAdditionalDeviceInfoResponseMessage));
            list.Add(typeof(UpdateLastMessage));
            list.Add(typeof(ReadMeasureRequestMessage));
            list.Add(typeof(ReadMeasureResponseMessage));
            list.Add(typeof(ReadMeasureSettingsRequestMessage));
            list.Add(typeof(ReadMeasureSettingsResponseMessage));
            list.Add(typeof(WriteMeasureSettingsRequestMessage));
            list.Add(typeof(WriteMeasureSettingsResponseMessage));
            list.Add(typeof(ChangeColdJunctionStateRequestMessage));
            list.Add(typeof(ChangeColdJunctionStateResponseMessage));
            list.Add(typeof(ReadSensorSettingsRequestMessage));
            list.Add(typeof(ReadSensorSettingsResponseMessage));
            list.Add(typeof(WriteSensorSettingsRequestMessage));
            list.Add(typeof(WriteSensorSettingsResponseMessage));
            list.Add(typeof(SetCurrentLoopValueRequestMessage));
            list.Add(typeof(SetCurrentLoopValueResponseMessage));
            list.Add(typeof(ReadAlarmLevelSettingsRequestMessage));
            list.Add(typeof(ReadAlarmLevelSettingsResponseMessage));
            list.Add(typeof(WriteAlarmLevelSettingsRequestMessage));
            list.Add(typeof(WriteAlarmLevelSettingsResponseMessage));
            list.Add(typeof(WriteAssemblyNumberRequestMessage));
            list.Add(typeof(WriteAssemblyNumberResponseMessage));
            list.Add(typeof(WritePollingAddressRequestMessage));
            list.Add(typeof(WritePollingAddressResponseMessage));
            list.Add(typeof(ReadAdditionalDeviceStatusRequestMessage));
            list.Add(typeof(ReadAdditionalDeviceStatusResponseMessage));
            list.Add(typeof(UpdateDeviceStatusMessage));
            list.Add(typeof(ReadPeakDetectorRequestMessage));
            list.Add(typeof(ReadPeakDetectorResponseMessage));
            list.Add(typeof(ResetPeakDetectorRequestMessage));
            list.Add(typeof(ResetPeakDetectorResponseMessage));
            list.Add(typeof(RebootDeviceRequestMessage));
            list.Add(typeof(RebootDeviceResponseMessage));
            list.Add(typeof(ResetDeviceToFactoryRequestMessage));
            list.Add(typeof(ResetDeviceToFactoryResponseMessage));
            list.Add(typeof(ReadWriteProtectionRequestMessage));
            list.Add(typeof(ReadWriteProtectionResponseMessage));
            list.Add(typeof(WritePasswordRequestMessage));
            list.Add(typeof(WritePasswordResponseMessage));
            list.Add(typeof(ReadColdJunctionStateRequestMessage));
            list.Add(typeof(ReadColdJunctionStateResponseMessage));
            list.Add(typeof(ReadRawPvRequestMessage));
            list.Add(typeof(ReadRawPvResponseMessage));
            list.Add(typeof(AdjustMeasurementRequestMessage));
            list.Add(typeof(AdjustMeasurementResponseMessage));
            list.Add(typeof(ResetMeasurmentsAdjustmentRequestMessage));
            list.Add(typeof(ResetMeasurmentsAdjustmentResponseMessage));
            list.Add(typeof(CheckIsConnectedRequestMessage));
            list.Add(typeof(CheckIsConnectedResponseMessage));
            list.Add(typeof(SetPvSimulationValueRequestMessage));
            list.Add(typeof(SetPvSimulationValueResponseMessage));
            // These are the KVD read and write pairs defined in this document's message files.
            list.Add(typeof(ReadKvdFunctionParametersRequestMessage));
            list.Add(typeof(ReadKvdFunctionParametersResponseMessage));
            list.Add(typeof(WriteKvdFunctionParametersRequestMessage));
            list.Add(typeof(WriteKvdFunctionParametersResponseMessage));
            // This polling-range pair and the address-change pair below are answered inside
            // ProcessUiMessage, without a controller method.
            list.Add(typeof(GetPollingAddressRangeRequestMessage));
            list.Add(typeof(GetPollingAddressRangeResponseMessage));
            list.Add(typeof(ChangeDeviceAddressRequestMessage));
            list.Add(typeof(ChangeDeviceAddressResponseMessage));
            list.Add(typeof(IsDisconnectionInProgressMessage));
            return list;
        }
    }
}
