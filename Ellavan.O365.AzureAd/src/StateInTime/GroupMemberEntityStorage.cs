/*
 * Turns group members into rows of an in-memory DataTable. Create builds a member entity with a
 * fresh database item on every call, with no duplicate check, AttachCore adds its row, and GetData
 * returns the single table.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Ellavan.O365.AzureAd.Snapshot;

namespace Ellavan.O365.AzureAd.StateInTime
{
	public class GroupMemberEntityStorage : EntityStorage<GroupMemberEntity>
	{
		private DataTable groupMemberTable;

		public GroupMemberEntityStorage(StateInTimeDatabase database)
			: base(database)
		{
			Initialize();
		}

		private void Initialize()
		{
			groupMemberTable = new DataTable("GroupMemberTable")
			{
				CaseSensitive = false
			};
			groupMemberTable.Columns.Add("GroupId", typeof(Guid));
			groupMemberTable.Columns.Add("ObjectId", typeof(Guid));
			groupMemberTable.Columns.Add("ObjectType", typeof(byte));
			groupMemberTable.Columns.Add("ItemId", typeof(int));
			groupMemberTable.Columns.Add("SessionId", typeof(long));
		}

		public GroupMemberEntity Create(NsGroup group, BasicMember member)
		{
			var entity = new GroupMemberEntity
			{
				GroupId = group.ObjectGuid,
				ObjectId = member.ObjectGuid,
				ObjectType = (int) Enum.Parse(typeof(ObjectType), member.ObjectType)
			};
			entity.Item = Database.GetItem();
			return entity;
		}

		public override ICollection<DataTable> GetData()
		{
			List<DataTable> tables = new List<DataTable>();
			tables.Add(groupMemberTable);

			return tables;
		}

		protected override void AttachCore(GroupMemberEntity entity)
		{
			groupMemberTable.Rows.Add(CreateRow(entity));
		}

		private DataRow CreateRow(GroupMemberEntity e)
		{
			DataRow row = groupMemberTable.NewRow();
			row["GroupId"] = e.GroupId;
			row["ObjectId"] = e.ObjectId;
			// The int code goes into a byte column, so it must lie within 0 to 255.
			row["ObjectType"] = e.ObjectType;
			row["ItemId"] = e.Item.ItemId;
			row["SessionId"] = e.Item.Session.SessionId;
			return row;
		}
	}
}
