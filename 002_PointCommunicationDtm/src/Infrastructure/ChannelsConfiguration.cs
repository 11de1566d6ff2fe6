/*
 * Data contract for the channel count and the child GUIDs of each channel, stored under the key
 * PersistencyKey and stamped with version 1. Through IExtensibleDataObject, unknown members read
 * in are kept in ExtensionData and written back out.
 */
namespace PointCommunication.Dtm.Infrastructure
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [DataContract]
    internal class ChannelsConfiguration : IExtensibleDataObject
    {
        private const int CurrentVersion = 1;
        public const string PersistencyKey = nameof(ChannelsConfiguration);

        public ChannelsConfiguration()
        {
            Version = CurrentVersion;
        }

        [DataMember]
        public int Version { get; private set; }

        [DataMember]
        public int NumberOfChannels { get; set; }

        [DataMember]
        public Dictionary<string, HashSet<Guid>> ChannelTopology { get; set; }

        public ExtensionDataObject ExtensionData { get; set; }
    }
}
