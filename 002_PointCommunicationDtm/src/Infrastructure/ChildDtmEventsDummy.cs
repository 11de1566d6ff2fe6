/*
 * Implements the child DTM event notifications with empty methods, so that any event sent to this
 * object is accepted and ignored.
 */
using System;
using Fdt;
using Fdt.Dtm;

namespace PointCommunication.Dtm.Infrastructure
{
    /// <summary>
    /// Each method returns at once without using its arguments, and none of them throws.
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
}
