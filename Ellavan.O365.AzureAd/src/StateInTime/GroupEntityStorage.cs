/*
 * Collects groups into an in-memory DataTable for a state-in-time snapshot. Create builds at most
 * one entity per group ObjectId and gives it a database item, AttachCore turns an entity into a
 * row, and GetData hands out the table. The constructor builds the columns before any row can be
 * added.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Ellavan.Common.Services.Time;
using Ellavan.O365.AzureAd.Snapshot;

namespace Ellavan.O365.AzureAd.StateInTime
{
	public class GroupEntityStorage : EntityStorage<GroupEntity>
	{
		/// <summary>
		/// Cache keyed by group ObjectId, so repeated Create calls for the same group return the
		/// first entity.
		/// </summary>
		private readonly Dictionary<Guid, GroupEntity> groups = new Dictionary<Guid, GroupEntity>();

		private DataTable groupTable;

		public GroupEntityStorage(StateInTimeDatabase database) : base(database)
		{
			Initialize();
		}

		public void Initialize()
		{
			groupTable = new DataTable("GroupTable")
			{
				CaseSensitive = false
			};
			groupTable.Columns.Add("ObjectId", typeof(Guid));
			groupTable.Columns.Add("DisplayName", typeof(string));
			groupTable.Columns.Add("Description", typeof(string));
			groupTable.Columns.Add("CreationDate", typeof(DateTime));
			groupTable.Columns.Add("GroupType", typeof(byte));
			groupTable.Columns.Add("MembershipRule", typeof(string));
			groupTable.Columns.Add("ItemId", typeof(int));
			groupTable.Columns.Add("SessionId", typeof (long));
		}

		public GroupEntity Create(Group group)
		{
			GroupEntity entity;
			if (!groups.TryGetValue(group.ObjectId, out entity))
			{
				entity = new GroupEntity
				{
					ObjectId = group.ObjectId,
					DisplayName = group.DisplayName,
					Description = group.Description,
					CreationDate = group.CreatedDateTime.DateTime,
					GroupType = (int) GroupTypeProvider.GetGroupType(group)
				};
				// Only new entities draw an item from the database, so a repeated group never
				// takes a second ItemId.
				entity.Item = Database.GetItem();

				groups.Add(group.ObjectId, entity);
			}
			return entity;
		}

		protected override void AttachCore(GroupEntity entity)
		{
			groupTable.Rows.Add(CreateRow(entity));
		}

		private DataRow CreateRow(GroupEntity e)
		{
			DataRow row = groupTable.NewRow();
			row["ObjectId"] = e.ObjectId;
			row["DisplayName"] = e.DisplayName;
			row["Description"] = e.Description;
			// The int value goes into a byte column, so values outside 0 to 255 are rejected when
			// the row is filled.
			row["GroupType"] = e.GroupType;
			row["MembershipRule"] = e.MembershipRule;
			row["ItemId"] = e.Item.ItemId;
			row["SessionId"] = e.Item.Session.SessionId;

			// Dates outside the SQL smalldatetime range are not written, leaving the column at its
			// DBNull default.
			if (DateTimeMsSqlValidator.ValidateSmallDateTime(e.CreationDate))
			{
				row["CreationDate"] = e.CreationDate;
			}
			return row;
		}

		public override ICollection<DataTable> GetData()
		{
			List<DataTable> tables = new List<DataTable>();
			tables.Add(groupTable);

			return tables;
		}
	}
}
