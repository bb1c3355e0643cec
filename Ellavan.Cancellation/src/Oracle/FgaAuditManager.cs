/*
 * Checks whether fine-grained audit policies cover the accesses a sensitive object needs, and
 * produces an AuditSettingsError for each access type that is not audited. Check queries
 * ALL_AUDIT_POLICIES for the object's schema and name. It wraps each returned row and passes it to
 * CheckAuditColumns, which compares the row's select, delete, insert and update flags with the
 * object's Reads and Modifies settings. When no row comes back, Check reports the same gaps
 * itself. Results are yielded lazily, so the query runs only when the caller enumerates them.
 */
using System.Collections.Generic;
using Ellavan.Cancellation.ActivityRecords;
using Ellavan.Cancellation.Oracle.Builders;
using Ellavan.Cancellation.Oracle.Enums;
using Ellavan.Cancellation.Oracle.Wrappers;

namespace Ellavan.Cancellation.Oracle
{
	class FgaAuditManager
	{
		/// <summary>
		/// Column names in the policy view; Check selects only the select, delete, insert and
		/// update columns.
		/// </summary>
		internal const string DeleteColumnName = "DEL";
		internal const string FlashbackColumnName = "FBK";
		internal const string InsertColumnName = "INS";
		internal const string SelectColumnName = "SEL";
		internal const string UpdateColumnName = "UPD";

		private readonly IConnectionHelper connectionHelper;
		private readonly SensitiveDataObject sensitiveDataObject;
		/// <summary>
		/// Copied unchanged into every error this manager creates.
		/// </summary>
		private readonly AuditType type;

		internal FgaAuditManager(SensitiveDataObject sensitiveDataObject, AuditType type, IConnectionHelper connectionHelper)
		{
			this.sensitiveDataObject = sensitiveDataObject;
			this.type = type;
			this.connectionHelper = connectionHelper;
		}

		internal IEnumerable<AuditSettingsError> Check()
		{
			string[] requiredColumns =
			{
				SelectColumnName,
				DeleteColumnName,
				InsertColumnName,
				UpdateColumnName
			};

			// Schema and name are upper-cased and their single quotes doubled before being
			// embedded as SQL string literals; the same column array is also passed to QueryTable.
			var settingsTable = new QueryTable(
				"SELECT " + string.Join(",", requiredColumns) + " FROM ALL_AUDIT_POLICIES POLICIES WHERE POLICIES.OBJECT_SCHEMA = '" + sensitiveDataObject.Schema.ToUpperInvariant().Replace("'", "''")
				+ "' AND POLICIES.OBJECT_NAME = '" + sensitiveDataObject.Name.ToUpperInvariant().Replace("'", "''") + "'", requiredColumns);

			// Only distinguishes zero rows from some rows. Each row is checked separately, so with
			// several policies the same gap can be reported once per row.
			int counter = 0;

			foreach (TableRow row in settingsTable.GetRows(connectionHelper))
			{
				counter++;

				foreach (AuditSettingsError error in CheckAuditColumns(new FgaAuditSettingsTableWrapper(row)))
				{
					yield return error;
				}
			}

			// No policy means every needed access is missing. For example, with Reads and Modifies
			// both true this yields four errors, in the order Select, Delete, Insert, Update.
			if (counter == 0)
			{
				if (sensitiveDataObject.Reads)
				{
					yield return AuditSettingsError.CreateErrror("Select access is not audited on " + sensitiveDataObject.Schema + "."
						+ sensitiveDataObject.Name, type, AuditCategory.SensitiveData, AuditSettingValue.Success, true);
				}

				if (sensitiveDataObject.Modifies)
				{
					yield return AuditSettingsError.CreateErrror("Delete access is not audited on " + sensitiveDataObject.Schema + "."
						+ sensitiveDataObject.Name, type, AuditCategory.SensitiveData, AuditSettingValue.Success, true);

					yield return AuditSettingsError.CreateErrror("Insert access is not audited on " + sensitiveDataObject.Schema + "."
						+ sensitiveDataObject.Name, type, AuditCategory.SensitiveData, AuditSettingValue.Success, true);

					yield return AuditSettingsError.CreateErrror("Update access is not audited on " + sensitiveDataObject.Schema + "."
						+ sensitiveDataObject.Name, type, AuditCategory.SensitiveData, AuditSettingValue.Success, true);
				}
			}
		}

		/// <summary>
		/// Collects errors into a list, then yields them in a fixed order. A row with all four
		/// flags set yields nothing whatever the object's settings are.
		/// </summary>
		IEnumerable<AuditSettingsError> CheckAuditColumns(IFgaAuditSettingsTableWrapper settingsTable)
		{
			var errors = new List<AuditSettingsError>();

			if (sensitiveDataObject.Reads)
			{
				if (!settingsTable.Select)
				{
					errors.Add(AuditSettingsError.CreateErrror("Select access is not audited on " + sensitiveDataObject.Schema + "."
						+ sensitiveDataObject.Name, type, AuditCategory.SensitiveData, AuditSettingValue.Success, true));
				}
			}

			if (sensitiveDataObject.Modifies)
			{
				if (!settingsTable.Delete)
				{
					errors.Add(AuditSettingsError.CreateErrror("Delete access is not audited on " + sensitiveDataObject.Schema + "."
						+ sensitiveDataObject.Name, type, AuditCategory.SensitiveData, AuditSettingValue.Success, true));
				}

				if (!settingsTable.Insert)
				{
					errors.Add(AuditSettingsError.CreateErrror("Insert access is not audited on " + sensitiveDataObject.Schema + "."
						+ sensitiveDataObject.Name, type, AuditCategory.SensitiveData, AuditSettingValue.Success, true));
				}

				if (!settingsTable.Update)
				{
					errors.Add(AuditSettingsError.CreateErrror("Update access is not audited on " + sensitiveDataObject.Schema + "."
						+ sensitiveDataObject.Name, type, AuditCategory.SensitiveData, AuditSettingValue.Success, true));
				}
			}

			foreach (AuditSettingsError error in errors)
			{
				yield return error;
			}
		}
	}
}
