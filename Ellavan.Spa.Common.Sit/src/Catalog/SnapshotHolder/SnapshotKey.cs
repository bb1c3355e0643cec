/*
 * Immutable key naming one snapshot by item id, item value and time, compared by value so that an
 * equal key can be rebuilt and used to look up dictionaries and sets.
 */
using System;

namespace Ellavan.Spa.Common.Sit.Catalog.SnapshotHolder
{
	[Serializable]
	internal class SnapshotKey
	{
		protected bool Equals ( SnapshotKey other )
		{
			return itemId == other.itemId 
				&& itemValue == other.itemValue 
				&& time.Equals( other.time );
		}

		public override bool Equals ( object obj )
		{
			if (ReferenceEquals( null, obj ))
				return false;
	
			if (ReferenceEquals( this, obj ))
				return true;
	
			// The exact-type test means an instance of a derived type never equals a base
			// SnapshotKey.
			if (obj.GetType() != GetType())
				return false;
	
			return Equals( (SnapshotKey)obj );
		}

		public override int GetHashCode ()
		{
			// Null strings hash as 0, and DateTime equality and hashing follow its ticks.
			return (((((itemId?.GetHashCode() ?? 0) * 397) ^ (itemValue?.GetHashCode() ?? 0)) * 397) ^ time.GetHashCode());
		}

		public SnapshotKey ( string itemId, string itemValue, DateTime time )
		{
			this.itemId = itemId;
			this.itemValue = itemValue;
			this.time = time;
		}

		private readonly string itemId;
		private readonly string itemValue;
		private readonly DateTime time;

		public string ItemId => this.itemId;

		public string ItemValue => this.itemValue;

		public DateTime Time => this.time;

		public override string ToString ()
		{
			return string.Format( "ItemId={0}, ItemValue={1}, Time={2}", ItemId, ItemValue, Time );
		}
	}
}
