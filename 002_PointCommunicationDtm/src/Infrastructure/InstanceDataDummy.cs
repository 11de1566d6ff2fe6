/*
 * Implements instance data access with empty results. Each Begin method wraps a lambda in a
 * DtmOperation, starts it through the component's operation service, and returns the operation as
 * the IAsyncResult. The lambda returns an empty DataInfo or an empty response list and ignores the
 * requests, the progress callback and the cancellation token. The matching Cancel and End methods
 * reject null and then cast the handle to the same DtmOperation type, so a handle with a different
 * result type fails the cast. The three events are raised only through private helpers, which pass
 * the DTM system tag as the sender.
 */
namespace PointCommunication.Dtm.Infrastructure
{

    using System;
    using Fdt;
    using Fdt.Dtm.CommonComponent.Contract;
    using Fdt.Dtm.CommonComponent.Contract.DtmOperations;
    using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;
    using Fdt.Dtm.DataAccess;

    public class InstanceDataDummy : IInstanceData
    {
        private readonly IDtmComponent _DtmComponent;
        public InstanceDataDummy(IDtmComponent dtmComponent)
        {
            _DtmComponent = dtmComponent;

        }

        /// <summary>
        /// Returns an empty DataInfo. The progress callback is not used.
        /// </summary>
        public System.IAsyncResult BeginGetDataInfo(Fdt.ProgressCallback progress, AsyncCallback callback, object asyncState)
        {
            // callback and asyncState are handed to the operation, which the caller later passes
            // back to Cancel or End.
            var operation = new DtmOperation<DataInfo>(
                "IInstanceData.BeginGetDataInfo",
                ((context, cancellationToken) =>
                {
                    return new DataInfo();
                }), callback, asyncState);
            _DtmComponent.DtmOperation.Start(operation, DtmOperationExecutionType.Blocking);
            return operation;
        }

        public void CancelGetDataInfo(IAsyncResult asyncResult)
        {
            // Rejects null explicitly, so the caller gets ArgumentNullException instead of a
            // failure inside the cast.
            if (asyncResult == null)
            {
                throw new ArgumentNullException("asyncResult");
            }

            ((DtmOperation<DataInfo>)asyncResult).Cancel();
        }

        public DataInfo EndGetDataInfo(IAsyncResult asyncResult)
        {
            if (asyncResult == null)
            {
                throw new ArgumentNullException("asyncResult");
            }

            // The cast requires the handle to come from BeginGetDataInfo, since only that method
            // creates a DtmOperation<DataInfo>.
            return ((DtmOperation<DataInfo>)asyncResult).GetResult();
        }

        public IAsyncResult BeginRead(Fdt.FdtList<ReadRequest> readRequests, Fdt.ProgressCallback<Fdt.FdtList<ResponseInfo>> progress, AsyncCallback callback, object asyncState)
        {
            var operation = new DtmOperation<Fdt.FdtList<ResponseInfo>>(
                "IInstanceData.BeginRead",
                ((context, cancellationToken) =>
                {
                    // Returns an empty list whatever is asked, so n read requests yield zero
                    // responses.
                    return new Fdt.FdtList<ResponseInfo>();
                }), callback, asyncState);
            _DtmComponent.DtmOperation.Start(operation, DtmOperationExecutionType.Blocking);
            return operation;
        }

        public void CancelRead(IAsyncResult asyncResult)
        {
            if (asyncResult == null)
            {
                throw new ArgumentNullException("asyncResult");
            }

            ((DtmOperation<Fdt.FdtList<ResponseInfo>>)asyncResult).Cancel();
        }

        public Fdt.FdtList<ResponseInfo> EndRead(IAsyncResult asyncResult)
        {
            if (asyncResult == null)
            {
                throw new ArgumentNullException("asyncResult");
            }

            // Read and write operations share the result type FdtList<ResponseInfo>, so this cast
            // succeeds for a BeginWrite handle as well.
            return ((DtmOperation<Fdt.FdtList<ResponseInfo>>)asyncResult).GetResult();
        }

        public IAsyncResult BeginWrite(Fdt.FdtList<WriteRequest> writeRequests, Fdt.ProgressCallback<Fdt.FdtList<ResponseInfo>> progress, AsyncCallback callback, object asyncState)
        {
            var operation = new DtmOperation<Fdt.FdtList<ResponseInfo>>(
                "IInstanceData.BeginWrite",
                ((context, cancellationToken) =>
                {
                    // As with reads, each write request is ignored, and the response list has no
                    // entries.
                    return new Fdt.FdtList<ResponseInfo>();
                }), callback, asyncState);
            _DtmComponent.DtmOperation.Start(operation, DtmOperationExecutionType.Blocking);
            return operation;
        }

        public void CancelWrite(IAsyncResult asyncResult)
        {
            if (asyncResult == null)
            {
                throw new ArgumentNullException("asyncResult");
            }

            ((DtmOperation<Fdt.FdtList<ResponseInfo>>)asyncResult).Cancel();
        }

        public Fdt.FdtList<ResponseInfo> EndWrite(IAsyncResult asyncResult)
        {
            if (asyncResult == null)
            {
                throw new ArgumentNullException("asyncResult");
            }

            return ((DtmOperation<Fdt.FdtList<ResponseInfo>>)asyncResult).GetResult();
        }

        public event Fdt.Dtm.DataAccess.DataInfoChangedEventHandler DataInfoChanged;

        private void OnDataInfoChanged(Fdt.FdtList<IdReference> changedaccessbiledata)
        {
            // Copies the delegate to a local first, so a handler removed between the null check
            // and the call cannot cause a null invocation.
            var dataInfoChanged = DataInfoChanged;
            if (dataInfoChanged != null) dataInfoChanged(_DtmComponent.RuntimeInformation.DtmSystemTag, changedaccessbiledata);
        }

        public ModificationInDtm ModifiedInDtm
        {
            get
            {
                // A constant that never changes, so ModifiedInDtmChanged has no state transition
                // to report.
                return Fdt.Dtm.DataAccess.ModificationInDtm.No;
            }
        }

        public event Fdt.Dtm.DataAccess.ModifiedInDtmChangedEventHandler ModifiedInDtmChanged;

        private void OnModifiedInDtmChanged(bool modifiedindtm)
        {
            var modifiedInDtmChanged = ModifiedInDtmChanged;
            if (modifiedInDtmChanged != null) modifiedInDtmChanged(_DtmComponent.RuntimeInformation.DtmSystemTag, modifiedindtm);
        }

        /// <summary>
        /// Declared with the DataInfoChanged delegate type, so its handlers take the same sender
        /// and list of IdReference values.
        /// </summary>
        public event Fdt.Dtm.DataAccess.DataInfoChangedEventHandler DataValueChanged;

        private void OnDataValueChanged(Fdt.FdtList<IdReference> changedaccessbiledata)
        {
            var dataValueChanged = DataValueChanged;
            if (dataValueChanged != null) dataValueChanged(_DtmComponent.RuntimeInformation.DtmSystemTag, changedaccessbiledata);
        }
    }
}
