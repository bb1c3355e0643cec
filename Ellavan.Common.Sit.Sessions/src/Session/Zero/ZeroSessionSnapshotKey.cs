/*
 * The concrete snapshot key for zero sessions. It adds a tagged text form, equality that is
 * limited to this exact type family, and a static factory.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using Ellavan.Common.Sit.Keys;

namespace Ellavan.Common.Sit.Sessions.Session.Zero
{
    [DataContract(Name = "ZeroSessionSnapshotKey", Namespace = "sqla")]
    public partial class ZeroSessionSnapshotKey : SnapshotKey
    {
        public ZeroSessionSnapshotKey(ItemKey itemKey, DateTime collectTime) : base(itemKey, collectTime)
        {
        }

        protected override string XmlTypeName => "ZeroSessionSnapshotKey";

        /// <summary>
        /// This produces "ZeroSessionSnapshotKey{ItemKey={…},CollectTime={…}}". Append(object)
        /// formats each value with its own ToString, so the time follows the current culture.
        /// </summary>
        public override string ToString()
        {
            return new StringBuilder(XmlTypeName)
                .Append("{")
                .Append("ItemKey=")
                .Append("{")
                .Append(ItemKey)
                .Append("}")
                .Append(",CollectTime=")
                .Append("{")
                .Append(CollectTime)
                .Append("}")
                .Append('}')
                .ToString();
        }

        public override bool Equals(object obj)
        {
            // Another SnapshotKey subclass with the same fields is unequal when compared from this
            // side. The base then compares ItemKey and CollectTime.
            if (obj is ZeroSessionSnapshotKey)
                return base.Equals(obj);
            return false;
        }

        public override int GetHashCode()
        {
            // Delegating to the base keeps the hash consistent with Equals, because equality is
            // always settled by the base's two fields.
            return base.GetHashCode();
        }

        public static ZeroSessionSnapshotKey Create(ItemKey itemKey, DateTime collectionTime)
        {
            return new ZeroSessionSnapshotKey(itemKey, collectionTime);
        }
    }
}
