/*
 * This part of the online operation reports read and write transfer support. It completes or
 * cancels asynchronous reads, writes and status reads by handing the IAsyncResult to DtmOperation.
 */
using System;
using Fdt;
using Fdt.Dtm;
using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;

namespace Meldevio.Device.Dtm
{
    public partial class OnlineOperation : IOnlineOperation
    {
        public event DeviceStatusChangedEventHandler DeviceStatusChanged;

        public SupportedTransfer SupportedTransfers
        {
            // Both transfer directions are reported together as one combined flag value.
            get { return SupportedTransfer.Read | SupportedTransfer.Write; }
        }

        public void CancelReadDataFromDevice(IAsyncResult asyncResult)
        {
            DtmOperation.Cancel(asyncResult);
        }

        public void EndReadDataFromDevice(IAsyncResult asyncResult)
        {
            DtmOperation.End(asyncResult);
        }

        public void CancelWriteDataToDevice(IAsyncResult asyncResult)
        {
            DtmOperation.Cancel(asyncResult);
        }

        public void EndWriteDataToDevice(IAsyncResult asyncResult)
        {
            DtmOperation.End(asyncResult);
        }

        /// <summary>
        /// Unlike the End methods for reads and writes, this one returns the operation's
        /// DeviceStatus result.
        /// </summary>
        public DeviceStatus EndReadDeviceStatus(IAsyncResult asyncResult)
        {
            return DtmOperation<DeviceStatus>.End(asyncResult);
        }
    }
}
