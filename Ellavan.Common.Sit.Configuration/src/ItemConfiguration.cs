/*
 * Immutable pair of a collect configuration, which may be any object, and a clean snapshot
 * collector configuration, compared by value. Equals, GetHashCode and ToString all read the same
 * two fields, so two instances built from equal parts are interchangeable as dictionary keys or in
 * sets.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Ellavan.Common.Sit.Collect;

namespace Ellavan.Common.Sit.Configuration
{
    public class ItemConfiguration
    {
        private readonly object collectConfiguration;
        private readonly CleanSnapshotCollectorConfiguration cleanCollectorConfiguration;

        public ItemConfiguration(object collectConfiguration, CleanSnapshotCollectorConfiguration cleanCollectorConfiguration)
        {
            this.collectConfiguration = collectConfiguration;
            this.cleanCollectorConfiguration = cleanCollectorConfiguration;
        }

        public object CollectConfiguration { get { return this.collectConfiguration; } }
        public CleanSnapshotCollectorConfiguration CleanCollectorConfiguration { get { return this.cleanCollectorConfiguration; } }

        public override bool Equals(object obj)
        {
            // The as-cast yields null for any other type, including a null argument, so those
            // cases return false. The default comparers treat two null fields as equal rather than
            // throwing.
            var item = obj as ItemConfiguration;

            return item != null
                && EqualityComparer<object>.Default.Equals(this.CollectConfiguration, item.CollectConfiguration)
                && EqualityComparer<CleanSnapshotCollectorConfiguration>.Default.Equals(this.CleanCollectorConfiguration, item.CleanCollectorConfiguration);

        }

        public override int GetHashCode()
        {
            // A fixed seed is combined with both field hashes, with the first one multiplied in,
            // so swapping equal-looking values between fields changes the hash. A null field
            // contributes 0 through the default comparer.
            var hashCode = -1246207146;
            hashCode = (hashCode + EqualityComparer<object>.Default.GetHashCode(this.CollectConfiguration)) * -1521134295;
            hashCode = hashCode + EqualityComparer<CleanSnapshotCollectorConfiguration>.Default.GetHashCode(this.CleanCollectorConfiguration);
            return hashCode;
        }

        public override string ToString()
        {
            // Each field is wrapped in braces, giving a shape like {collectConfiguration:{x},
            // cleanCollectorConfiguration:{y}}. A null field prints as empty braces.
            return new StringBuilder("{")
                .Append("collectConfiguration:")
                .Append("{").Append(this.CollectConfiguration).Append("}")
                .Append(", cleanCollectorConfiguration:")
                .Append("{").Append(this.CleanCollectorConfiguration).Append("}")
                .Append("}")
                .ToString();
        }
    }
}
