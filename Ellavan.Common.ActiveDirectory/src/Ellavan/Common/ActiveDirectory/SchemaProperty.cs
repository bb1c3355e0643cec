namespace Ellavan.Common.ActiveDirectory
{
	using System;
	using System.Collections.Generic;
	using System.DirectoryServices.ActiveDirectory;
	using System.Linq;

	/// <summary>
	/// Represents a property object in the AD schema.
	/// </summary>
	///
	[Serializable]
	public class SchemaProperty : SchemaObject, IComparable<SchemaProperty>, IEquatable<SchemaProperty>
	{
		/// <summary>
		/// Gets or sets the boolean value indicating if the schema property object is indexed in AD.
		/// </summary>
		///
		public bool IsIndexed
		{
			// The properties below are plain stored flags; nothing in this class checks them or
			// enforces any link between them.
			get
			{
				return this.isIndexed;
			}
			set
			{
				this.isIndexed = value;
			}
		}

		/// <summary>
		/// Gets or sets the boolean value indicating if the schema property object is indexed in AD GC.
		/// </summary>
		///
		public bool IsInGlobalCatalog
		{
			get
			{
				return this.isInGC;
			}
			set
			{
				this.isInGC = value;
			}
		}

		/// <summary>
		/// Gets or sets the boolean value indicating if the attribute is maintained on deleted objects.
		/// </summary>
		///
		public bool IsOnTombstonedObject
		{
			get
			{
				return this.isOnTombstonedObject;
			}
			set
			{
				this.isOnTombstonedObject = value;
			}
		}

		/// <summary>
		/// Gets or sets the boolean value indicating if the syntax for the attribute is a single value.
		/// </summary>
		///
		public bool IsSingleValued
		{
			get
			{
				return this.isSingleValued;
			}
			set
			{
				this.isSingleValued = value;
			}
		}

		/// <summary>
		/// Gets or sets the syntax for the attribute.
		/// </summary>
		///
		public ActiveDirectorySyntax Syntax
		{
			get
			{
				return this.syntax;
			}
			set
			{
				this.syntax = value;
			}
		}

		/// <summary>
		/// Gets or sets the boolean value indicating if the attribute is a backlink; that is, if it links to an object that points to the container of the backlink.
		/// </summary>
		///
		public bool IsBackLink
		{
			get
			{
				return this.isBackLink;
			}
			set
			{
				this.isBackLink = value;
			}
		}

		/// <summary>
		/// Gets or sets the Guid for the attribute security.
		/// </summary>
		///
		public Guid AttributeSecurityGuid
		{
			get
			{
				return this.attributeSecurityGuid;
			}
			set
			{
				this.attributeSecurityGuid = value;
			}
		}
		private bool isIndexed;
		private bool isInGC;
		private bool isOnTombstonedObject;
		private bool isSingleValued;
		private ActiveDirectorySyntax syntax;
		private bool isBackLink;
		private Guid attributeSecurityGuid;

		/// <summary>
		/// Determines whether the specified object is equal to the current object.
		/// </summary>
		/// 
		/// <param name="other">
		/// SchemaProperty to compare to the current object.
		/// </param>
		/// 
		/// <returns>
		/// True for equality. Otherwise False.
		/// </returns>
		/// 
		public bool Equals(SchemaProperty other)
		{
			// Properties are equal by SchemaGuid alone, so two properties with different names but
			// the same GUID are equal.
			if (other != null)
				return this.SchemaGuid == other.SchemaGuid;
			else
				return false;
		}

		/// <summary>
		/// Implements <see cref="IComparable"/>.
		/// </summary>
		/// 
		public int CompareTo(SchemaProperty other)
		{
			// A null argument throws ArgumentException rather than sorting first.
			if (other == null)
				throw new ArgumentException();

			// Ordering goes by name, ignoring case, while equality goes by GUID. So CompareTo can
			// return 0 for two properties that Equals reports as different.
			return string.Compare(this.Name, other.Name, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Implements <see cref="object.Equals"/>.
		/// </summary>
		/// 
		public override bool Equals(object obj)
		{
			SchemaProperty sProp = obj as SchemaProperty;
			if (sProp != null)
				return this.Equals(sProp);

			return false;
		}

		/// <summary>
		/// Implements <see cref="object.GetHashCode"/>.
		/// </summary>
		/// 
		public override int GetHashCode()
		{
			// The hash uses the GUID, matching Equals; a change to Name leaves the hash unchanged.
			return this.SchemaGuid.GetHashCode();
		}
	}

	/// <summary>
	/// Represents a collection of SchemaProperties.
	/// </summary>
	///
	public class SchemaPropertyCollection : ICollection<SchemaProperty>
	{
		/// <summary>
		/// Inherits the shared collection's rules: entries are keyed by both name, ignoring case,
		/// and GUID, and duplicates are skipped silently on Add.
		/// </summary>
		private readonly SchemaObjectCollection col = new SchemaObjectCollection();

		/// <summary>
		/// Gets the number of schema properties in the collection.
		/// </summary>
		/// 
		public int Count
		{
			get
			{
				return this.col.Count;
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
				return this.col.IsReadOnly;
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
		public void Add(SchemaProperty item)
		{
			this.col.Add(item);
		}

		/// <summary>
		/// Removes all items from the collection.
		/// </summary>
		/// 
		public void Clear()
		{
			this.col.Clear();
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
		public bool Contains(SchemaProperty item)
		{
			return this.col.Contains(item);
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
		public void CopyTo(SchemaProperty[] array, int arrayIndex)
		{
			int index = 0;

			// This writes Count entries starting at arrayIndex, so the array must have that much
			// room past arrayIndex or an IndexOutOfRangeException is raised.
			foreach (SchemaObject item in this.col)
				array[arrayIndex + index++] = item as SchemaProperty;
		}

		/// <summary>
		/// Returns an enumerator that iterates through the collection.
		/// </summary>
		/// 
		public System.Collections.Generic.IEnumerator<SchemaProperty> GetEnumerator()
		{
			// Only SchemaProperty items reach the inner collection, so the cast never yields null.
			return this.col.Select((x) => x as SchemaProperty).GetEnumerator();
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
		public bool Remove(SchemaProperty item)
		{
			// Removal matches on Name, ignoring case, not on the GUID that Equals uses.
			return this.col.Remove(item);
		}

		/// <summary>
		/// Returns an enumerator that iterates through the collection.
		/// </summary>
		/// 
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.col.GetEnumerator();
		}

		/// <summary>
		/// Gets the element at the specified schema LDAP Display Name.
		/// </summary>
		/// 
		/// <remarks>
		/// Always returns null from the 'get' accessor if the schema LDAP Display Name is not found in the collection.
		/// </remarks>
		/// 
		public SchemaProperty this[string ldapDisplayName]
		{
			get
			{
				// A missing name returns null; the lookup ignores case.
				return this.col[ldapDisplayName] as SchemaProperty;
			}
		}

		/// <summary>
		/// Gets the element at the specified schema GUID.
		/// </summary>
		/// 
		/// <remarks>
		/// Always returns null from the 'get' accessor if the schema GUID is not found in the collection.
		/// </remarks>
		/// 
		public SchemaProperty this[Guid schemaGuid]
		{
			get
			{
				return this.col[schemaGuid] as SchemaProperty;
			}
		}
	}
}
