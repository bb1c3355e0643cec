/*
 * Buffers directory roles as rows in two in-memory tables, one for roles and one for role
 * membership, for the state-in-time upload. Create returns one entity per role object id, so a
 * role seen twice reuses the first entity with its first data and item. Attach, through the base
 * class, adds that entity's rows once. GetData hands both tables to the database.
 */
using Ellavan.Common.StateInTimeUpload;
using Ellavan.O365.AzureAd.Snapshot;
using System;
using System.Collections.Generic;
using System.Data;




namespace Ellavan.O365.AzureAd.StateInTime
{
	public class DirectoryRoleEntityStorage : EntityStorage<DirectoryRoleEntity>
	{
		private DataTable roleTable;

		private DataTable memberTable;

		/// <summary>
		/// Keyed by the role's ObjectId; it lives as long as this storage.
		/// </summary>
		private readonly Dictionary<System.Guid, DirectoryRoleEntity> entities = new Dictionary<System.Guid, DirectoryRoleEntity>();

		public DirectoryRoleEntityStorage(StateInTimeDatabase database) : base(database)
		{
			this.Initialize();
		}

		protected override void AttachCore(DirectoryRoleEntity entity)
		{
			// A role with three members adds one row to the role table and three rows to the
			// member table.
			this.roleTable.Rows.Add(this.CreateRoleRow(entity));
			foreach (DirectoryRoleMember member in entity.Members)
			{
				this.memberTable.Rows.Add(this.CreateMemberRow(entity, member));
			}
		}

		public DirectoryRoleEntity Create(DirectoryRole directoryRole)
		{
			DirectoryRoleEntity directoryRoleEntity;
			// A repeated role id returns the cached entity and ignores the new role's fields.
			if (!this.entities.TryGetValue(directoryRole.ObjectId, out directoryRoleEntity))
			{
				directoryRoleEntity = new DirectoryRoleEntity()
				{
					Description = directoryRole.Description,
					DisplayName = directoryRole.DisplayName,
					RoleId = directoryRole.ObjectId,
					Item = base.Database.GetItem()
				};
				foreach (System.Guid member in directoryRole.Members)
				{
					directoryRoleEntity.Members.Add(new DirectoryRoleMember()
					{
						ObjectId = member
					});
				}
				this.entities.Add(directoryRole.ObjectId, directoryRoleEntity);
			}
			return directoryRoleEntity;
		}

		private DataRow CreateRoleRow(DirectoryRoleEntity e)
		{
			DataRow newRow = this.roleTable.NewRow();
			newRow[DbStrings.Entity.DirectoryRole.ROLE_ID] = e.RoleId;
			newRow[DbStrings.Entity.DirectoryRole.DISPLAY_NAME] = e.DisplayName;
			newRow[DbStrings.Entity.DirectoryRole.DESCRIPTION] = e.Description;
			newRow[DbStrings.Item.ITEM_ID] = e.Item.ItemId;
			newRow[DbStrings.Session.SESSION_ID] = e.Item.Session.SessionId;
			return newRow;
		}

		private DataRow CreateMemberRow(DirectoryRoleEntity e, DirectoryRoleMember s)
		{
			DataRow newRow = this.memberTable.NewRow();
			newRow[DbStrings.Entity.DirectoryRole.ROLE_ID] = e.RoleId;
			newRow[DbStrings.Entity.Principal.MEMBER_ID] = s.ObjectId;
			newRow[DbStrings.Item.ITEM_ID] = e.Item.ItemId;
			newRow[DbStrings.Session.SESSION_ID] = e.Item.Session.SessionId;
			return newRow;
		}

		/// <summary>
		/// Role table first, then member table.
		/// </summary>
		public override ICollection<DataTable> GetData()
		{
			List<DataTable> dataTables = new List<DataTable>();
			dataTables.Add(this.roleTable);
			dataTables.Add(this.memberTable);
			return dataTables;
		}

		/// <summary>
		/// Called from the constructor; calling it again replaces both tables and drops any rows
		/// already buffered.
		/// </summary>
		public void Initialize()
		{
			DataTable dataTable = new DataTable("DirectoryRoleData")
			{
				CaseSensitive = false
			};
			this.roleTable = dataTable;
			// Column types must match the values written in CreateRoleRow: Guid role id, string
			// texts, int item id and long session id.
			dataTable.Columns.Add(DbStrings.Entity.DirectoryRole.ROLE_ID, typeof(System.Guid));
			dataTable.Columns.Add(DbStrings.Entity.DirectoryRole.DISPLAY_NAME, typeof(string));
			dataTable.Columns.Add(DbStrings.Entity.DirectoryRole.DESCRIPTION, typeof(string));
			dataTable.Columns.Add(DbStrings.Item.ITEM_ID, typeof(int));
			dataTable.Columns.Add(DbStrings.Session.SESSION_ID, typeof(long));
			DataTable dataTable1 = new DataTable("DirectoryRoleMemberData")
			{
				CaseSensitive = false
			};
			this.memberTable = dataTable1;
			dataTable1.Columns.Add(DbStrings.Entity.DirectoryRole.ROLE_ID, typeof(System.Guid));
			dataTable1.Columns.Add(DbStrings.Entity.Principal.MEMBER_ID, typeof(System.Guid));
			dataTable1.Columns.Add(DbStrings.Item.ITEM_ID, typeof(int));
			dataTable1.Columns.Add(DbStrings.Session.SESSION_ID, typeof(long));
		}
	}
}
