/*
 * Reduces a map of snapshot holders to the newest snapshot of each item. FetchItemInfos groups the
 * entries by ItemId. GetLastSnapshotsKeys rebuilds one SnapshotKey per item from that grouping,
 * with an optional filter. GetLastSnapshotsHolders then looks each rebuilt key up in the same
 * input map to return its holder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Spa.Common.Sit.Catalog.SnapshotHolder;

namespace Ellavan.Spa.Common.Sit.Catalog.Session
{
	internal static class SessionHelper
	{
		/// <summary>
		/// Returns one key per distinct ItemId, carrying the value and time of its newest entry; an
		/// empty map gives an empty set. Example: (A,v1,10:00), (A,v2,11:00) and (B,x,09:00) yield
		/// (A,v2,11:00) and (B,x,09:00).
		/// </summary>
		public static HashSet<SnapshotKey> GetLastSnapshotsKeys ( IDictionary<SnapshotKey, ISnapshotHolder> key )
		{
			var holders = FetchItemInfos( key );

			var result = new HashSet<SnapshotKey>();
			foreach (var itemInfo in holders)
				result.Add( new SnapshotKey( itemInfo.Key, itemInfo.Value.ItemValue, itemInfo.Value.LastSnapshotTime ) );

			return result;
		}
		
		public static HashSet<SnapshotKey> GetLastSnapshotsKeys ( IDictionary<SnapshotKey, ISnapshotHolder> key, Func<SnapshotKey, bool> spFilter )
		{
			var holders = FetchItemInfos( key );

			var result = new HashSet<SnapshotKey>();
			foreach (var itemInfo in holders)
			{
				var current = new SnapshotKey( itemInfo.Key, itemInfo.Value.ItemValue, itemInfo.Value.LastSnapshotTime );

				// The filter sees only the newest key of each item, so an item whose newest key is
				// rejected is dropped rather than falling back to an older snapshot.
				if (!spFilter( current ))
					continue;

				result.Add( current );
			}
			
			return result;
		}

		private static Dictionary<string, ItemInfo> FetchItemInfos ( IDictionary<SnapshotKey, ISnapshotHolder> dictionary )
		{
			var result = new Dictionary<string, ItemInfo>();

			foreach (var item in dictionary)
			{
				// The comparison is strict, so when two entries of one item share the newest time,
				// the one enumerated first is kept.
				if (!result.TryGetValue( item.Key.ItemId, out ItemInfo info ))
					result.Add( item.Key.ItemId, new ItemInfo( item.Key.ItemValue, item.Key.Time ) );
				else if (info.LastSnapshotTime < item.Key.Time)
					result[ item.Key.ItemId ] = new ItemInfo( item.Key.ItemValue, item.Key.Time );
			}

			return result;
		}

		public static IDictionary<SnapshotKey, ISnapshotHolder> GetLastSnapshotsHolders ( IDictionary<SnapshotKey, ISnapshotHolder> key )
		{
			var result = new Dictionary<SnapshotKey, ISnapshotHolder>();

			// Each rebuilt key equals an entry of the input map because SnapshotKey compares by
			// value, which lets this indexer find it.
			foreach (var item in GetLastSnapshotsKeys( key ))
				result.Add( item, key[ item ] );

			return result;
		}
		
		public static IDictionary<SnapshotKey, ISnapshotHolder> GetLastSnapshotsHolders ( IDictionary<SnapshotKey, ISnapshotHolder> key, Func<SnapshotKey, bool> filter )
		{
			var result = new Dictionary<SnapshotKey, ISnapshotHolder>();

			foreach (var item in GetLastSnapshotsKeys( key, filter ))
				result.Add( item, key[ item ] );

			return result;
		}

		public static ICollection<string> GetItems ( IDictionary<SnapshotKey, ISnapshotHolder> key )
		{
			var result = new HashSet<string>();

			foreach (var it in key)
				if (!result.Contains( it.Key.ItemId ))
					result.Add( it.Key.ItemId );

			return result;
		}

		private sealed class ItemInfo
		{
			private readonly DateTime dateTime;
			private readonly string itemValue;

			public ItemInfo ( string value, DateTime dateTime )
			{
				itemValue = value;
				this.dateTime = dateTime;
			}

			public DateTime LastSnapshotTime => this.dateTime;

			public string ItemValue => this.itemValue;
		}
	}
}
