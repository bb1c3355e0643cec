namespace Ellavan.Common.ActiveDirectory
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Linq;

	/// <summary>
	/// Represents a class object in the AD schema.
	/// </summary>
	///
	[Serializable]
	public class SchemaClass : SchemaObject, IComparable<SchemaClass>
	{
		/// <summary>
		/// Both lists are wrapped in place, not copied, so later changes the caller makes to the
		/// source lists still show through these properties.
		/// </summary>
		private readonly ReadOnlyCollection<string> possInferiors;
		private readonly ReadOnlyCollection<string> allowedAttributes;

		/// <summary>
		/// A null list makes the ReadOnlyCollection constructor throw ArgumentNullException.
		/// </summary>
		internal SchemaClass(IList<string> possibleInferiors, IList<string> allowedAttributes)
		{
			this.possInferiors = new ReadOnlyCollection<string>(possibleInferiors);
			this.allowedAttributes = new ReadOnlyCollection<string>(allowedAttributes);
		}

		/// <summary>
		/// Gets the collection of possible inferiors.
		/// </summary>
		/// 
		public ReadOnlyCollection<string> PossibleInferiors
		{
			get
			{
				return this.possInferiors;
			}
		}

		/// <summary>
		/// Gets the collection of allowed attributes.
		/// </summary>
		/// 
		public ReadOnlyCollection<string> AllowedAttributes
		{
			get
			{
				return this.allowedAttributes;
			}
		}

		/// <summary>
		/// Implements <see cref="IComparable"/>.
		/// </summary>
		/// 
		public int CompareTo(SchemaClass other)
		{
			// A null argument throws here rather than sorting first, so lists holding null entries
			// cannot be sorted with this comparer.
			if (other == null)
				throw new ArgumentException();

			// Sorting ignores case, so "User" and "user" compare as 0, which agrees with Equals
			// below.
			return string.Compare(this.Name, other.Name, StringComparison.OrdinalIgnoreCase); // THIS.NAME INSTEAD OF THIS.LDAPDISPLAYNAME
		}

		/// <summary>
		/// Implements <see cref="object.Equals"/>.
		/// </summary>
		/// 
		public override bool Equals(object obj)
		{
			// Any non-SchemaClass, including a SchemaProperty with the same name, is unequal.
			SchemaClass sClass = obj as SchemaClass;
			if (sClass != null)
				return this.Equals(sClass);
			else
				return false;
		}

		/// <summary>
		/// Implements <see cref="object.Equals"/>.
		/// </summary>
		/// 
		public bool Equals(SchemaClass obj)
		{
			// Classes are equal by name alone, ignoring case; SchemaGuid and the inferior and
			// attribute lists play no part.
			if (obj != null)
				return this.Name.Equals(obj.Name, StringComparison.OrdinalIgnoreCase); // THIS.NAME INSTEAD OF THIS.LDAPDISPLAYNAME

			return false;
		}

		/// <summary>
		/// Implements <see cref="object.GetHashCode"/>.
		/// </summary>
		/// 
		public override int GetHashCode()
		{
			// The name is lowercased first so that names differing only in case hash alike, as
			// case-insensitive Equals requires. A null Name throws here.
			return this.Name.ToLower().GetHashCode(); // THIS.NAME INSTEAD OF THIS.LDAPDISPLAYNAME
		}
	}

	/// <summary>
	/// Represents a collection of SchemaClasses.
	/// </summary>
	///
	public class SchemaClassCollection : ICollection<SchemaClass>
	{
		/// <summary>
		/// All storage and lookup rules, such as duplicate skipping and case-insensitive names,
		/// come from the shared SchemaObjectCollection.
		/// </summary>
		private readonly SchemaObjectCollection col = new SchemaObjectCollection();

		/// <summary>
		/// Gets the number of schema classes in the collection.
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
		public void Add(SchemaClass item)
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
		public bool Contains(SchemaClass item)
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
		public void CopyTo(SchemaClass[] array, int arrayIndex)
		{
			int index = 0;

			// This writes Count entries starting at arrayIndex, so the array must have that much
			// room past arrayIndex or an IndexOutOfRangeException is raised.
			foreach (SchemaObject item in this.col)
				array[arrayIndex + index++] = item as SchemaClass;
		}

		/// <summary>
		/// Returns an enumerator that iterates through the collection.
		/// </summary>
		/// 
		public IEnumerator<SchemaClass> GetEnumerator()
		{
			// Items are only ever added through Add(SchemaClass), so the cast always yields a
			// SchemaClass rather than null.
			return this.col.Select((x) => x as SchemaClass).GetEnumerator();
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
		public bool Remove(SchemaClass item)
		{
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
		public SchemaClass this[string ldapDisplayName]
		{
			get
			{
				// A missing name returns null rather than throwing; the lookup ignores case.
				return this.col[ldapDisplayName] as SchemaClass;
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
		public SchemaClass this[Guid schemaGuid]
		{
			get
			{
				return this.col[schemaGuid] as SchemaClass;
			}
		}
	}
}
