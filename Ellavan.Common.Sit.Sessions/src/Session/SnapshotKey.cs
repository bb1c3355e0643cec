/*
 * An abstract key that names one snapshot by its item key and collection time, with data contract
 * names for serialization. Two keys are equal when both fields match, and the hash is built from
 * those same two fields.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Ellavan.Common.Sit.Keys;

namespace Ellavan.Common.Sit.Sessions.Session
{
    [DataContract(Name = "SnapshotKey", Namespace = "sqla")]
    public abstract class SnapshotKey : Key
    {
        protected SnapshotKey(ItemKey itemKey, DateTime collectTime)
        {
            this.ItemKey = itemKey;
            this.CollectTime = collectTime;
        }

        [DataMember(Name = "ItemKey")]
        public ItemKey ItemKey { get; private set; }

        [DataMember(Name = "CollectTime")]
        public DateTime CollectTime { get; private set; }

        protected abstract string XmlTypeName { get; }

        public override bool Equals(object obj)
        {
            // ItemKey is compared with its default comparer. DateTime == compares ticks only, so
            // two times with the same ticks but a different Kind still count as equal.
            if (obj is SnapshotKey snapshotKey)
                return EqualityComparer<ItemKey>.Default.Equals(ItemKey, snapshotKey.ItemKey) &&
                       CollectTime == snapshotKey.CollectTime;

            return false;
        }

        public override int GetHashCode()
        {
            // The hash mixes the same two fields that Equals compares, so equal keys get equal
            // hashes.
            var hashCode = -1093902160 + EqualityComparer<ItemKey>.Default.GetHashCode(ItemKey);
            hashCode = hashCode * -1521134295 + CollectTime.GetHashCode();
            return hashCode;
        }
    }
}
