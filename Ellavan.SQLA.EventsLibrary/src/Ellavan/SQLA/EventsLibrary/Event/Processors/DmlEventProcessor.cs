/*
 * Turns DML access events into activity records for a trace limited to tables listed per database.
 * Reading keeps only events the base class accepts whose schema-qualified table is in
 * includedTables. The trace filter adds fixed subclass, permission and data conditions plus one
 * exclusion per database ID. BuildChange maps the permission to a modified, deleted or added code,
 * then fills the record from the event and the inherited collector settings.
 */
using System;
using System.Collections.Generic;
using Ellavan.Common.AuditCore.AuditArchive.Interfaces;
using Ellavan.Common.AuditCore.AuditArchive.Models;
using Ellavan.SQLA.EventsLibrary.Common;

namespace Ellavan.SQLA.EventsLibrary.Event.Processors
{
	public class DmlEventProcessor : AuditSchemaObjectAccessBaseEventProcessor
	{
		/// <summary>
		/// Keyed by DatabaseID; each set holds "parent.object" names such as "dbo.Orders", matched
		/// with the set's own comparer.
		/// </summary>
		private readonly Dictionary<int, HashSet<string>> includedTables;
		private readonly List<int> excludedDbs;

		private readonly string deleteMarker = "+DELETE";
		private readonly string insertMarker = "+INSERT";

		public DmlEventProcessor(List<int> excludedDbs, Dictionary<int, HashSet<string>> includedTables, Dictionary<OmitType, List<string>> omits)
			: base(omits)
		{
			this.excludedDbs = excludedDbs;
			this.includedTables = includedTables;
		}

		public override EventType EventType { get { return EventType.Dml; } }

		protected override bool ReadEventFilter(SqlEvent sqlEvent)
		{
			return base.ReadEventFilter(sqlEvent) && InListTables(sqlEvent);
		}

		protected override IReadOnlyActivityRecord BuildChange(SqlEvent sqlEvent, int count, string where, string auditItemValue, string auditItemType)
		{
			int actionStatus;
			// Only update, delete and insert permissions produce a record; any other value returns
			// null, so callers must expect null.
			if (sqlEvent.Permissions == (long)Permission.Update)
			{
				actionStatus = (int)EventCode.Modified;
			}
			else if (sqlEvent.Permissions == (long)Permission.Delete)
			{
				actionStatus = (int)EventCode.Deleted;
			}
			else if (sqlEvent.Permissions == (long)Permission.Insert)
			{
				actionStatus = (int)EventCode.Add;
			}
			else
			{
				return null;
			}

			var record = new ActivityRecord(CollectorGuid, MoGuid, actionStatus, sqlEvent.StartTimeUtc)
			{
				CorrelationId = Guid.NewGuid(),
				ObjectType = "Table",
				ObjectPath = GetObjectPath(sqlEvent),
				Where = @where,
				Account = new Account { Name = sqlEvent.LoginName },
				NetworkInfoItems = GetNetworkInfo(sqlEvent),
				ManagedObjectName = MoName,
				AuditItemValue = auditItemValue,
				AuditItemType = auditItemType,
				MatchedRecordsCount = count,
				Details = new RecordDetails()
				{
					NameValueProperties = GetDetails(new[]
				{
					CreateOperationDetail(sqlEvent.OperationTag),
					CreateCountDetail(count),
					CreateAppNameDetail(sqlEvent),
					CretateAgNameDetail()
				})
				}
			};

			return record;
		}

		protected override List<string> GetAccessFilter()
		{
			var result = GetBaseAccessFilters();
			result.Add("EventSubclass IN (1)");
			result.Add("Permissions IN (8, 16, 2)");
			result.Add("IntegerData = 1");

			// One clause per excluded ID: IDs 5 and 7 give "DatabaseID NOT IN (5)" and "DatabaseID
			// NOT IN (7)"; an empty list adds none.
			foreach (var dbid in excludedDbs)
			{
				result.Add(string.Format("DatabaseID NOT IN ({0})", dbid));
			}

			return result;
		}

		protected override string GetTraceName()
		{
			return "TRACE_OBJECT_ACCESS_DML";
		}

		protected override string GetEventOperationTag(SqlEvent ev)
		{
			// Markers are searched case-insensitively and only for the matching permission, so
			// "+insert" in an insert's text returns "+INSERT"; a null text or no marker falls back
			// to the base tag.
			if (ev.TextData != null)
			{
				var stringComparison = StringComparison.InvariantCultureIgnoreCase;

				if (ev.Permissions == (long)Permission.Insert)
				{
					if (ev.TextData.IndexOf(insertMarker, stringComparison) >= 0)
					{
						return insertMarker;
					}
				}

				if (ev.Permissions == (long)Permission.Delete && ev.TextData.IndexOf(deleteMarker, stringComparison) >= 0)
				{
					return deleteMarker;
				}
			}
			return base.GetEventOperationTag(ev);
		}


		private bool InListTables(SqlEvent x)
		{
			// A database missing from the map drops all of its events.
			if (includedTables.ContainsKey(x.DatabaseID))
			{
				var tableName = x.ParentName + "." + x.ObjectName;
				return includedTables[x.DatabaseID].Contains(tableName);
			}

			return false;
		}
	}
}
