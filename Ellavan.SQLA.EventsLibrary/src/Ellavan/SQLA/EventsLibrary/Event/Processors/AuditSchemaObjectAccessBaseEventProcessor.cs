/*
 * Base for trace processors that audit object access for event class 114: only such events pass
 * when reading, and the trace init info takes its name and filter list from the subclass.
 * Subclasses call GetBaseAccessFilters for the shared clauses, which add one LIKE condition per
 * non-empty omit value for account, application and host. Object paths are built from the
 * database, parent and object names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.SQLA.EventsLibrary.Common;

namespace Ellavan.SQLA.EventsLibrary.Event.Processors
{
	public abstract class AuditSchemaObjectAccessBaseEventProcessor : EventProcessor
	{
		/// <summary>
		/// Omit values per type; a type absent from the map adds no clauses, and empty strings are
		/// skipped.
		/// </summary>
		private readonly Dictionary<OmitType, List<string>> omits;

		public AuditSchemaObjectAccessBaseEventProcessor(Dictionary<OmitType, List<string>> omits)
		{
			this.omits = omits;
		}

		protected override bool ReadEventFilter(SqlEvent sqlEvent)
		{
			return sqlEvent.EventId == 114;
		}

		protected override TraceInitInfo GetInitInfo()
		{
			return new TraceInitInfo(GetTraceName(), new List<int> {114}.ToList(), GetAccessFilter());
		}

		protected abstract string GetTraceName();

		protected abstract List<string> GetAccessFilter();

		protected List<string> GetBaseAccessFilters()
		{
			var result = new List<string>
			{
				"EventClass IN (114)",
				"ObjectType IN (8277)"
			};
			// Each omit value becomes a clause such as NOT (HostName NOT LIKE 'ws/_%') for the
			// value "ws_*".
			result.AddRange(GetOmits(OmitType.Account, "NOT (BinaryData NOT LIKE '{0}')"));
			result.AddRange(GetOmits(OmitType.Application, "NOT (ApplicationName NOT LIKE '{0}')"));
			result.AddRange(GetOmits(OmitType.Workstation, "NOT (HostName NOT LIKE '{0}')"));

			return result;
		}

		private IEnumerable<string> GetOmits(OmitType type, string pattern)
		{
			if (!omits.ContainsKey(type)) return Enumerable.Empty<string>();
			return omits[type]
				.Where(x => !string.IsNullOrEmpty(x))
				.Select(x => string.Format(pattern, FilterValue(x)));
		}

		private string FilterValue(string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return string.Empty;
			}

			// '%' is escaped before '*' turns into '%', so only the value's own asterisks act as
			// wildcards; for example "app_*" becomes "app/_*" and then "app/_%".
			return value.Replace("[", "/[").Replace("]", "/]").Replace("_", "/_")
				.Replace("%", "/%").Replace('*', '%');
		}

		protected override string GetObjectPath(SqlEvent sqlEvent)
		{
			var dbname = sqlEvent.DatabaseName;
			if (string.IsNullOrEmpty(dbname))
			{
				dbname = "DB: " + sqlEvent.DatabaseID;
			}

			// With DatabaseName "Sales", parent "dbo" and object "Orders" this gives "DB: Sales;
			// Table: dbo.Orders"; an empty name uses DatabaseID instead.
			return "DB: " + dbname + "; Table: " + sqlEvent.ParentName + "." + sqlEvent.ObjectName;
		}
	}
}
