/*
 * Checks a database's audit configuration, reports problems as AuditSettingsError values, and
 * works out the latest audit-cleanup timestamps. CheckAudit reads three settings strings through
 * the connection helper and classifies them into an AuditType. It then yields configuration errors
 * and runs visitors chosen from that classification over each configured OracleAuditObject. The
 * cleanup methods run queries whose single-column date rows become FILETIME values, which are
 * compared with the caller's last poll time. All database access goes through the injected
 * connection helper.
 */
using System;
using System.Collections.Generic;
using Ellavan.Cancellation.ActivityRecords;
using Ellavan.Cancellation.Oracle.Enums;
using Ellavan.Cancellation.Oracle.Knowledge;
using Ellavan.Cancellation.Oracle.Visitors;
using AuditSettingValue = Ellavan.Cancellation.Oracle.Enums.AuditSettingValue;

namespace Ellavan.Cancellation.Oracle
{
	internal class OracleAuditSettingsManager : IOracleAuditSettingsManager
	{
		internal OracleAuditSettingsManager(IConnectionHelper connectionHelper, IEnumerable<OracleAuditObject> objects, bool auditOracle, bool auditReadAccess)
		{
			this.connectionHelper = connectionHelper;
			this.settingsObjects = objects;
			this.auditOracle = auditOracle;
			this.auditReadAccess = auditReadAccess;
		}

		/// <summary>
		/// Lazy iterator: no query runs until the result is enumerated, and when auditOracle is
		/// false nothing is yielded.
		/// </summary>
		public IEnumerable<AuditSettingsError> CheckAudit()
		{
			if (!this.auditOracle)
			{
				yield break;
			}
			string unifiedSettings = this.GetUnifiedSettings().ToUpperInvariant();
			string oldSettings = this.GetOldSettings().ToUpperInvariant();
			// True when the helper reports no unified audit; in that case the options query is
			// skipped and unifiedOptions stays empty.
			bool databaseUnified = !this.connectionHelper.IsUnifiedAuditExist();
			string unifiedOptions;
			if (databaseUnified)
			{
				unifiedOptions = string.Empty;
			}
			else
			{
				unifiedOptions = this.GetUnifiedAuditOptions().ToUpperInvariant();
			}
			// These flags come from substring tests on upper-cased text, so "READ" or "PHYSICAL"
			// anywhere in the settings string sets them.
			bool eventsEnabled = unifiedSettings.Contains("READ");
			bool optionsEnabled = unifiedSettings.Contains("PHYSICAL");
			bool someUnifiedEnabled = !StringExtensions.IsNullOrEmpty(unifiedSettings);
			bool oldEnabled = oldSettings.Equals("TRUE");
			bool unifiedOptionsEnabled = false;
			bool unifiedOptionsXml = false;
			if (!StringExtensions.IsNullOrEmpty(unifiedOptions))
			{
				unifiedOptionsEnabled = unifiedOptions.Equals("TRUE");
				unifiedOptionsXml = unifiedOptions.Equals("XML");
			}
			AuditType auditType = AuditType.None;
			if (someUnifiedEnabled || unifiedOptionsEnabled)
			{
				// Options equal to "TRUE", or empty settings, give UnifiedEvents; otherwise "READ"
				// plus "PHYSICAL" gives DbExtended, "READ" alone gives Db, "PHYSICAL" alone gives
				// XmlExtended, and neither gives Xml.
				auditType = ((!someUnifiedEnabled || unifiedOptionsEnabled) ? AuditType.UnifiedEvents : (eventsEnabled ? (optionsEnabled ? AuditType.DbExtended : AuditType.Db) : (optionsEnabled ? AuditType.XmlExtended : AuditType.Xml)));
			}
			// A settings value of exactly "NONE" overrides the classification; it still counts as
			// non-empty, so the error below can fire.
			if (unifiedSettings.Equals("NONE"))
			{
				auditType = AuditType.None;
			}
			if (someUnifiedEnabled && !unifiedOptionsEnabled && !optionsEnabled)
			{
				yield return AuditSettingsError.CreateErrror("audit_trail parameter is set to DB or XML, but at least one audit option should be set to true.", auditType, AuditCategory.Configuration, AuditSettingValue.None, false);
			}

			if ((databaseUnified || unifiedOptionsXml) && auditType == AuditType.None)
			{
				yield return AuditSettingsError.CreateErrror("At least one of the options (ORACLE_CONNECT, EXECUTE, READ) is audited, but old auditing is disabled (with audit_trail parameter).", auditType, AuditCategory.Configuration, AuditSettingValue.None, true);
			}
			if ((databaseUnified && (eventsEnabled || !oldEnabled)) || (unifiedOptionsXml && (auditType == AuditType.Xml || auditType == AuditType.XmlExtended) && !oldEnabled))
			{
				yield return AuditSettingsError.CreateErrror("At least one of the options (ORACLE_CONNECT, EXECUTE, READ) is not audited for old style auditing (with audit_trail parameter).", auditType, AuditCategory.Configuration, AuditSettingValue.None, true);
			}


			List<IOracleAuditSettingsVisitor> oracleVisitors = new List<IOracleAuditSettingsVisitor>();
			IOracleAuditSettingsVisitor lastVisitor = null;
			// The old-style visitor is added first and the unified one second, so when both exist
			// the unified one becomes lastVisitor.
			if (someUnifiedEnabled && !unifiedOptionsEnabled && auditType != AuditType.None)
			{
				lastVisitor = new OldAuditSettingsVisitor(this.connectionHelper, auditType, databaseUnified, this.auditReadAccess);
				oracleVisitors.Add(lastVisitor);
			}
			if (unifiedOptionsEnabled || unifiedOptionsXml)
			{

				lastVisitor = new UnifiedAuditSettingsVisitor(this.connectionHelper, unifiedOptionsXml ? AuditType.UnifiedEventsDirectly : AuditType.UnifiedEvents, this.auditReadAccess);
				oracleVisitors.Add(lastVisitor);
			}

			foreach (OracleAuditObject settingObj in this.settingsObjects)
			{
				bool objectHasErrors = false;
				// Visitors run in order and stop at the first one that reports no errors;
				// objectHasErrors ends true only if every visitor reported errors, and it stays
				// false when there are no visitors.
				foreach (IOracleAuditSettingsVisitor visitor in oracleVisitors)
				{
					settingObj.AcceptVisitor(visitor);
					objectHasErrors = visitor.HasErrors();
					if (objectHasErrors)
					{
						continue;
					}
					break;
				}

				// Only lastVisitor's errors are reported, since it is the visitor run last when
				// all of them failed.
				if (objectHasErrors)
				{
					if (lastVisitor != null)
					{
						foreach (AuditSettingsError error in lastVisitor.GetErrors())
						{
							yield return error;
						}
					}
				}
				// Errors are cleared after each object because the same visitor instances are
				// reused for the next object.
				foreach (IOracleAuditSettingsVisitor visitor2 in oracleVisitors)
				{
					visitor2.ClearErrors();
				}
			}
			yield break;
		}

		public long GetLastUnifiedAuditCleanupEvent(long lastHistoryPoll)
		{
			string sql = string.Empty;
			// The version check picks the date fragment that fills the cleanup query; it runs even
			// when the method then returns lastHistoryPoll unchanged.
			if (this.connectionHelper.IsInstanceVersion12_2())
			{
				sql = string.Format(Queries.EXISTING_CLEANUP_EVENTS, Queries.DATEAFTER_12_2);
			}
			else
			{
				sql = string.Format(Queries.EXISTING_CLEANUP_EVENTS, Queries.DATEAFTER_PRE_12_2);
			}

			if (!this.connectionHelper.IsUnifiedAuditExist())
			{
				return lastHistoryPoll;
			}
			// The result never goes below lastHistoryPoll; a query with no usable rows parses to
			// 0, so lastHistoryPoll is returned.
			return Math.Max(this.ParseLastCleanup(sql), lastHistoryPoll);
		}

		public long GetLastOldAuditCleanupEvent(long lastHistoryPoll)
		{
			return Math.Max(this.ParseLastCleanup(Queries.FGA_CLEANUP_EVENT), lastHistoryPoll);
		}

		private string GetUnifiedSettings()
		{
			// Null query results become empty strings; this value is upper-cased here and again by
			// CheckAudit.
			return (this.connectionHelper.RunQuery(Queries.UNIFIED_POLICY_AUDITING) ?? string.Empty).ToUpperInvariant();
		}

		private string GetOldSettings()
		{
			return this.connectionHelper.RunQuery(Queries.OLD_POLICY_AUDITING) ?? string.Empty;
		}

		private string GetUnifiedAuditOptions()
		{
			return this.connectionHelper.RunQuery(Queries.UNIFIED_AUDIT_OPTIONS) ?? string.Empty;
		}

		/// <summary>
		/// Rows without exactly one column, and DBNull values, are skipped; the last remaining row
		/// wins after ToFileTimeUtc, and 0 means no cleanup was found.
		/// </summary>
		private long ParseLastCleanup(string sql)
		{
			long lastCleanup = 0L;
			foreach (List<object> row in this.connectionHelper.GetQueryResult(sql))
			{
				if (row.Count != 1)
				{
					continue;
				}
				if (row[0] != DBNull.Value)
				{
					lastCleanup = Convert.ToDateTime(row[0]).ToFileTimeUtc();
				}
			}
			return lastCleanup;
		}

		private readonly bool auditOracle;

		private readonly bool auditReadAccess;

		private readonly IEnumerable<OracleAuditObject> settingsObjects;

		private readonly IConnectionHelper connectionHelper;
	}
}
