/*
 * Answers hardware scans with one fixed HART scan result, after a simulated scan of about two
 * seconds. BeginHardwareScan wraps the work in a DtmOperation, starts it through the device
 * model's operation service, and returns the operation as the IAsyncResult. CancelHardwareScan and
 * EndHardwareScan cast that handle back, so they accept only handles from BeginHardwareScan.
 */
#define DEBUG

namespace PointCommunication.Dtm.Infrastructure
{
    using System;
    using Fdt;
    using Fdt.Dtm;
    using Fdt.Dtm.CommonComponent.Contract;
    using Fdt.Dtm.CommonComponent.Contract.DtmOperations;
    using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;
    using Fdt.Dtm.Hart;
    using Fdt.Dtm.Network.Hart;

    public sealed class HardwareInformationDummy : IHardwareInformation
    {
        private readonly DeviceScanInfo _DeviceScanInfo;

        private readonly DeviceModelBase _DeviceModel;

        public HardwareInformationDummy(DeviceModelBase deviceModel)
        {
            _DeviceModel = deviceModel;

            // Built once and returned by every scan that succeeds. All of its numeric fields are
            // zero.
            _DeviceScanInfo = new DeviceScanInfo<HartDeviceScanInfo>(new HartDeviceScanInfo(
                Fdt.Hart.HartBasicInfo.ProtocolId,
                new HartDeviceAddress(0, "tag", "tag", HartDeviceAddress.AddressingModeSelection.Primary, new Fdt.Communication.Hart.HartLongAddress()),
                0, 0, 0, 0, 0, 0, 0, 0, 0, Fdt.Hart.HartInfo.CreatePhysicalLayerFsk(), 0));
        }

        public IAsyncResult BeginHardwareScan(Guid protocolId, ProgressCallback progress, AsyncCallback callback, object asyncState)
        {
            var operation = new DtmOperation<DeviceScanInfo>(
                "GetHardwareInformation",
                ((DtmOperationContext context, DtmOperationCancellationToken cancelToken) =>
                {

                    // Any protocol other than HART fails the operation before any progress is
                    // reported.
                    if (protocolId != Fdt.Hart.HartBasicInfo.ProtocolId)
                        throw new FdtOperationFailedException("Invalid protocol identifier.");

                    // Fake long running operations
                    for (int x = 0; x < 100; x++)
                    {
                        // Reports steps 0 to 99 and then 100 after the loop. 100 steps of 20 ms
                        // make about 2 seconds. Cancellation only ends the loop early.
                        progress(new ProgressInfo(x), asyncState);
                        if (cancelToken.IsCancellationRequested)
                        {
                            break;
                        }
                        System.Threading.Thread.Sleep(20);
                    }
                    progress(new ProgressInfo(100), asyncState);
                    // After a cancellation, the operation ends here with an exception instead of
                    // returning the scan result.
                    cancelToken.ThrowIfCancellationRequested();

                    return _DeviceScanInfo;
                }
                ),
              callback);

            // Started with the Blocking execution type before the handle goes back to the caller.
            _DeviceModel.DtmComponent.DtmOperation.Start(operation, DtmOperationExecutionType.Blocking);

            return operation;
        }

        public void CancelHardwareScan(System.IAsyncResult asyncResult)
        {
            ((DtmOperation<DeviceScanInfo>)asyncResult).Cancel();
        }

        public DeviceScanInfo EndHardwareScan(IAsyncResult asyncResult)
        {
            return ((DtmOperation<DeviceScanInfo>)asyncResult).GetResult();
        }
    }
}
