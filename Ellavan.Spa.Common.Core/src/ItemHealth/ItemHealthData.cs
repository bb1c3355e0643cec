// Lost from the decompiled tree; written from its callers (HealthData's known types,
// ContainerHealthData, ItemHealthDataStorageAccessor): the health data of one audited item.
using System;
using System.Runtime.Serialization;
using Ellavan.Spa.Common.Core.Health;

namespace Ellavan.Spa.Common.Core.ItemHealth
{
    [DataContract]
    public class ItemHealthData : HealthData
    {
        public ItemHealthData(Version version)
            : base(version)
        {
        }

        public ItemHealthData(HealthData other)
            : base(other)
        {
        }
    }
}
