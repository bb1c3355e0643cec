/*
 * Holds one security entry: a principal, an entry type and a permission collection. The collection
 * is created once per instance and has no setter, so callers fill it rather than replace it.
 */
using System.Collections.Generic;
using Ellavan.ADA.ActiveDirectory.Services;

namespace Ellavan.Common.StateInTimeUpload
{
	public class ConfRepSecurityEntry : IConfRepSecurityEntry
	{
		private ConfSecurityEntryType _schemaEntryType;
		private SecurityPrincipal _schemaSecurityPrincipal = new SecurityPrincipal();
		private readonly IConfRepPermissionCollection _schemaPermissions = new ConfRepPermissionCollection();
		public ConfRepSecurityEntry()
		{
		}

		/// <summary>
		/// Copies each permission, in enumeration order, into this instance's own collection; a
		/// null sequence makes the foreach throw.
		/// </summary>
		public ConfRepSecurityEntry(IEnumerable<IConfRepPermission> permissions)
		{
			foreach (IConfRepPermission current in permissions)
			{
				this.Permissions.Add(current);
			}
		}

		public SecurityPrincipal SecurityPrincipal
		{
			get
			{
				return this._schemaSecurityPrincipal;
			}
			set
			{
				this._schemaSecurityPrincipal = value;
			}
		}

		public IConfRepPermissionCollection Permissions
		{
			get
			{
				return this._schemaPermissions;
			}
		}

		public ConfSecurityEntryType Type
		{
			get
			{
				return this._schemaEntryType;
			}
			set
			{
				this._schemaEntryType = value;
			}
		}
	}
}
