namespace Ellavan.Common.ActiveDirectory
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Basic representation of a schema object.
	/// </summary>
	///
	[Serializable]
	public abstract class SchemaObject
	{
		/// <summary>
		/// Gets or sets the name of the schema object.
		/// </summary>
		///
		public string Name
		{
			get
			{
				return this.ldapDisplayName;
			}
			set
			{
				this.ldapDisplayName = value;
			}
		}

		/// <summary>
		/// Gets or sets the GUID of the schema object.
		/// </summary>
		///
		public Guid SchemaGuid
		{
			get
			{
				return this.schemaGuid;
			}
			set
			{
				this.schemaGuid = value;
			}
		}
		private string ldapDisplayName;
		private Guid schemaGuid;
	}

	/// <summary>
	/// Represents a collection of SchemaObjects.
	/// </summary>
	///
	public class SchemaObjectCollection : ICollection<SchemaObject>
	{
		/// <summary>
		/// Names are keyed ignoring case, so "cn" and "CN" count as one entry and a lookup by
		/// either finds it.
		/// </summary>
		private System.Collections.Generic.Dictionary<string, SchemaObject> byName = new Dictionary<string, SchemaObject>(StringComparer.OrdinalIgnoreCase);
		/// <summary>
		/// Each item is stored in both maps. Every Add and Remove must touch both so that name and
		/// GUID lookups stay in step.
		/// </summary>
		private System.Collections.Generic.Dictionary<Guid, SchemaObject> byGuid = new Dictionary<Guid, SchemaObject>();

		/// <summary>
		/// Gets the number of schema objects in the collection.
		/// </summary>
		/// 
		public int Count
		{
			get
			{
				// Both maps hold the same items, so the count from either one is the same.
				return this.byName.Count;
			}
		}

		/// <summary>
		/// Returns True if the collection is read-only. Otherwise False.
		/// </summary>
		/// 
		public bool IsReadOnly
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Adds an item to the collection.
		/// </summary>
		/// 
		/// <param name="item">
		/// ObjectClass to add to the collection.
		/// </param>
		/// 
		public void Add(SchemaObject item)
		{
			// An item whose name or GUID is already present is skipped silently, with no
			// exception. For example, a new name with an existing GUID is not added. This keeps
			// the two maps one-to-one.
			if (!Contains(item))
			{
				// A null Name makes the Dictionary throw ArgumentNullException.
				this.byName.Add(item.Name, item);
				this.byGuid.Add(item.SchemaGuid, item);
			}
		}

		/// <summary>
		/// Removes all items from the collection.
		/// </summary>
		/// 
		public void Clear()
		{
			this.byGuid.Clear();
			this.byName.Clear();
		}

		/// <summary>
		/// Determines whether the collection contains a specified ObjectClass.
		/// </summary>
		/// 
		/// <param name="item">
		/// ObjectClass to look for in the collection.
		/// </param>
		/// 
		/// <returns>
		/// Returns True if the ObjectClass is found in the collection.
		/// </returns>
		/// 
		public bool Contains(SchemaObject item)
		{
			// A match on either key counts as contained, which is the rule Add relies on to skip
			// duplicates.
			if (Contains(item.Name))
				return true;

			return Contains(item.SchemaGuid);
		}

		/// <summary>
		/// Determines whether a specified schema LDAP Name is found in the collection.
		/// </summary>
		/// 
		/// <param name="name">
		/// Schema LDAP Name to look for.
		/// </param>
		/// 
		/// <returns>
		/// True if value is found in collection. Otherwise False.
		/// </returns>
		/// 
		public bool Contains(string name)
		{
			return this.byName.ContainsKey(name);
		}

		/// <summary>
		/// Determines whether a specified Schema GUID is found in the collection.
		/// </summary>
		/// 
		/// <param name="schemaGuid">
		/// Schema GUID to look for.
		/// </param>
		/// 
		/// <returns>
		/// True if value is found in collection. Otherwise False.
		/// </returns>
		/// 
		public bool Contains(Guid schemaGuid)
		{
			return this.byGuid.ContainsKey(schemaGuid);
		}

		/// <summary>
		/// Gets the element at the specified schema LDAP Display Name.
		/// </summary>
		/// 
		/// <remarks>
		/// Always returns null from the 'get' accessor if the schema LDAP Display Name is not found in the collection.
		/// </remarks>
		/// 
		public SchemaObject this[string name]
		{
			get
			{
				// When the name is not found, TryGetValue leaves po at null, so a missing name
				// returns null instead of throwing.
				this.byName.TryGetValue(name, out var po);
				return po;
			}
		}

		/// <summary>
		/// Gets the element at the specified schema Guid.
		/// </summary>
		/// 
		/// <remarks>
		/// Always returns null from the 'get' accessor if the schema Guid is not found in the collection.
		/// </remarks>
		/// 
		public SchemaObject this[Guid schemaGuid]
		{
			get
			{
				this.byGuid.TryGetValue(schemaGuid, out var po);
				return po;
			}
		}

		/// <summary>
		/// Copies the complete collection to a specified one-dimensional array, starting at the specified target array index.
		/// </summary>
		/// 
		/// <param name="array">
		/// One-dimensional array to copy the collection items to.
		/// </param>
		/// 
		/// <param name="arrayIndex">
		/// Index in the 'array' argument to start copying collection items to.
		/// </param>
		/// 
		public void CopyTo(SchemaObject[] array, int arrayIndex)
		{
			int index = 0;

			// Order follows the name map's enumeration order, not insertion order or sorted order.
			foreach (var item in this.byName)
				array[arrayIndex + index++] = item.Value;
		}

		/// <summary>
		/// Returns an enumerator that iterates through the collection.
		/// </summary>
		/// 
		public System.Collections.Generic.IEnumerator<SchemaObject> GetEnumerator()
		{
			return this.byName.Values.GetEnumerator();
		}

		/// <summary>
		/// Removes the first occurrence of a specific item from the collection.
		/// </summary>
		/// 
		/// <param name="item">
		/// Item to remove.
		/// </param>
		/// 
		/// <returns>
		/// True if item was successfully removed from the collection, Otherwise False.
		/// </returns>
		/// 
		public bool Remove(SchemaObject item)
		{
			// The item is found by its name, ignoring case. Its GUID is then removed using the
			// value on the stored item, not the passed one.
			bool removed = this.byName.TryGetValue(item.Name, out var stored) && this.byName.Remove(item.Name);
			if (removed)
				this.byGuid.Remove(stored.SchemaGuid);

			return removed;
		}

		/// <summary>
		/// Returns an enumerator that iterates through the collection.
		/// </summary>
		/// 
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}
	}
}
