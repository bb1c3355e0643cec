/*
 * Writes group positions within membership trees into an in-memory DataTable. Create copies the
 * tree id, bounds, display name and type from a group and draws a new database item, AttachCore
 * appends the row, and GetData returns the table.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Ellavan.O365.AzureAd.StateInTime
{
	public class GroupMembershipEntityStorage : EntityStorage<GroupMembershipEntity>
	{
		private DataTable groupMembershipTable;

		public GroupMembershipEntityStorage(StateInTimeDatabase database)
			: base(database)
		{
			Initialize();
		}

		public void Initialize()
		{
			groupMembershipTable = new DataTable("GroupMembershipTable")
			{
				CaseSensitive = false
			};
			groupMembershipTable.Columns.Add("TreeId", typeof(long));
			groupMembershipTable.Columns.Add("ObjectId", typeof(Guid));
			groupMembershipTable.Columns.Add("Left", typeof(long));
			groupMembershipTable.Columns.Add("Right", typeof(int));
			groupMembershipTable.Columns.Add("Level", typeof(int));
			groupMembershipTable.Columns.Add("DisplayName", typeof(string));
			groupMembershipTable.Columns.Add("GroupType", typeof(byte));
			groupMembershipTable.Columns.Add("ItemId", typeof(int));
			groupMembershipTable.Columns.Add("SessionId", typeof(long));
			
		}

		public GroupMembershipEntity Create(NsGroup group, long treeId)
		{
			var entity = new GroupMembershipEntity();
			entity.ObjectId = group.ObjectGuid;
			entity.TreeId = treeId;
			entity.Left = group.Left;
			entity.Right = group.Right;
			// The display name is read from the group's property bag under the key DisplayName,
			// not from a typed property.
			entity.DisplayName = group.Properties["DisplayName"];
			entity.GroupType = group.GroupType;
			// Each call draws a new item, so creating the same group twice yields two rows with
			// different ItemIds once both are attached.
			entity.Item = Database.GetItem();
			return entity;

		}

		public override ICollection<DataTable> GetData()
		{
			List<DataTable> tables = new List<DataTable>();
			tables.Add(groupMembershipTable);

			return tables;
		}

		protected override void AttachCore(GroupMembershipEntity entity)
		{
			groupMembershipTable.Rows.Add(CreateRow(entity));
		}

		private DataRow CreateRow(GroupMembershipEntity e)
		{
			DataRow row = groupMembershipTable.NewRow();
			row["ObjectId"] = e.ObjectId;
			row["TreeId"] = e.TreeId;
			row["Left"] = e.Left;
			row["Right"] = e.Right;
			row["DisplayName"] = e.DisplayName;
			// GroupType lands in a byte column, so values outside 0 to 255 are rejected on
			// assignment.
			row["GroupType"] = e.GroupType;
			row["ItemId"] = e.Item.ItemId;
			row["SessionId"] = e.Item.Session.SessionId;
			return row;
		}
	}
}
