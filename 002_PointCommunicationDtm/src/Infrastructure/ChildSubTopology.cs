/*
 * Tracks which child DTMs sit on which HART communication channel of this DTM and answers the
 * frame application's add, remove and reposition requests. CreateChannels must run first: it
 * builds the channel list and the channel-to-children map that the other methods read and change
 * under one lock, along with a running child count. Each Begin method wraps its check or update in
 * a DtmOperation, starts it on the owning component and returns it. The matching End method casts
 * that object back and waits for it or returns its result. Adding and removing children notify the
 * TopologyChanged callback, and SetChildrenAddresses messages the last child accepted by add
 * validation.
 */
using Fdt;
using Fdt.Communication;
using Fdt.Dtm;
using Fdt.Dtm.CommonComponent.Contract;
using Fdt.Dtm.CommonComponent.Contract.Infrastructure;
using Fdt.Dtm.CommonComponent.Contract.Topology;
using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;
using Fdt.Frame;
using Fdt.Hart;
using Shared.Messages;
using System;
using System.Collections.Generic;
using System.Linq;
using PointCommunication.Dtm.Infrastructure.Messages;

namespace PointCommunication.Dtm.Infrastructure
{
    /// <summary>
    /// 子的拓扑实现
    /// 一次连一个从
    /// </summary>
    public sealed class ChildSubTopology : IChildSubTopology
    {
        #region Consts

        /// <summary>
        /// Initial values for the MaxChildDtms and MaxChildDtmsPerChannel properties, copied in by
        /// the constructor; callers can change both later through their public setters.
        /// </summary>
        const int DefaultMaxChildDtms = 2;
        const int DefaultMaxChildDtmsPerChannel = 2;
        /// <summary>
        /// System tag of the child most recently accepted by add validation; SetChildrenAddresses
        /// looks the child DTM up by this value.
        /// </summary>
        private Guid _childGuid;
        #endregion











        #region Fields

        /// <summary>
        /// Owning component: supplies the channel registry, the operation scheduler, this DTM's
        /// runtime system tag and the frame application.
        /// </summary>
        readonly IDtmComponent _DtmComponent;

        /// <summary>
        /// Maps a channel id to the system tags of the children on that channel; CreateChannels
        /// replaces the whole object, so read it only under the lock.
        /// </summary>
        Dictionary<string, HashSet<Guid>> _ChannelChildDtms;
        /// <summary>
        /// Kept equal to the total number of tags across all channels: recomputed by
        /// CreateChannels, then raised or lowered by one in ChildAdded and ChildRemoved.
        /// </summary>
        int _ChildDtmCount;
        /// <summary>
        /// One lock guards both the map and the count; Monitor locks are re-entrant, so
        /// GetChannelOfChildDtm can lock again inside a caller that already holds it.
        /// </summary>
        readonly object _ChannelChildDtmsSyncObject;

        #endregion
        #region Constructor

        /// <summary>
        /// The channel map starts empty, so CreateChannels has to run before GetFreeChannel or the
        /// add and remove paths, which index into the map or reject unknown channel ids.
        /// </summary>
        public ChildSubTopology(IDtmComponent dtmComponent)
        {
            _DtmComponent = dtmComponent;
            _ChildDtmCount = 0;
            _ChannelChildDtms = new Dictionary<string, HashSet<Guid>>();
            _ChannelChildDtmsSyncObject = new object();

            TopologyChanged = null;

            MaxChildDtms = DefaultMaxChildDtms;
            MaxChildDtmsPerChannel = DefaultMaxChildDtmsPerChannel;
        }

        #endregion

        #region DTM Topology Configuration Interface
        /// <summary>
        /// Type ids a child must have for add validation to accept it; a TypeInfo.Id not in this
        /// list is refused.
        /// </summary>
        private static List<Guid> PermittedDtmIds { get; } = new List<Guid>
        {
            new System.Guid("{309668CB-9C41-4F34-A711-CE629B7D5795}"),
            new System.Guid("{8EB0A71E-22C3-4F05-A8E3-7C5E49991E33}"),
            new System.Guid("{C1C65FAA-882B-4F40-89C9-18106D210CAB}"),
            new System.Guid("{7A5E446A-AF16-4FAB-B289-37337A0399C7}")
        };
        /// <summary>
        /// 子限制
        /// </summary>
        public int MaxChildDtms { get; set; }

        /// <summary>
        /// 每一个通道的子限制
        /// </summary>
        public int MaxChildDtmsPerChannel { get; set; }

        /// <summary>
        /// 设置通道
        /// </summary>
        /// <param name="count"></param>
        /// <param name="reconfigureChannels"></param>
        /// <param name="channelChildDtms"></param>
        public void CreateChannels(int count, bool reconfigureChannels, Dictionary<string, HashSet<Guid>> channelChildDtms = null)
        {
            //创建了所有的channelconfigurations ，支持HART协议
            var channelConfigurations = new List<CommunicationChannelConfiguration>();
            // A single HART bus category of type Communication, shared by every channel built in
            // the loop below.
            var hartInfo = HartBasicInfo.CreateBusCategory(BusCategory.CategoryType.Communication);

            for (int index = 0; index < count; index++)
            {
                // Ids and names follow the index: a count of 3 gives channel0, channel1 and
                // channel2, named HART Channel 0 to HART Channel 2; a count of zero leaves an
                // empty channel list.
                var channelConfiguration = new CommunicationChannelConfiguration("channel" + index, "HART Channel " + index, new List<BusCategory> { hartInfo });
                channelConfigurations.Add(channelConfiguration);
            }
            ChannelConfigurations = channelConfigurations;


            // Only when this flag is true does the component's channel registry receive the new
            // list; otherwise only the local configuration and map change.
            if(reconfigureChannels == true)
            {
                _DtmComponent.Channels.SetCommunicationChannels(channelConfigurations);
            }

            lock (_ChannelChildDtmsSyncObject)
            {
                // With no map supplied, the new map keeps the children of each channel id that
                // still exists and drops the rest: three channels holding one child each, rebuilt
                // with count 2, keep channel0 and channel1 and end with a count of 2.
                if (channelChildDtms == null)
                {
                    channelChildDtms = new Dictionary<string, HashSet<Guid>>();

                    foreach (var channelConfiguration in channelConfigurations)
                    {
                        var childDtms = _ChannelChildDtms.ContainsKey(channelConfiguration.Id) ? _ChannelChildDtms[channelConfiguration.Id] : new HashSet<Guid>();
                        channelChildDtms.Add(channelConfiguration.Id, childDtms);
                    }
                }

                // A map passed in by the caller replaces the current one as it is, and the sum
                // below counts its children.
                _ChannelChildDtms = channelChildDtms;
                _ChildDtmCount = channelChildDtms.Sum(channel => channel.Value.Count);
            }

            // Raised after the lock is released; the callback learns whether any children remain
            // and whether channels were reconfigured.
            OnTopologyChanged(reconfigureChannels);
        }

        /// <summary>
        /// Returns the map object itself rather than a copy, so later changes made by this class
        /// show through in what the caller holds.
        /// </summary>
        public Dictionary<string, HashSet<Guid>> GetChannelTopology()
        {
            lock (_ChannelChildDtmsSyncObject)
            {
                return _ChannelChildDtms;
            }
        }

        /// <summary>
        /// 为新加入的从寻找支持该协议的空闲通道
        /// </summary>
        /// <param name="supportedProtocolId"></param>
        /// <returns></returns>
        public ChannelReference GetFreeChannel(Guid supportedProtocolId)
        {
            //返回第一个支持supportedProtocolId 而且该通道上的从少于MaxChildDtmsPerChannel的通道
            lock (_ChannelChildDtmsSyncObject)
            {
                // Picks the first channel, in creation order, whose initial protocols include a
                // Communication category with the given protocol id and that holds fewer than
                // MaxChildDtmsPerChannel children; First throws InvalidOperationException when no
                // channel qualifies. With the default of 2, a channel holding one child still
                // counts as free.
                var channelConfiguration = ChannelConfigurations.First(channelConfigurations => channelConfigurations.InitiallySupportedProtocols.Any(busCategory => busCategory.CommunicationType == BusCategory.CategoryType.Communication && busCategory.ProtocolId == supportedProtocolId) && _ChannelChildDtms[channelConfigurations.Id].Count < MaxChildDtmsPerChannel);
                // The reference pairs this DTM's own system tag with the chosen channel id.
                return new ChannelReference(_DtmComponent.RuntimeInformation.DtmSystemTag, channelConfiguration.Id);
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// 输入的通道配置
        /// </summary>
        public IEnumerable<CommunicationChannelConfiguration> ChannelConfigurations { get; private set; }
        #region Callbacks

        /// <summary>
        /// 拓扑改变的处理方法
        /// </summary>
        public Action<bool, bool> TopologyChanged { private get; set; }
        /// <summary>
        /// The first argument is true when at least one child is registered; the second passes the
        /// reconfigure flag through. Nothing is raised while no callback is set.
        /// </summary>
        private void OnTopologyChanged(bool reconfigureChannels)
        {
            TopologyChanged?.Invoke(_ChildDtmCount > 0, reconfigureChannels);
        }

        #endregion

        #endregion

        #region Internals
        /// <summary>
        /// Linear search over the channels; returns the first channel id whose set holds the tag,
        /// or null when the child is on no channel.
        /// </summary>
        string GetChannelOfChildDtm(System.Guid childDtmSystemTag)
        {
            lock (_ChannelChildDtmsSyncObject)
            {
                foreach (var channelChildDtm in _ChannelChildDtms)
                {
                    if (channelChildDtm.Value.Contains(childDtmSystemTag))
                        return channelChildDtm.Key;
                }
            }
            return null;
        }

        #endregion
        /// <summary>
        /// Queues the add check and returns at once; EndValidateAddChild gives the verdict, false
        /// meaning refused.
        /// </summary>
        public IAsyncResult BeginValidateAddChild(string channelId, TypeInfo typeInfo, Guid dtmSystemTag, Guid dtmSystemTagOfPredecessor, AsyncCallback callback, object asyncState)
        {
            var operation = new DtmOperation<bool>("ChildSubTopology.ValidateAddChild",
                                                   op =>
                                                   {
                                                       lock (_ChannelChildDtmsSyncObject)
                                                       {
                                                           // A child already placed on any channel is refused
                                                           // before the channel id is even checked.
                                                           if (GetChannelOfChildDtm(dtmSystemTag) != null)
                                                           {
                                                               return false;
                                                           }

                                                           // An unknown channel id fails the operation with a
                                                           // configuration error instead of returning false.
                                                           if (_ChannelChildDtms.ContainsKey(channelId) == false)
                                                           {
                                                               throw new FdtConfigurationErrorException();
                                                           }

                                                           // Total cap: with the default of 2, a third child is
                                                           // refused even when a channel is empty.
                                                           if (_ChildDtmCount >= MaxChildDtms)
                                                           {
                                                               return false;
                                                           }

                                                           // Only an empty channel accepts a child, so each
                                                           // channel carries at most one.
                                                           if (_ChannelChildDtms[channelId].Count >= 1)
                                                           {
                                                               return false;
                                                           }

                                                           // The type check comes last, so a duplicate, a full
                                                           // topology or an occupied channel is refused before
                                                           // the type is looked at.
                                                           if (PermittedDtmIds.Contains(typeInfo.Id) == false)
                                                           {
                                                               return false;
                                                           }
                                                       }

                                                       // Remembered only when every check passes, and
                                                       // written after the lock is released.
                                                       _childGuid = dtmSystemTag;
                                                       return true;
                                                   }, callback, asyncState);

            _DtmComponent.DtmOperation.Start(operation, DtmOperationExecutionType.Default);

            return operation;
        }

        /// <summary>
        /// Needs the object BeginValidateAddChild returned, otherwise the cast throws
        /// InvalidCastException; GetResult yields the delegate's boolean.
        /// </summary>
        public bool EndValidateAddChild(IAsyncResult asyncResult)
        {
            var operation = (DtmOperation<bool>)asyncResult;
            return operation.GetResult();
        }

        /// <summary>
        /// Records the child without repeating the add rules, so ValidateAddChild for the same
        /// channel and tag is run first.
        /// </summary>
        public IAsyncResult BeginChildAdded(string channelId, TypeInfo typeInfo, Guid dtmSystemTag, Guid dtmSystemTagOfPredecessor, AsyncCallback callback, object asyncState)
        {
            var operation = new DtmOperation("ChildSubTopology.ChildAdded", op =>
                                                                            {
                                                                                lock (_ChannelChildDtmsSyncObject)
                                                                                {
                                                                                    // Map and count change together under the lock so a
                                                                                    // reader holding the lock sees them agree.
                                                                                    _ChannelChildDtms[channelId].Add(dtmSystemTag);
                                                                                    _ChildDtmCount++;
                                                                                }

                                                                                // Reports a changed topology with the reconfigure
                                                                                // flag set to true.
                                                                                OnTopologyChanged(true);
                                                                            }, callback, asyncState);
            _DtmComponent.DtmOperation.Start(operation, DtmOperationExecutionType.Default);

            return operation;
        }

        public void EndChildAdded(IAsyncResult asyncResult)
        {
            var operation = (DtmOperation)asyncResult;
            operation.Wait();
        }

        /// <summary>
        /// Removal is allowed only for a child recorded on exactly the named channel.
        /// </summary>
        public IAsyncResult BeginValidateRemoveChild(string channelId, Guid dtmSystemTag, AsyncCallback callback, object asyncState)
        {
            var operation = new DtmOperation<bool>("ChildSubTopology.ValidateRemoveChild",
                                                   op =>
                                                   {
                                                       lock (_ChannelChildDtmsSyncObject)
                                                       {
                                                           if (_ChannelChildDtms.ContainsKey(channelId) == false)
                                                           {
                                                               throw new FdtConfigurationErrorException();
                                                           }

                                                           // Finds the child's channel across all channels and
                                                           // compares it; a child on another channel, or on
                                                           // none, gives false.
                                                           return GetChannelOfChildDtm(dtmSystemTag) == channelId;
                                                       }
                                                   }, callback, asyncState);

            _DtmComponent.DtmOperation.Start(operation, DtmOperationExecutionType.Default);


            return operation;
        }

        public bool EndValidateRemoveChild(IAsyncResult asyncResult)
        {
            var operation = (DtmOperation<bool>)asyncResult;
            return operation.GetResult();
        }

        public IAsyncResult BeginChildRemoved(string channelId, Guid dtmSystemTag, AsyncCallback callback, object asyncState)
        {
            var operation = new DtmOperation("ChildSubTopology.ChildRemoved",
                                             op =>
                                             {
                                                 lock (_ChannelChildDtmsSyncObject)
                                                 {
                                                     // An empty topology fails the operation instead of
                                                     // pushing the count below zero.
                                                     if (_ChildDtmCount == 0)
                                                         throw new FdtOperationFailedException("Failed to remove a child DTM. No child DTMs is available.");

                                                     _ChannelChildDtms[channelId].Remove(dtmSystemTag);
                                                     _ChildDtmCount--;
                                                 }

                                                 OnTopologyChanged(true);
                                             }, callback, asyncState);
            _DtmComponent.DtmOperation.Start(operation, DtmOperationExecutionType.Default);

            return operation;
        }

        public void EndChildRemoved(IAsyncResult asyncResult)
        {
            var operation = (DtmOperation)asyncResult;
            operation.Wait();
        }

        /// <summary>
        /// Every reposition is accepted, and ChildRepositioned changes nothing, because the map
        /// holds unordered sets with no position to update.
        /// </summary>
        public IAsyncResult BeginValidateRepositionChild(string channelId, Guid dtmSystemTag, Guid dtmSystemTagOfPredecessor, AsyncCallback callback, object asyncState)
        {
            var operation = new DtmOperation<bool>("ChildSubTopology.ValidateRepositionChild", op => true, callback, asyncState);
            _DtmComponent.DtmOperation.Start(operation, DtmOperationExecutionType.Default);

            return operation;
        }

        public bool EndValidateRepositionChild(IAsyncResult asyncResult)
        {
            var operation = (DtmOperation<bool>)asyncResult;
            return operation.GetResult();
        }

        public IAsyncResult BeginChildRepositioned(string channelId, Guid dtmSystemTag, Guid dtmSystemTagOfPredecessor, AsyncCallback callback, object asyncState)
        {
            var operation = new DtmOperation("ChildSubTopology.ChildRepositioned",
                                             op => { }, callback, asyncState);
            _DtmComponent.DtmOperation.Start(operation, DtmOperationExecutionType.Default);

            return operation;
        }

        public void EndChildRepositioned(IAsyncResult asyncResult)
        {
            var operation = (DtmOperation)asyncResult;
            operation.Wait();
        }

        /// <summary>
        /// Looks up the child DTM by the stored system tag, sends it one
        /// SetDeviceAddressRequestMessage, waits for the send to finish, and returns the caller's
        /// address list as given.
        /// </summary>
        public IAsyncResult BeginSetChildrenAddresses(string channelId, FdtList<DeviceAddressInfo> addressList, SetDeviceAddressMethod setAddressMode, ProgressCallback progress, AsyncCallback callback, object asyncState)
        {
            var operation = new DtmOperation<FdtList<DeviceAddressInfo>>("SetChildrenAddresses", context =>
            {
                // Read DTM by identifier
                var dtmAsyncOperation = _DtmComponent.FrameApplication.Topology.BeginGetDtm(this._childGuid, null, null);
                var childDtmProxy = _DtmComponent.FrameApplication.Topology.EndGetDtm(dtmAsyncOperation);

                // Create request message
                var requestMessages = new FdtList<DtmRequestMessage>
                                      {
                                          new SetDeviceAddressRequestMessage()
                                      };

                // Send request
                var messagingAsyncOperation = childDtmProxy.DtmMessaging.BeginSendMessages(requestMessages, null, null, null);
                childDtmProxy.DtmMessaging.EndSendMessages(messagingAsyncOperation);

                return addressList;
            }, callback, asyncState);
            // Unlike the topology operations, this one is started with the Domain execution type.
            _DtmComponent.DtmOperation.Start(operation, DtmOperationExecutionType.Domain);

            return operation;
        }

        /// <summary>
        /// Returns the address list that was handed to BeginSetChildrenAddresses.
        /// </summary>
        public FdtList<DeviceAddressInfo> EndSetChildrenAddresses(IAsyncResult asyncResult)
        {
            var operation = (DtmOperation<FdtList<DeviceAddressInfo>>)asyncResult;
            return operation.GetResult();
        }

    }
}
