/*
 * Operation key scoped to a single item: it pairs an operation name with an ItemKey, and both
 * values drive equality, hashing and serialization.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

using Ellavan.Common.Sit.Keys;

namespace Ellavan.Common.Sit.OperationService.Keys
{
    [DataContract(Name = "ItemOperationKey", Namespace = "sqla")]
    public class ItemOperationKey : OperationKey
    {
        /// <summary>
        /// Backing field for ItemKey; it is written only through the constructor or during
        /// deserialization.
        /// </summary>
        private ItemKey itemKey;
        public ItemOperationKey(string operationName, ItemKey itemKey)
            : base(operationName)
        {
            ItemKey = itemKey;
        }

        [DataMember(Name = "ItemKey")]
        public ItemKey ItemKey
        {
            get
            {
                return this.itemKey;
            }
            private set
            {
                this.itemKey = value;
            }
        }

        public override string ToString()
        {
            // The item key text sits in its own braces after the operation name, so the two parts
            // stay visually separate.
            return new System.Text.StringBuilder(GetType().Name)
                         .Append(":{").Append(" ")
                         .Append("OperationName: ").Append(OperationName).Append(";").Append(" ")
                         .Append("{").Append(ItemKey).Append(";").Append('}')
                         .ToString();
        }

        public override bool Equals(object obj)
        {
            // Requires another ItemOperationKey; the names are checked by the base, and the item
            // keys by the default comparer, which also matches two nulls.
            ItemOperationKey key = obj as ItemOperationKey;

            if (key == null)
            {
                return false;
            }

            return base.Equals(obj)
                && EqualityComparer<ItemKey>.Default.Equals(this.ItemKey, key.ItemKey);
        }

        public override int GetHashCode()
        {
            // Uses a different seed from the container key's hash but the same wrapping combine of
            // the name hash and the item key hash.
            return unchecked(
                (2100992331 + base.GetHashCode()) * -1521134295
                + EqualityComparer<ItemKey>.Default.GetHashCode(this.ItemKey)
            );
        }
    }
}
