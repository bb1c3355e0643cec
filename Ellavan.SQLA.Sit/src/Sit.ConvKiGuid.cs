using Ellavan.SQLA.Sit.ObjectModel;
using Ellavan.SQLA.Sit.Upload.Importer.Permissions;
using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Runtime.Versioning;
using System.Security;

internal sealed class SecurableTarget : ICloneable
{
	/// <summary>
	/// Represents the class of permission.
	/// </summary>
	private readonly PermissionClass pClass;
	/// <summary>
	/// Represents the subclass of the permission, or null if the subclass is the Object itself.
	/// </summary>
	private readonly SecurableSubClasses? ssClass;

	public SecurableTarget(SqlObjectType sqlObjectType)
	{
		// Every server object type counts as an OBJECT permission. The subclass can still end up
		// null when the type has no matching kind, so the result then compares like a bare OBJECT
		// target.
		pClass = PermissionClass.OBJECT;
		ssClass = MapToSubClass(sqlObjectType);
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="SecurableTarget" /> class.
	/// </summary>
	/// <param name="securableSubClass">The securable sub class.</param>
	public SecurableTarget(SecurableSubClasses securableSubClass)
	{
		switch (securableSubClass)
		{
			// Principals mapped to a certificate or key take a USER or LOGIN permission class
			// instead of OBJECT, while keeping the subclass that names them.
			case SecurableSubClasses.UserMappedToCertOrKey:
				pClass = PermissionClass.USER;
				break;
			case SecurableSubClasses.LoginMappedToCertOrKey:
				pClass = PermissionClass.LOGIN;
				break;
			default:
				pClass = PermissionClass.OBJECT;
				break;
		}
		// The subclass is always kept here, even when the class is USER or LOGIN.
		ssClass = securableSubClass;
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="SecurableTarget" /> class.
	/// </summary>
	/// <param name="permissionClass">The permission class.</param>
	public SecurableTarget(PermissionClass permissionClass)
	{
		// The subclass stays null, so the target covers the whole permission class.
		pClass = permissionClass;
	}

	/// <summary>
	/// This single static instance serves Equals, GetHashCode and both operators, keeping every
	/// equality path in agreement.
	/// </summary>
	private static readonly SecurableComparer comparer = new SecurableComparer();

	/// <summary>
	/// Performs an implicit conversion from <see cref="PermissionClass" /> to <see cref="SecurableTarget" />.
	/// </summary>
	/// <param name="permissionClass">The permission class.</param>
	/// <returns>The result of the conversion.</returns>
	public static implicit operator SecurableTarget(PermissionClass permissionClass)
	{
		return new SecurableTarget(permissionClass);
	}

	/// <summary>
	/// Performs an implicit conversion from <see cref="SecurableSubClasses" /> to <see cref="SecurableTarget" />.
	/// </summary>
	/// <param name="securableSubClass">The securable sub class.</param>
	/// <returns>The result of the conversion.</returns>
	public static implicit operator SecurableTarget(SecurableSubClasses securableSubClass)
	{
		return new SecurableTarget(securableSubClass);
	}
	/// <summary>
	/// Performs an implicit conversion from <see cref="SqlObjectType" /> to <see cref="SecurableTarget" />.
	/// </summary>
	/// <param name="sqlObjectType">The SQL object type.</param>
	/// <returns>The result of the conversion.</returns>
	public static implicit operator SecurableTarget(SqlObjectType sqlObjectType)
	{
		return new SecurableTarget(sqlObjectType);
	}


	/// <summary>
	/// Gets the class of permission.
	/// </summary>
	/// <returns>The permission class.</returns>
	public PermissionClass GetPermissionClass()
	{
		return pClass;
	}

	/// <summary>
	/// Gets the subclass of the permission, or null if the subclass is the Object itself.
	/// </summary>
	public SecurableSubClasses? GetSubClass()
	{
		return ssClass;
	}

	/// <summary>
	/// Creates a new object that is a copy of the current SecurableTarget object.
	/// </summary>
	/// <returns>
	/// A new object that is a copy of this instance.
	/// </returns>
	public object Clone()
	{
		// Both fields are readonly and the subclass is a nullable value, so a shallow copy is a
		// full copy: the clone equals the original and can never drift from it.
		return MemberwiseClone();
	}

	/// <summary>
	/// Converts the passed <see cref="SqlObjectType" /> to the matching <see cref="SecurableSubClasses" />.
	/// </summary>
	/// <param name="sqlObjectType">The SQL object type.</param>
	/// <returns>The matching <see cref="SecurableSubClasses" /> or null if the passed <see cref="SqlObjectType" /> has no equivalent class.</returns>
	public static SecurableSubClasses? MapToSubClass(SqlObjectType sqlObjectType)
	{
		switch (sqlObjectType)
		{
			case SqlObjectType.INTERNAL_TABLE:
				return SecurableSubClasses.InternalTable;
			case SqlObjectType.SYSTEM_TABLE:
				return SecurableSubClasses.SystemTable;
			case SqlObjectType.TABLE_TYPE:
				return SecurableSubClasses.TableType;
			// User and external tables fall under one kind, so permissions on either compare
			// equal.
			case SqlObjectType.USER_TABLE:
			case SqlObjectType.EXTERNAL_TABLE:
				return SecurableSubClasses.Table;
			case SqlObjectType.VIEW:
				return SecurableSubClasses.View;
			// SQL multi-statement and CLR table-valued functions share one kind; inline functions
			// are kept apart.
			case SqlObjectType.SQL_TABLE_VALUED_FUNCTION:
			case SqlObjectType.CLR_TABLE_VALUED_FUNCTION:
				return SecurableSubClasses.ClrOrMultiStatementTvf;
			case SqlObjectType.SQL_INLINE_TABLE_VALUED_FUNCTION:
				return SecurableSubClasses.InlineTvf;
			case SqlObjectType.SQL_STORED_PROCEDURE:
			case SqlObjectType.CLR_STORED_PROCEDURE:
			case SqlObjectType.EXTENDED_STORED_PROCEDURE:
				return SecurableSubClasses.StoredProcedure;
			case SqlObjectType.AGGREGATE_FUNCTION:
			case SqlObjectType.SQL_SCALAR_FUNCTION:
			case SqlObjectType.CLR_SCALAR_FUNCTION:
				return SecurableSubClasses.ScalarOrAggregateFunction;
			case SqlObjectType.SERVICE_QUEUE:
				return SecurableSubClasses.ServiceQueue;
			case SqlObjectType.SYNONYM:
				return SecurableSubClasses.Synonym;
			case SqlObjectType.SEQUENCE_OBJECT:
				return SecurableSubClasses.Sequence;
			case SqlObjectType.SECURITY_POLICY:
				return SecurableSubClasses.SecurityPolicy;
			// Constraints, triggers, rules, plan guides and replication filter procedures have no
			// kind of their own, so they yield null just like any unlisted type.
			case SqlObjectType.PLAN_GUIDE:
			case SqlObjectType.PRIMARY_KEY_CONSTRAINT:
			case SqlObjectType.REPLICATION_FILTER_PROCEDURE:
			case SqlObjectType.RULE:
			case SqlObjectType.SQL_TRIGGER:
			case SqlObjectType.CLR_TRIGGER:
			case SqlObjectType.CHECK_CONSTRAINT:
			case SqlObjectType.DEFAULT_CONSTRAINT:
			case SqlObjectType.FOREIGN_KEY_CONSTRAINT:
			case SqlObjectType.UNIQUE_CONSTRAINT:
				return null;
		}
		// Any type not listed above also yields null rather than failing.
		return null;
	}

	/// <summary>
	/// Determines whether the specified <see cref="T:System.Object" />, is equal to this instance.
	/// </summary>
	/// <param name="obj">The <see cref="T:System.Object" /> to compare with this instance.</param>
	/// <returns>
	///   <c>true</c> if the specified <see cref="T:System.Object" /> is equal to this instance; otherwise, <c>false</c>.
	/// </returns>
	public override bool Equals(object obj)
	{
		if (!(obj is SecurableTarget kiGuid))
		{
			return false;
		}
		// Equals and GetHashCode both go through the same comparer, so targets that compare equal
		// always hash alike and behave as one key in hash tables.
		return comparer.Equals(this, kiGuid);
	}

	/// <summary>
	/// Returns a hash code for this instance.
	/// </summary>
	/// <returns>
	/// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
	/// </returns>
	public override int GetHashCode()
	{
		return comparer.GetHashCode(this);
	}

	/// <summary>
	/// Implements the operator ==.
	/// </summary>
	/// <param name="kiGuid1">The first target.</param>
	/// <param name="kiGuid2">The second target.</param>
	/// <returns>
	/// The result of the operator.
	/// </returns>
	public static bool operator ==(SecurableTarget kiGuid1, SecurableTarget kiGuid2)
	{
		// The casts to object force reference comparison; comparing the operands as
		// SecurableTarget here would call this operator again and recurse without end. Identical
		// references, including two nulls, are equal.
		if ((object)kiGuid1 == kiGuid2)
		{
			return true;
		}
		// Exactly one side is null at this point, so the targets differ and the comparer never
		// sees a null.
		if ((object)kiGuid1 == null || (object)kiGuid2 == null)
		{
			return false;
		}
		return comparer.Equals(kiGuid1, kiGuid2);
	}

	/// <summary>
	/// Implements the operator !=.
	/// </summary>
	/// <param name="kiGuid1">The first target.</param>
	/// <param name="kiGuid2">The second target.</param>
	/// <returns>
	/// The result of the operator.
	/// </returns>
	public static bool operator !=(SecurableTarget kiGuid1, SecurableTarget kiGuid2)
	{
		return !(kiGuid1 == kiGuid2);
	}

	/// <summary>
	/// Returns a string that represents the current object.
	/// </summary>
	/// <returns>
	/// A string that represents the current object.
	/// </returns>
	public override string ToString()
	{
		// With a subclass the text reads "class : subclass", for example "OBJECT : Table"; without
		// one it is the class name alone.
		if (GetSubClass().HasValue)
		{
			return string.Format(CultureInfo.InvariantCulture, string.Format("{0} : {1}", GetPermissionClass(), GetSubClass()));
		}
		return string.Format(CultureInfo.InvariantCulture, string.Format("{0}", GetPermissionClass()));
	}
}
