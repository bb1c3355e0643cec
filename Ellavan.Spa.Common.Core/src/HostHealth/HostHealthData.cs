/*
 * Extends HealthData with a map from container id to ContainerHealthData, forming the single
 * record that the host, container and item accessors all read and rewrite. Both constructors start
 * from an empty map, and the copy constructor fills it with a new ContainerHealthData for each
 * source entry. The map is a data contract member. A deserializing hook creates it because
 * constructors do not run during data contract deserialization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Ellavan.Spa.Common.Core.Health;

namespace Ellavan.Spa.Common.Core.HostHealth
{
    [DataContract()]
    public class HostHealthData : HealthData
    {
        private IDictionary<string, ContainerHealthData> containersHealthData;

        public HostHealthData(Version version) 
            : base(version)
        {
            InitializeMembers();
        }

        public HostHealthData(HostHealthData other) 
            : base(other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));

            InitializeMembers();

            // Each value is rebuilt with ContainerHealthData's copy constructor, so the copy holds
            // new entry objects rather than the source's.
            ContainersHealthData.Assign(other.ContainersHealthData.Select (i=>new KeyValuePair <string, ContainerHealthData> (i.Key, new ContainerHealthData (i.Value))));
        }

        private void InitializeMembers()
        {
            ContainersHealthData = new Dictionary<string, ContainerHealthData>();
        }

        [OnDeserializing]
        void OnDeserializing(StreamingContext ctx)
        {
            // Data contract deserialization does not run constructors, so the map would otherwise
            // be null when the data lacks this member.
            if (ContainersHealthData == null)
            {
                InitializeMembers();
            }
        }

        [DataMember]
        public IDictionary<string, ContainerHealthData> ContainersHealthData
        {
            get { return containersHealthData; }

            // The private setter lets only InitializeMembers and the serializer replace the map;
            // other code can only change its contents.
            private set { containersHealthData = value; }
        }
    }
}
