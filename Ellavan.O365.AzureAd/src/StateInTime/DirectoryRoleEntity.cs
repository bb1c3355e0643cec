/*
 * One directory role prepared for upload, holding its object id, display name, description and
 * member object ids. DirectoryRoleEntityStorage turns it into one role row plus one row per
 * member.
 */
using Ellavan.Common.StateInTimeUpload;
using Ellavan.O365.AzureAd.Snapshot;
using System;
using System.Collections.Generic;




namespace Ellavan.O365.AzureAd.StateInTime
{
	public class DirectoryRoleEntity : StateInTimeEntity
	{
		private System.Guid roleId;

		private string displayName;

		private string description;

		/// <summary>
		/// Get-only list, filled in place when the entity is created.
		/// </summary>
		private readonly ICollection<DirectoryRoleMember> members = new List<DirectoryRoleMember>();

		public string Description
		{
			get
			{
				return this.description;
			}
			set
			{
				this.description = value;
			}
		}

		public string DisplayName
		{
			get
			{
				return this.displayName;
			}
			set
			{
				this.displayName = value;
			}
		}

		public ICollection<DirectoryRoleMember> Members
		{
			get
			{
				return this.members;
			}
		}

		public System.Guid RoleId
		{
			get
			{
				return this.roleId;
			}
			set
			{
				this.roleId = value;
			}
		}

		public DirectoryRoleEntity()
		{
		}
	}
}
