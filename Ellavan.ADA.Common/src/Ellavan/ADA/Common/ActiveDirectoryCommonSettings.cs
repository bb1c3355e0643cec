/*
 * Holds one instance each of the common, scope, audit-system and reporting settings behind
 * properties that callers can read but not replace. The constructor creates the common, scope and
 * reporting objects. The audit-system settings stay null unless a derived class sets them through
 * the protected setter or overrides the virtual getter. TaskInfo always returns the single
 * CTaskInfo created with the instance.
 */
using Ellavan.ADA.Common;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using System;

namespace Ellavan.ADA.Common
{
	public class ActiveDirectoryCommonSettings
	{
		private CommonSettings commonSettings;

		private ScopeCommonSettings scopeSettings;

		private AuditSystemCommonSettings auditSystemSettings;

		// The configuration server's type (its ReportingSettingsUpdater fills it; 006, 015 and 017 hand it to
		// TaskInfoProviderHelper.LoadReportingSettings), not Ellavan.ADA.Common.ReportingSettings.
		private Ellavan.AuditCoreHelpers.ConfigurationDataModel.ReportingSettings reportingSettings;

		private readonly CTaskInfo _taskInfo = new CTaskInfo();

		public CommonSettings CommonSettings
		{
			get
			{
				return commonSettings;
			}
			private set
			{
				commonSettings = value;
			}
		}

		public ScopeCommonSettings ScopeSettings
		{
			get
			{
				return scopeSettings;
			}
			private set
			{
				scopeSettings = value;
			}
		}

		/// <summary>
		/// Only this property is virtual and has a protected setter, so a subclass is the only
		/// place that can supply audit-system settings.
		/// </summary>
		public virtual AuditSystemCommonSettings AuditSystemCommonSettings
		{
			get
			{
				return auditSystemSettings;
			}
			protected set
			{
				auditSystemSettings = value;
			}
		}

		public Ellavan.AuditCoreHelpers.ConfigurationDataModel.ReportingSettings ReportingSettings
		{
			get
			{
				return reportingSettings;
			}
			private set
			{
				reportingSettings = value;
			}
		}

		[Obsolete]
		public CTaskInfo TaskInfo
		{
			get
			{
				return _taskInfo;
			}
		}

		/// <summary>
		/// AuditSystemCommonSettings is not set here, so it reads as null on a plain instance.
		/// </summary>
		public ActiveDirectoryCommonSettings()
		{
			CommonSettings = new CommonSettings();
			ScopeSettings = new ScopeCommonSettings();
			ReportingSettings = new Ellavan.AuditCoreHelpers.ConfigurationDataModel.ReportingSettings();
		}
	}
}
