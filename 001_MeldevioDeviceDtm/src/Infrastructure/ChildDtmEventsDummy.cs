/*
 * Implements every callback of IChildDtmEvents with an empty body, so notifications about a
 * child's address, network data, process data, instance data, device data or general data are
 * accepted and dropped.
 */
namespace Meldevio.Device.Dtm.Infrastructure;

using System;
using Fdt;
using Fdt.Dtm;

/// <summary>
/// No member keeps state or throws, so these calls have no effect in any order.
/// </summary>
public class ChildDtmEventsDummy : IChildDtmEvents
{
  public void AddressInfoChanged(Guid childDtmSystemTag, Guid protocolId)
  {
  }

  public void NetworkDataInfoChanged(Guid childDtmSystemTag, Guid protocolId, FdtList<IdReference> changedNetworkDataItems)
  {
  }

  public void ProcessDataInfoChanged(Guid childDtmSystemTag, Guid protocolId, FdtList<IdReference> changedIOSignalInfos)
  {
  }

  public void InstanceDataInfoChanged(Guid childDtmSystemTag, FdtList<IdReference> changedAccessbileData)
  {
  }

  public void InstanceDataValueChanged(Guid childDtmSystemTag, FdtList<IdReference> changedAccessbileData)
  {
  }

  public void DeviceDataInfoChanged(Guid childDtmSystemTag, FdtList<IdReference> changedAccessbileData)
  {
  }

  public void GeneralChildDataChanged(Guid childDtmSystemTag)
  {
  }
}
