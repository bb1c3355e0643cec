/*
 * Persisted data-contract record of when the last collection of an item started. It is replaced
 * rather than mutated: SetLastCollectStartDateTime returns a new instance, and Create starts at
 * DateTime.MinValue.
 */
using System;
using System.Runtime.Serialization;

namespace Ellavan.Common.Sit.Manager.Data
{
    [DataContract(Name = "ItemData", Namespace = "sqla")]
    public class ItemData
    {
        private ItemData(DateTime lastCollectStartDateTime)
        {
            LastCollectStartDateTime = lastCollectStartDateTime;
        }

        [DataMember(Name = nameof(LastCollectStartDateTime))]
        public DateTime LastCollectStartDateTime { get; private set; }

        public ItemData SetLastCollectStartDateTime(DateTime lastCollectStartDateTime)
        {
            // The current instance is left unchanged, so callers must keep the returned object.
            var itemData = new ItemData(lastCollectStartDateTime);
            return itemData;
        }

        public static ItemData Create()
        {
            var itemData = new ItemData(new DateTime());
            return itemData;
        }
    }
}
