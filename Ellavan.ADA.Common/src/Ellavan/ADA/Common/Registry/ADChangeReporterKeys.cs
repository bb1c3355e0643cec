using System;

namespace Ellavan.ADA.Common.Registry
{
	/// <summary>
	/// This class holds the product's general registry settings.
	/// </summary>
	public class ADChangeReporterKeys
	{
		#region Fields

		/// <summary>
		/// Unlike the other integer fields, this one starts at 0 rather than -1, so its first read
		/// does not begin from the -1 value.
		/// </summary>
		private int showSummaryInFooter;
		private string installVersion = string.Empty;
		private string installPath = string.Empty;
		private string deleQmp = string.Empty;
		/// <summary>
		/// The int fields below start at -1. Getters that guard with "-1" or "&lt; 0" consult the
		/// registry only while the field still holds that starting value.
		/// </summary>
		private int borderlineEventSearchInterval = -1;
		private int membershipDataCollectionVersion = -1;
		private int useAgentIniForAutoAudit = -1;
		private int logonResolveOptions = -1;
		private int aalCollectionVersion = -1;
		private int omitExchange2010ComputerAccountsECR = -1;
		private int omitExchange2010ComputerAccountsADCR = -1;
		private int allowDataExportToSCOM = -1;
		private int traceLevel = -1;
		private int monitorModifiedAndRevertedBack = -1;
		private int lotusNotesCompatibility = -1;
		private int ignoreRootDCErrors = -1;
		private int ignoreAuditCheckResultError = -1;
		private int gpoParserVersion = -1;
		private int ignoreRevertedNames = -1;
		private int fillGroupsId = -1;
		private int snapshotBound = -1;
		private int cleanAutoBackupLogs = -1;
		private int showReportFooter = -1;
		private int showSchemaAuditWarning = -1;
		private int showSummaryInHeader = -1;
		private int showReportGeneratorServer = -1;
		private int processBackupLogs = -1;
		private int shortEmailSubjects = -1;
		private int nonTrustModeEnabled = -1;
		private int ifvSetting = -1;
		private int rangeLimitMinute565 = -1;
		private int ignoreAALErrors = -1;
		private int objectRestorationAttempts = -1;
		private int traceLevelEx = -1;
		private int collectLogsTimeout = -1;
		private int waitServiceTimeout = -1;
		private int gpoBackup = -1;
		private int showNextStepsDialog = -1;
		private int splitInitiator = -1;
		private int logonSessionRetentionPeriod = -1;
		private int logonEventsRetentionPeriod = -1;
		private int logonEventsOpenSessionsRetentionPeriod = -1;
		private int logonSessionsSearchInterval = -1;
		private int displayWorkstationInSummary = -1;
		private int adDumperImportMode = -1;
		private int logonRetentionMethod = -1;
		private int logonOperationsThreadsCount = -1;
		private int logonCachedItemsCount = -1;
		private int nestedGroupsMembership = -1;
		private int maxLegacyDumpFileSize = -1;
		private int adminLogBulkSize = -1;
		private int excludeCanonicalNameFilter = -1;
		private int largeDataOptimizationEnabled = -1;
		private int processAccountManagementMembership = -1;
		private int cleanupPerfomance = -1;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="ADChangeReporterKeys"/> class.
		/// </summary>
		public ADChangeReporterKeys()
		{
		}

		#endregion
		/// <summary>
		/// Shared default for UseAgentIniForAutoAudit. It is static readonly rather than const, so
		/// callers read the value at run time.
		/// </summary>
		public static readonly int UseAgentIniForAutoAuditDefaultValue = 1;
		#region Public properties

		public int MaxLegacyDumpFileSize
		{
			get
			{
				// Any negative value means the key has not been read yet. After one successful
				// read, later calls return the cached field without consulting the registry.
				if (maxLegacyDumpFileSize < 0)
				{
					ProcessIntRegistryKey(Keys.MaxLegacyDumpFileSize, 100, ref maxLegacyDumpFileSize);
				}
				return maxLegacyDumpFileSize;
			}
		}

		/// <summary>
		/// Gets the preferred size of AAL logs of ManagementObject.
		/// </summary>
		public int AdminLogBulkSize
		{
			get
			{
				// There is no guard here, so the helper is consulted on every read, with the field
				// passed as the current value.
				ProcessIntRegistryKey(Keys.AdminLogBulkSize, 1500, ref adminLogBulkSize);
				// A bulk size of 0 is replaced by the 1500 default. For example, a registry value
				// of 0 makes this property return 1500. Negative values pass through unchanged.
				if (adminLogBulkSize == 0) { adminLogBulkSize = 1500; }; // 0 is not good value for bulk size
				return adminLogBulkSize;
			}
		}

		/// <summary>
		/// Switch between standard and nested group membership processing.
		/// </summary>
		public int NestedGroupsMembership
		{
			get
			{
				ProcessIntRegistryKey(Keys.NestedGroupsMembership, 0, ref nestedGroupsMembership);
				return nestedGroupsMembership;
			}
		}

		/// <summary>
		/// Gets the borderline event search interval.
		/// </summary>
		/// <value>Borderline event search interval.</value>
		public int BorderlineEventSearchInterval
		{
			get
			{
				ProcessIntRegistryKey(Keys.BorderlineEventSearchInterval, 0, ref borderlineEventSearchInterval);
				return borderlineEventSearchInterval;
			}
		}

		/// <summary>
		/// Gets the group membership data collection version.
		/// </summary>
		/// <value>Group membership data collection version.</value>
		public int MembershipDataCollectionVersion
		{
			get
			{
				ProcessIntRegistryKey(Keys.GroupMembershipDataCollectionVersion, 1, ref membershipDataCollectionVersion);
				return membershipDataCollectionVersion;
			}
		}

		/// <summary>
		/// Gets the AD Dumper import mode.
		/// </summary>
		public int ADDumperImportMode
		{
			get
			{
				// This guard compares against exactly -1, so a stored negative value other than -1
				// is cached like any other value.
				if (adDumperImportMode == -1)
				{
					ProcessIntRegistryKey(Keys.ADDumperImportMode, 0, ref adDumperImportMode);
				}
				return adDumperImportMode;
			}
		}

		/// <summary>
		/// Path where ActiveDirectoryChangeReporter is to be placed.
		/// </summary>
		public string InstallPath
		{
			get
			{
				// A null or empty result is not cached, so every read repeats the registry lookup
				// until a non-empty value is returned.
				if (string.IsNullOrEmpty(installPath))
				{
					installPath = GetRegistryKey(Keys.InstallPath);
				}
				return installPath;
			}
		}

		/// <summary>
		/// Specific version of AD Change Reporter installed.
		/// </summary>
		public string InstallVersion
		{
			get
			{
				if (string.IsNullOrEmpty(installVersion))
				{
					installVersion = GetRegistryKey(Keys.InstallVersion);
				}
				return installVersion;
			}
		}

		public string Dele_QMP
		{
			get
			{
				if (string.IsNullOrEmpty(deleQmp))
				{
					deleQmp = GetRegistryKey(Keys.Dele_QMP);
				}
				return deleQmp;
			}
		}

		public int MCleanupPerfomance
		{
			get
			{
				// This clamp runs only on the first read. A stored value below 100 is raised to
				// 100. For example, 40 becomes 100, while the 5000 default passes unchanged.
				if (cleanupPerfomance == -1)
				{
					ProcessIntRegistryKey(Keys.CleanupPerfomance, 5000, ref cleanupPerfomance);
					if (cleanupPerfomance < 100)
					{
						cleanupPerfomance = 100;
					}
				}
				return cleanupPerfomance;
			}
		}

		public int LogonResolveOptions
		{
			get
			{
				if (logonResolveOptions == -1)
				{
					// The default is 4 when the key is absent.
					ProcessIntRegistryKey(Keys.LogonResolveOptions, 4, ref logonResolveOptions);
				}
				return logonResolveOptions;
			}
		}

		public int UseAgentIniForAutoAudit
		{
			get
			{
				// The default comes from UseAgentIniForAutoAuditDefaultValue, so callers that need
				// the same default should use that field.
				ProcessIntRegistryKey(Keys.UseAgentIniForAutoAudit, UseAgentIniForAutoAuditDefaultValue, ref useAgentIniForAutoAudit);
				return useAgentIniForAutoAudit;
			}
		}

		public int AALCollectionVersion
		{
			get
			{
				ProcessIntRegistryKey(Keys.AALCollectionVersion, 1, ref aalCollectionVersion);
				return aalCollectionVersion;
			}
		}

		public int OmitExchange2010ComputerAccountsECR
		{
			get
			{
				ProcessIntRegistryKey(Keys.OmitExchange2010ComputerAccountsECR, 1, ref omitExchange2010ComputerAccountsECR);
				return omitExchange2010ComputerAccountsECR;
			}
		}

		public int OmitExchange2010ComputerAccountsADCR
		{
			get
			{
				ProcessIntRegistryKey(Keys.OmitExchange2010ComputerAccountsADCR, 0, ref omitExchange2010ComputerAccountsADCR);
				return omitExchange2010ComputerAccountsADCR;
			}
		}

		// The time-out value for Retrieve Logs Operation
		public int CollectLogsTimeout
		{
			get
			{
				// The default of 1800000 would be 30 minutes if the unit is milliseconds, matching
				// the 60-minute timeout written elsewhere as 60 * 60 * 1000.
				ProcessIntRegistryKey(Keys.CollectLogsTimeout, 1800000, ref collectLogsTimeout);
				return collectLogsTimeout;
			}
		}

		/// <summary>
		/// Gets the allow data export enable.
		/// </summary>
		/// <value>The allow data export enable.</value>
		public int AllowDataExportToSCOM
		{
			get
			{
				ProcessIntRegistryKey(Keys.AllowDataExportToSCOM, 1, ref allowDataExportToSCOM);
				return allowDataExportToSCOM;
			}
		}

		/// <summary>
		/// Verbocity of tracing
		/// 3 == default
		/// </summary>
		public int TraceLevelEx
		{
			get
			{
				ProcessIntRegistryKey(Keys.TraceLevelEx, 3, ref traceLevelEx);
				return traceLevelEx;
			}
		}

		/// <summary>
		/// Gets the trace level.
		/// </summary>
		public int TraceLevel
		{
			get
			{
				ProcessIntRegistryKey(Keys.TraceLevel, 0, ref traceLevel);
				return traceLevel;
			}
		}

		/// <summary>
		/// Gets the monitor modified and reverted back.
		/// </summary>
		public int MonitorModifiedAndRevertedBack
		{
			get
			{
				// This getter reads Keys.t_SAMAccountNameTimeIntervalForTrackingChanges, not a key
				// named after the property.
				ProcessIntRegistryKey(Keys.t_SAMAccountNameTimeIntervalForTrackingChanges, 1, ref monitorModifiedAndRevertedBack);
				return monitorModifiedAndRevertedBack;
			}
		}

		/// <summary>
		/// Gets the lotus notes mode.
		/// </summary>
		/// <value>The lotus notes mode.</value>
		public int LotusNotesCompatibility
		{
			get
			{
				ProcessIntRegistryKey(Keys.LotusNotesCompatibility, 0, ref lotusNotesCompatibility);
				return lotusNotesCompatibility;
			}
		}

		/// <summary>
		/// ignore/allow to report of errors connecting to the AD Root DC
		/// </summary>
		public int IgnoreRootDCErrors
		{
			get
			{
				ProcessIntRegistryKey(Keys.IgnoreRootDCErrors, 0, ref ignoreRootDCErrors);
				return ignoreRootDCErrors;
			}
		}
		/// <summary>
		/// ignore/allow to report of attempt to checkaudit on audit unaware site DC
		/// </summary>
		public int IgnoreAuditCheckResultError
		{
			get
			{
				ProcessIntRegistryKey(Keys.IgnoreAuditCheckResultError, 0, ref ignoreAuditCheckResultError);
				return ignoreAuditCheckResultError;
			}
		}

		/// <summary>
		/// Gets the GPO parser version.
		/// </summary>
		public int GPOParserVersion
		{
			get
			{
				ProcessIntRegistryKey(Keys.GPOParserVersion, 6, ref gpoParserVersion);
				return gpoParserVersion;
			}
		}

		/// <summary>
		/// if true then old names will be used in reports
		/// if false then reverted names
		/// </summary>
		public int IgnoreRevertedNames
		{
			get
			{
				ProcessIntRegistryKey(Keys.IgnoreRevertedNames, 1, ref ignoreRevertedNames);
				return ignoreRevertedNames;
			}
		}

		/// <summary>
		/// Gets the fill groups id.
		/// </summary>
		/// <value>The fill groups id.</value>
		public int FillGroupsId
		{
			get
			{
				ProcessIntRegistryKey(Keys.FillGroupsId, 0, ref fillGroupsId);
				return fillGroupsId;
			}
		}

		/// <summary>
		/// Gets the snapshot boundary.
		/// </summary>
		public int SnapshotBound
		{
			get
			{
				ProcessIntRegistryKey(Keys.SnapshotBound, 25, ref snapshotBound);
				return snapshotBound;
			}
		}

		/// <summary>
		/// Gets the clean auto backup logs.
		/// </summary>
		/// <value>The clean auto backup logs.</value>
		public int CleanAutoBackupLogs
		{
			get
			{
				ProcessIntRegistryKey(Keys.CleanAutoBackupLogs, 50, ref cleanAutoBackupLogs);
				return cleanAutoBackupLogs;
			}
		}

		/// <summary>
		/// Gets the show report footer.
		/// </summary>
		/// <value>The show report footer.</value>
		public int ShowReportFooter
		{
			get
			{
				ProcessIntRegistryKey(Keys.ShowReportFooter, 1, ref showReportFooter);
				return showReportFooter;
			}
		}

		public int ShowSchemaAuditWarning
		{
			get
			{
				ProcessIntRegistryKey(Keys.ShowSchemaAuditWarning, 0, ref showSchemaAuditWarning);
				return showSchemaAuditWarning;
			}
		}

		public int ShowSummaryInFooter
		{
			get
			{
				ProcessIntRegistryKey(Keys.ShowSummaryInFooter, 0, ref showSummaryInFooter);
				return showSummaryInFooter;
			}
		}

		public int ShowSummaryInHeader
		{
			get
			{
				ProcessIntRegistryKey(Keys.ShowSummaryInHeader, 0, ref showSummaryInHeader);
				return showSummaryInHeader;
			}
		}

		public int ShowReportGeneratorServer
		{
			get
			{
				ProcessIntRegistryKey(Keys.ShowReportGeneratorServer, 1, ref showReportGeneratorServer);
				return showReportGeneratorServer;
			}
		}

		/// <summary>
		/// Gets the process backup logs.
		/// </summary>
		/// <value>The process backup logs.</value>
		public int ProcessBackupLogs
		{
			get
			{
				ProcessIntRegistryKey(Keys.ProcessBackupLogs, 1, ref processBackupLogs);
				return processBackupLogs;
			}
		}

		/// <summary>
		/// Gets the short email subjects.
		/// </summary>
		public int ShortEmailSubjects
		{
			get
			{
				ProcessIntRegistryKey(Keys.ShortEmailSubjects, 0, ref shortEmailSubjects);
				return shortEmailSubjects;
			}
		}

		/// <summary>
		/// Gets the non trust mode enabled.
		/// </summary>/// <value>The non trust mode enabled.</value>
		public int NonTrustModeEnabled
		{
			get
			{
				ProcessIntRegistryKey(Keys.NonTrustModeEnabled, 0, ref nonTrustModeEnabled);
				return nonTrustModeEnabled;
			}
		}

		public int IfvSetting
		{
			get
			{
				ProcessIntRegistryKey(Keys.IFV, 0, ref ifvSetting);
				return ifvSetting;
			}
		}



		public int RangeLimitMinute565
		{
			get
			{
				// The default is -1, the same value the field starts with. When the key is absent,
				// the field therefore still reads as not loaded.
				ProcessIntRegistryKey(Keys.RangeLimitMinute565, -1, ref rangeLimitMinute565);
				return rangeLimitMinute565;
			}
		}


		/// <summary>
		/// ignore/allow to report of AAL errors
		/// </summary>
		public int IgnoreAALErrors
		{
			get
			{
				ProcessIntRegistryKey(Keys.IgnoreAALErrors, 0, ref ignoreAALErrors);
				return ignoreAALErrors;
			}
		}

		public int ObjectRestorationAttempts
		{
			get
			{
				ProcessIntRegistryKey(Keys.ObjectRestorationAttempts, 10, ref objectRestorationAttempts);
				return objectRestorationAttempts;
			}
		}


		/// <summary>
		/// Timeout for windows service to start
		/// </summary>
		public int WaitServiceTimeout
		{
			get
			{
				// The default is 300.
				ProcessIntRegistryKey(Keys.WaitServiceTimeout, 300, ref waitServiceTimeout);
				return waitServiceTimeout;
			}
		}

		public int GPOBackup
		{
			get
			{
				ProcessIntRegistryKey(Keys.GPOBackup, 0, ref gpoBackup);
				return gpoBackup;
			}

		}
		/// <summary>
		/// Controls whether to show backward-compatible Next Steps dialog
		/// </summary>
		public int ShowNextStepsDialog
		{
			get
			{
				ProcessIntRegistryKey(Keys.ShowNextStepsDialog, 1, ref showNextStepsDialog);
				return showNextStepsDialog;
			}
		}

		/// <summary>
		/// Enable to downloading file as fixed chunks
		/// </summary>
		public bool SplitInitiator
		{
			get
			{
				ProcessIntRegistryKey(Keys.SplitInitiator, 0, ref splitInitiator);
				// Only positive values count as enabled. Zero and negative values return false.
				return splitInitiator > 0;
			}
		}
		/// <summary>
		/// Retention period of logon sessions
		/// </summary>
		public int LogonSessionRetentionPeriod
		{
			get
			{
				ProcessIntRegistryKey(Keys.LogonSessionRetentionPeriod, 0, ref logonSessionRetentionPeriod);
				return logonSessionRetentionPeriod;
			}
		}
		/// <summary>
		/// Termination period of logon events
		/// </summary>
		public int LogonEventsRetentionPeriod
		{
			get
			{
				ProcessIntRegistryKey(Keys.LogonEventsRetentionPeriod, 14, ref logonEventsRetentionPeriod);
				return logonEventsRetentionPeriod;
			}
		}
		/// <summary>
		/// Termination period of open logon sessions
		/// </summary>
		public int LogonEventsOpenSessionsRetentionPeriod
		{
			get
			{
				ProcessIntRegistryKey(Keys.LogonEventsOpenSessionsRetentionPeriod, 60, ref logonEventsOpenSessionsRetentionPeriod);
				return logonEventsOpenSessionsRetentionPeriod;
			}
		}
		/// <summary>
		/// Controls whether to show Workstation column in Summary Report
		/// </summary>
		public bool DisplayWorkstationInSummary
		{
			get
			{
				ProcessIntRegistryKey(Keys.DisplayWorkstationInSummary, 1, ref displayWorkstationInSummary);
				// The default is 1, so the Workstation column is shown unless the key holds 0 or a
				// negative value.
				return displayWorkstationInSummary > 0;
			}
		}
		/// <summary>
		/// Search interval of logon sessions
		/// </summary>
		public int LogonSessionsSearchInterval
		{
			get
			{
				ProcessIntRegistryKey(Keys.LogonSessionsSearchInterval, 7, ref logonSessionsSearchInterval);
				return logonSessionsSearchInterval;
			}
		}
		/// <summary>
		/// Storage purge management option
		/// </summary>
		public LogonSessionManagement.Retention.RetentionMethod LogonRetentionMethod
		{
			get
			{
				// This getter is guarded, so the registry is read once. Any later negative value
				// is not re-read.
				if (logonRetentionMethod < 0)
				{
					ProcessIntRegistryKey(Keys.LogonRetentionMethod, 0, ref logonRetentionMethod);
				}
				// A value of zero or below maps to Days, and any positive value maps to Quantity.
				// A missing key therefore gives Days.
				return logonRetentionMethod <= 0 ? LogonSessionManagement.Retention.RetentionMethod.Days : LogonSessionManagement.Retention.RetentionMethod.Quantity;
			}
		}
		/// <summary>
		/// Number of logon session operations which may be executed in parallel
		/// </summary>
		public int LogonOperationsThreadsCount
		{
			get
			{
				if (logonOperationsThreadsCount < 0)
				{
					ProcessIntRegistryKey(Keys.LogonOperationsThreadsCount, 2, ref logonOperationsThreadsCount);
				}
				return logonOperationsThreadsCount;
			}
		}
		/// <summary>
		/// Number of cached logon items
		/// </summary>
		public int LogonCachedItemsCount
		{
			get
			{
				if (logonCachedItemsCount < 0)
				{
					ProcessIntRegistryKey(Keys.LogonCachedItemsCount, 500, ref logonCachedItemsCount);
				}
				return logonCachedItemsCount;
			}
		}
		/// <summary>
		/// does CanonicalName exclude objects look to general filters
		/// </summary>
		public bool ExcludeCanonicalNameFilter
		{
			get
			{
				if (excludeCanonicalNameFilter < 0)
				{
					ProcessIntRegistryKey(Keys.ExcludeCanonicalNameFilter, 0, ref excludeCanonicalNameFilter);
				}
				// Any non-zero value, including a negative one, counts as true. This differs from
				// the "> 0" getters above.
				return excludeCanonicalNameFilter != 0;
			}
		}

		/// <summary>
		/// Large Data Optimization Option: limit range to base dn only in AD search operations
		/// </summary>
		public bool LargeDataOptimizationEnabled
		{
			get
			{
				if (largeDataOptimizationEnabled < 0)
				{
					ProcessIntRegistryKey(Keys.LargeDataOptimizationEnabled, 1, ref largeDataOptimizationEnabled);
					// The resolved state is traced once, on the first load only.
					System.Diagnostics.Trace.TraceInformation("LargeData Optimization is {0}", largeDataOptimizationEnabled != 0);
				}
				return largeDataOptimizationEnabled != 0;
			}
		}
		public bool ProcessAccountManagementMembership
		{
			get
			{
				if (processAccountManagementMembership < 0)
				{
					ProcessIntRegistryKey(Keys.ProcessAccountManagementMembership, 1, ref processAccountManagementMembership);
					// The resolved state is traced once, on the first load only. Any non-zero
					// value counts as enabled.
					System.Diagnostics.Trace.TraceInformation("ProcessAccountManagementMembership is {0}", processAccountManagementMembership != 0);
				}
				return processAccountManagementMembership != 0;
			}
		}
		#endregion

		#region Auxiliary methods

		// Retrieves appropriate key value from the Windows Registry.
		private string GetRegistryKey(string keyName)
		{
			// Empty first and second arguments select the product-wide location rather than a
			// per-domain one.
			return RegistryMethods.GetRegistryKey(string.Empty, string.Empty, keyName);
		}

		// Configures the integer key's value according to the current Windows Registry setting.
		private void ProcessIntRegistryKey(string keyName, int defaultValue, ref int currentValue)
		{
			// Uses the same product-wide location as GetRegistryKey, so both helpers read settings
			// from one place.
			RegistryMethods.ProcessIntRegistryKey(string.Empty, string.Empty, keyName, defaultValue, ref currentValue);
		}

		#endregion

		#region Overrided methods

		/// <summary>
		/// Returns a <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
		/// </summary>
		/// <returns>
		/// A <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
		/// </returns>
		public override string ToString()
		{
			// The result is built from this object's properties, so producing it runs every getter
			// and can trigger registry reads.
			return Ellavan.ADA.Common.Tracing.ObjectTraceHelper.TraceProperties(this);
		}

		#endregion
	}
}
