/*
 * Carries out scan requests on a channel as asynchronous DTM operations. The Begin call wraps the
 * caller's progress callback and runs ProcessScanRequest inside an operation started on the
 * component's operation service. Cancel and End pass the returned IAsyncResult to the DtmOperation
 * helpers. The base implementation finds no devices, so subclasses override ProcessScanRequest to
 * do the actual scan.
 */
using System;
using Fdt;
using Fdt.Dtm;
using Fdt.Dtm.CommonComponent.Contract;
using Fdt.Dtm.CommonComponent.Contract.Topology;
using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;


namespace PointCommunication.Dtm.Infrastructure
{
    public class ChildScanning : IChildScanning
    {
        private readonly IDtmComponent _DtmComponent;

        public ChildScanning(IDtmComponent dtmComponent)
        {
            // The component is required here because every scan operation is started through its
            // DtmOperation service.
            if (dtmComponent == null) throw new ArgumentNullException("dtmComponent");
            _DtmComponent = dtmComponent;
        }

        public IAsyncResult BeginScanRequest(string channelId, Fdt.Communication.ScanRequest request, ProgressCallback<FdtList<DeviceScanInfo>> progress, AsyncCallback callback, object asyncState)
        {
            var operation = new DtmOperation<FdtList<DeviceScanInfo>>("BeginScanRequest", delegate(DtmOperationContext context, DtmOperationCancellationToken cancellationToken)
            {
                // The adapter wraps each percent and partial device list in a ProgressInfo and
                // passes along the caller's asyncState, so implementations only report a number
                // and a list.
                FdtList<DeviceScanInfo> result = ProcessScanRequest(channelId, request, delegate(int percent, FdtList<DeviceScanInfo> intermediateResult) { progress(new ProgressInfo<FdtList<DeviceScanInfo>>(percent, intermediateResult), asyncState); },
                                                   cancellationToken);
                return result;
            }, callback, asyncState);
            _DtmComponent.DtmOperation.Start(operation);
            return operation;
        }

        public void CancelScanRequest(IAsyncResult asyncResult)
        {
            DtmOperation.Cancel(asyncResult);
        }

        public FdtList<DeviceScanInfo> EndScanRequest(IAsyncResult asyncResult)
        {
            // Returns the scan result, and the IAsyncResult has to come from BeginScanRequest.
            return DtmOperation<FdtList<DeviceScanInfo>>.End(asyncResult);
        }

        /// <summary>
        /// Returns an empty list, so without an override every scan reports no devices; overrides
        /// should watch the cancellation token.
        /// </summary>
        protected virtual FdtList<DeviceScanInfo> ProcessScanRequest(string channelId, Fdt.Communication.ScanRequest request,
                                                                     Action<int,FdtList<DeviceScanInfo>> progress, DtmOperationCancellationToken cancellationToken)
        {
            var scanInfos = new FdtList<DeviceScanInfo>();
            return scanInfos;
        }
    }
}
