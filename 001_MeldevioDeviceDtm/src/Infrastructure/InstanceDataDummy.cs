/*
 * Answers IInstanceData requests with empty results. Data info is a new DataInfo, reads and writes
 * return an empty list whatever requests are passed, and ModifiedInDtm always reports Unmodified.
 * Each Begin call wraps its work in a DtmOperation, starts it through the DTM component's
 * operation service and returns that operation as the IAsyncResult. The matching Cancel and End
 * calls cast it back to the same generic type. The private On methods raise the change events with
 * the component's system tag as sender.
 */
using System;
using Fdt;
using Fdt.Dtm.CommonComponent.Contract;
using Fdt.Dtm.CommonComponent.Contract.DtmOperations;
using Fdt.Dtm.CommonComponent.Contract.Topology;
using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;
using Fdt.Dtm.DataAccess;

namespace Meldevio.Device.Dtm.Infrastructure
{
  public class InstanceDataDummy : IInstanceData
  {
    #region Fields

    /// <summary>
    /// Supplies both the operation service that runs every Begin call and the runtime system tag
    /// that the events use as sender.
    /// </summary>
    private readonly IDtmComponent _DtmComponent;

    #endregion Fields



    public InstanceDataDummy(IDtmComponent dtmComponent)
    {
      _DtmComponent = dtmComponent;
    }

    #region IInstanceData Members

    /// <summary>
    /// The lambda uses neither its context nor its cancellation token and returns at once.
    /// </summary>
    public IAsyncResult BeginGetDataInfo(Fdt.ProgressCallback progress, AsyncCallback callback, object asyncState)
    {
      // Create DtmOperation to support progress and cancel requests
      DtmOperation<DataInfo> operation = new DtmOperation<DataInfo>(
        "IInstanceData.BeginGetDataInfo",
        (context, cancellationToken) =>
          {
            // A freshly constructed DataInfo whose content this class leaves unset.
            var dataInfo = new DataInfo();
            return dataInfo;
          }, callback, asyncState);

      // Started before it is returned; the callback is called when the operation completes.
      _DtmComponent.DtmOperation.Start(operation, DtmOperationExecutionType.None);

      return operation;
    }

    public void CancelGetDataInfo(IAsyncResult asyncResult)
    {
      if (asyncResult == null) throw new ArgumentNullException("asyncResult");

      ((DtmOperation<DataInfo>)asyncResult).Cancel();
    }

    public DataInfo EndGetDataInfo(IAsyncResult asyncResult)
    {
      if (asyncResult == null) throw new ArgumentNullException("asyncResult");

      return ((DtmOperation<DataInfo>)asyncResult).GetResult();
    }

    public IAsyncResult BeginRead(FdtList<ReadRequest> readRequests, Fdt.ProgressCallback<FdtList<ResponseInfo>> progress, AsyncCallback callback, object asyncState)
    {
      // Create DtmOperation to support progress and cancel requests
      DtmOperation<FdtList<ResponseInfo>> operation = new DtmOperation<FdtList<ResponseInfo>>(
        "IInstanceData.BeginRead",
        (context, cancellationToken) =>
          {
            // An empty list whatever readRequests contains, so no request gets a ResponseInfo
            // back.
            FdtList<ResponseInfo> responseInfos = new FdtList<ResponseInfo>();
            return responseInfos;
         }, callback, asyncState);

      _DtmComponent.DtmOperation.Start(operation, DtmOperationExecutionType.None);

      return operation;
    }

    /// <summary>
    /// Read and Write operations have the same generic type, so the casts in CancelRead and EndRead
    /// also accept an operation from BeginWrite; an IAsyncResult of any other type throws
    /// InvalidCastException.
    /// </summary>
    public void CancelRead(IAsyncResult asyncResult)
    {
      if (asyncResult == null) throw new ArgumentNullException("asyncResult");

      ((DtmOperation<FdtList<ResponseInfo>>)asyncResult).Cancel();
    }

    public FdtList<ResponseInfo> EndRead(IAsyncResult asyncResult)
    {
      if (asyncResult == null) throw new ArgumentNullException("asyncResult");

      return ((DtmOperation<FdtList<ResponseInfo>>)asyncResult).GetResult();
    }

    public IAsyncResult BeginWrite(FdtList<WriteRequest> writeRequests, Fdt.ProgressCallback<FdtList<ResponseInfo>> progress, AsyncCallback callback, object asyncState)
    {
      DtmOperation<FdtList<ResponseInfo>> operation = new DtmOperation<FdtList<ResponseInfo>>(
        "IInstanceData.BeginWrite",
        (context, cancellationToken) =>
          {
            FdtList<ResponseInfo> responseInfos = new FdtList<ResponseInfo>();

            return responseInfos;
          }, callback, asyncState);

      _DtmComponent.DtmOperation.Start(operation, DtmOperationExecutionType.None);

      return operation;
    }

    public void CancelWrite(IAsyncResult asyncResult)
    {
      if (asyncResult == null) throw new ArgumentNullException("asyncResult");

      ((DtmOperation<FdtList<ResponseInfo>>)asyncResult).Cancel();
    }

    public FdtList<ResponseInfo> EndWrite(IAsyncResult asyncResult)
    {
      if (asyncResult == null) throw new ArgumentNullException("asyncResult");

      return ((DtmOperation<FdtList<ResponseInfo>>)asyncResult).GetResult();
    }

    /// <summary>
    /// Raised through OnDataInfoChanged, with the DTM system tag as sender and the list of changed
    /// data references.
    /// </summary>
    public event DataInfoChangedEventHandler DataInfoChanged;

    private void OnDataInfoChanged(FdtList<IdReference> changedaccessbiledata)
    {
      // The DataInfo has changed within DTM.
      // Send the change event to the client.

      DataInfoChangedEventHandler dataInfoChanged = this.DataInfoChanged;
      // Checking the local copy rather than the event field keeps the call from hitting null if
      // the last handler is removed on another thread after the check.
      if (dataInfoChanged != null)
        dataInfoChanged(_DtmComponent.RuntimeInformation.DtmSystemTag, changedaccessbiledata);
    }

    /// <summary>
    /// Always Unmodified, independent of any state in this class.
    /// </summary>
    public ModificationInDtm ModifiedInDtm
    {
      get { return ModificationInDtm.Unmodified; }
    }

    public event ModifiedInDtmChangedEventHandler ModifiedInDtmChanged;

    private void OnModifiedInDtmChanged(bool modifiedindtm)
    {
      // The ModifiedInDtm has changed within DTM.
      // Send the change event to the client.

      ModifiedInDtmChangedEventHandler modifiedInDtmChanged = ModifiedInDtmChanged;
      if (modifiedInDtmChanged != null)
        modifiedInDtmChanged(_DtmComponent.RuntimeInformation.DtmSystemTag, modifiedindtm);
    }

    /// <summary>
    /// Uses the same handler type as DataInfoChanged, so one handler signature serves both events,
    /// again with the system tag as sender.
    /// </summary>
    public event DataInfoChangedEventHandler DataValueChanged;

    private void OnDataValueChanged(FdtList<IdReference> changedaccessbiledata)
    {
      // The DataValue has changed within DTM.
      // Send the change event to the client.

      DataInfoChangedEventHandler dataValueChanged = this.DataValueChanged;
      if (dataValueChanged != null)
        dataValueChanged(_DtmComponent.RuntimeInformation.DtmSystemTag, changedaccessbiledata);
    }

    #endregion IInstanceData Members
  }
}
