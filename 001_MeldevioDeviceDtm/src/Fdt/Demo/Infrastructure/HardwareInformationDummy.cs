/*
 * Simulates a HART hardware scan for the demo. It always returns one fixed scan result, which the
 * constructor builds once and reuses for every scan. BeginHardwareScan wraps the simulated work in
 * a DtmOperation, starts it asynchronously through the device model's DtmComponent, and returns
 * the operation as the IAsyncResult. CancelHardwareScan and EndHardwareScan cast that handle back
 * to a DtmOperation<DeviceScanInfo>, so they only accept handles that BeginHardwareScan produced;
 * any other IAsyncResult fails the cast.
 */
using Fdt.Communication.Hart;
using Fdt.Dtm;
using Fdt.Dtm.CommonComponent.Contract.DtmOperations;
using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;
using Fdt.Dtm.Hart;
using Fdt.Dtm.Network.Hart;
using Fdt.Hart;
using Meldevio.Device.Dtm.Infrastructure;
using System;
using System.Threading;

namespace Fdt.Demo.Infrastructure
{
    public sealed class HardwareInformationDummy : IHardwareInformation
    {
		private DeviceScanInfo _DeviceScanInfo;
		private DeviceModelBase _DeviceModel;

		public HardwareInformationDummy(DeviceModelBase deviceModel)
		{
			_DeviceModel = deviceModel;

            // The fixed result is a HART scan entry with address 0, tag "tag", zeroed numeric
            // fields and an FSK physical layer.
            _DeviceScanInfo = new DeviceScanInfo<HartDeviceScanInfo>(
                new HartDeviceScanInfo(
                    HartBasicInfo.ProtocolId,
                    new HartDeviceAddress(0, "tag", "tag", default(HartDeviceAddress.AddressingModeSelection), new HartLongAddress()),
                    0, 0, 0, 0, 0, 0, 0, 0, 0,
                    HartInfo.CreatePhysicalLayerFsk(),
                    0
                )
            );
        }

        public IAsyncResult BeginHardwareScan(Guid protocolId, ProgressCallback progress, AsyncCallback callback, object asyncState)
        {
            DtmOperation<DeviceScanInfo> getHardwareInformationOperation = new DtmOperation<DeviceScanInfo>(
                "GetHardwareInformation",
                (context, cancelToken) =>
                {
                    // The protocol check runs inside the operation, so a wrong protocol id
                    // surfaces as a failed operation rather than as an exception from
                    // BeginHardwareScan.
                    if (protocolId != HartBasicInfo.ProtocolId)
                        throw new FdtOperationFailedException("Invalid protocol identifier.");

                    // Progress is reported from 0 to 99 with a 20 ms pause after each step, which
                    // takes about two seconds when the scan is not cancelled.
                    for (int progressValue = 0; progressValue < 100; progressValue++)
                    {
                        progress(new ProgressInfo(progressValue), asyncState);

                        if (cancelToken.IsCancellationRequested)
                            break;

                        Thread.Sleep(20);
                    }

                    // Progress 100 is reported even after cancellation.
                    // ThrowIfCancellationRequested then makes a cancelled scan end with an
                    // exception instead of returning the result.
                    progress(new ProgressInfo(100), asyncState);

                    cancelToken.ThrowIfCancellationRequested();
                    return _DeviceScanInfo;
                },
                callback);

            _DeviceModel.DtmComponent.DtmOperation.Start(getHardwareInformationOperation, DtmOperationExecutionType.Asynchronous);
            return getHardwareInformationOperation;
        }

		public void CancelHardwareScan(IAsyncResult asyncResult)
        {
			DtmOperation operation = ((DtmOperation<DeviceScanInfo>)asyncResult);
			operation.Cancel();
		}

		public DeviceScanInfo EndHardwareScan(IAsyncResult asyncResult)
        {
			return ((DtmOperation<DeviceScanInfo>)asyncResult).GetResult();
		}
	}
}
