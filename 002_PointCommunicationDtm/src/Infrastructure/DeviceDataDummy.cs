using System;
using Fdt.Dtm.CommonComponent.Contract;
using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;
using Fdt.Dtm.CommonComponent.Infrastructure.Tracing;
using Fdt.Dtm.DataAccess;
using Fdt.Dtm.Network;
using Fdt.Exceptions;

namespace PointCommunication.Dtm.Infrastructure
{
  /// <summary>
  /// Data access service that answers every info, read and write request with an empty result
  /// through an asynchronous DtmOperation.
  /// </summary>
  public class DeviceDataDummy : IDeviceData
  {
    private readonly IDtmComponent _DtmComponent;

    public DeviceDataDummy(IDtmComponent dtmComponent)
    {
      this._DtmComponent = dtmComponent;
    }

    /// <summary>
    /// The returned operation is the IAsyncResult; EndGetDataInfo casts it back, so only results
    /// from this method may be passed there.
    /// </summary>
    public IAsyncResult BeginGetDataInfo(Fdt.ProgressCallback progress, AsyncCallback callback, object asyncState)
    {
      var operation = new DtmOperation<DataInfo>("IInstanceData.BeginGetDataInfo", (context, cancellationToken) => new DataInfo(), callback, asyncState);

      this._DtmComponent.DtmOperation.Start(operation, Fdt.Dtm.CommonComponent.Contract.DtmOperations.DtmOperationExecutionType.Asynchronous);

      return operation;
    }

    /// <summary>
    /// Throws on null; any other object that is not a DtmOperation fails the cast with
    /// InvalidCastException.
    /// </summary>
    public void CancelGetDataInfo(IAsyncResult asyncResult)
    {
      if (null == asyncResult) throw new ArgumentNullException("asyncResult");
      var operation = (DtmOperation)asyncResult;
      operation.Cancel();
    }

    /// <summary>
    /// GetResult yields the empty DataInfo built by the operation.
    /// </summary>
    public DataInfo EndGetDataInfo(IAsyncResult asyncResult)
    {
      if (null == asyncResult) throw new ArgumentNullException("asyncResult");
      var operation = (DtmOperation<DataInfo>)asyncResult;
      var result = operation.GetResult();
      return result;
    }

    /// <summary>
    /// Read requests and progress are not used; the result is always an empty list.
    /// </summary>
    public IAsyncResult BeginRead(Fdt.FdtList<ReadRequest> readRequests, Fdt.ProgressCallback<Fdt.FdtList<ResponseInfo>> progress, AsyncCallback callback, object asyncState)
    {
      var operation = new DtmOperation<Fdt.FdtList<ResponseInfo>>("IInstanceData.BeginRead", (context, cancellationToken) => new Fdt.FdtList<ResponseInfo>(), callback, asyncState);

      this._DtmComponent.DtmOperation.Start(operation, Fdt.Dtm.CommonComponent.Contract.DtmOperations.DtmOperationExecutionType.Asynchronous);

      return operation;
    }

    public void CancelRead(IAsyncResult asyncResult)
    {
      if (null == asyncResult) throw new ArgumentNullException("asyncResult");
      var operation = (DtmOperation)asyncResult;
      operation.Cancel();
    }

    /// <summary>
    /// The handle must come from BeginRead or BeginWrite, since both create the same operation
    /// type.
    /// </summary>
    public Fdt.FdtList<ResponseInfo> EndRead(IAsyncResult asyncResult)
    {
      if (null == asyncResult) throw new ArgumentNullException("asyncResult");
      var operation = (DtmOperation<Fdt.FdtList<ResponseInfo>>)asyncResult;
      var responseInfos = operation.GetResult();
      return responseInfos;
    }

    /// <summary>
    /// Write requests are not applied to any data; the result is always an empty list.
    /// </summary>
    public IAsyncResult BeginWrite(Fdt.FdtList<WriteRequest> writeRequests, Fdt.ProgressCallback<Fdt.FdtList<ResponseInfo>> progress, AsyncCallback callback, object asyncState)
    {
      var operation = new DtmOperation<Fdt.FdtList<ResponseInfo>>("IInstanceData.BeginWrite", (context, cancellationToken) => new Fdt.FdtList<ResponseInfo>(), callback, asyncState);

      this._DtmComponent.DtmOperation.Start(operation, Fdt.Dtm.CommonComponent.Contract.DtmOperations.DtmOperationExecutionType.Asynchronous);

      return operation;
    }


    public void CancelWrite(IAsyncResult asyncResult)
    {
      if (null == asyncResult) throw new ArgumentNullException("asyncResult");
      var operation = (DtmOperation)asyncResult;
      operation.Cancel();
    }

    /// <summary>
    /// Same operation type as BeginRead, so the cast accepts handles from either method.
    /// </summary>
    public Fdt.FdtList<ResponseInfo> EndWrite(IAsyncResult asyncResult)
    {
      if (null == asyncResult) throw new ArgumentNullException("asyncResult");
      var operation = (DtmOperation<Fdt.FdtList<ResponseInfo>>)asyncResult;
      var responseInfos = operation.GetResult();
      return responseInfos;
    }



    #region IData Members
    /// <summary>
    /// Occurs when [data info changed].
    /// </summary>
    public event DataInfoChangedEventHandler DataInfoChanged;

    /// <summary>
    /// Called when [data info changed].
    /// </summary>
    /// <param name="changedaccessbiledata">List of changed access points.</param>
    private void OnDataInfoChanged(Fdt.FdtList<Fdt.IdReference> changedaccessbiledata)
    {
      // The handler is copied to a local first, so a subscriber removed on another thread between
      // the null check and the call cannot cause a NullReferenceException.
      var handler = DataInfoChanged;
      if (handler != null)
        handler(this._DtmComponent.RuntimeInformation.DtmSystemTag, changedaccessbiledata);
    }


    /// <summary>
    /// Gets a value indicating whether the online data is modified with respect to the data used from the opening of the device.
    /// </summary>
    /// <returns>
    /// A <see cref="T:Fdt.Dtm.DataAccess.ModificationInDevice"/> value.<br></br><br>ModificationInDevice.ModificationUndefined: It cannot be determined whether there are any modifications.</br><br>ModificationInDevice.NoModificationInDevice: There are no modifications.</br><br>ModificationInDevice.ModificationInDevice: There are modifications.</br></br></returns>
    public ModificationInDevice ModifiedInDevice
    {
      // Always undefined: this service keeps no device data to compare against.
      get { return ModificationInDevice.ModificationUndefined; }
    }

    /// <summary>
    /// Occurs when [modified in device changed].
    /// </summary>
    public event ModifiedInDeviceChangedEventHandler ModifiedInDeviceChanged;

    /// <summary>
    /// Called when [modified in device changed].
    /// </summary>
    /// <param name="modifiedonline">if set to <c>true</c> [modifiedonline].</param>
    private void OnModifiedInDeviceChanged(bool modifiedonline)
    {
      // The handler is copied to a local before the null check and the call, for the same reason
      // as in OnDataInfoChanged.
      var handler = ModifiedInDeviceChanged;
      if (handler != null)
        handler(this._DtmComponent.RuntimeInformation.DtmSystemTag, modifiedonline);
    }
    #endregion

  }
}
