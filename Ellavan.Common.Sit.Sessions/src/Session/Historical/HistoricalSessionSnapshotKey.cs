/*
 * Snapshot key for historical sessions, serialized under a fixed data-contract name. It keeps its
 * base equality and adds a text form and a conversion from a zero-session key.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.Sessions.Session.Zero;

namespace Ellavan.Common.Sit.Sessions.Session.Historical
{
	/// <summary>
	/// Ключ снимка.
	/// </summary>
	[DataContract(Name = "HistoricalSessionSnapshotKey", Namespace = "sqla")]
	public partial class HistoricalSessionSnapshotKey : SnapshotKey
	{
		/// <summary>
		/// Sentinel key with a null item key and DateTime.MinValue. PathHistoricalSession stores
		/// its completion marker under it and hides it from key listings.
		/// </summary>
		private static readonly HistoricalSessionSnapshotKey fakeKey = new HistoricalSessionSnapshotKey(null, default(DateTime));

		internal static HistoricalSessionSnapshotKey FakeKey => fakeKey;

		public HistoricalSessionSnapshotKey(ItemKey itemKey, DateTime collectTime) : base(itemKey, collectTime)
		{
		}

		protected override string XmlTypeName
		{
			get { return "HistoricalSessionSnapshotKey"; }
		}

		public override string ToString()
		{
			// Produces text like "HistoricalSessionSnapshotKey {ItemKey: x, CollectTime: t}", with
			// each part formatted by its own ToString.
			return new StringBuilder("HistoricalSessionSnapshotKey").Append(" {").Append("ItemKey").Append(": ").Append(ItemKey).Append(", ").Append("CollectTime").Append(": ").Append(CollectTime).Append('}').ToString();
		}

		public override bool Equals(Object obj)
		{
			return base.Equals(obj);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		/// <summary>
		/// Создание строгого ключа из нулевого ключа.
		/// </summary>
		public static HistoricalSessionSnapshotKey Create(ZeroSessionSnapshotKey zeroSessionSnapshotKey)
		{
			// Copies only the item key and collect time; a null argument throws
			// NullReferenceException.
			return new HistoricalSessionSnapshotKey(zeroSessionSnapshotKey.ItemKey, zeroSessionSnapshotKey.CollectTime);
		}
	}
}
