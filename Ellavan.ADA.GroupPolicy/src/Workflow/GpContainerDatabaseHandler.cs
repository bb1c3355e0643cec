/*
 * Uploads Group Policy snapshots of scope items to the reporting SQL database for one container,
 * then records in the registry that the import ran. A single bulk copy manager is created lazily
 * and reused for every item. UploadItemSnapshot looks up a new full snapshot for the item and
 * imports it through DoImport. Commit changes the registry only if at least one import in this
 * handler succeeded.
 */
using Ellavan.ADA.Common;
using System;
using System.Collections.Generic;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.ADA.GroupPolicy.DBReporting;
using Ellavan.ADA.Common.Registry;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Services.Impersonation;
using Ellavan.ADA.Common.Resources;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.ADA.Common.DBReporting;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

namespace Ellavan.ADA.GroupPolicy.Workflow
{
	/// <summary>
	/// Container database uploader
	/// </summary>
	public class GpContainerDatabaseHandler
	{
		#region Constructor
		private readonly CommonContainerConfiguration configuration;
		/// <summary>
		/// Keyed by scope name. Besides the snapshot lookup, Commit walks these keys to update each
		/// scope's registry settings.
		/// </summary>
		private readonly Dictionary<string, SnapshotInformation> lastRepositorySnapshots;

		public GpContainerDatabaseHandler(CommonContainerConfiguration configuration, Dictionary<string, SnapshotInformation> lastRepositorySnapshots, bool updateSession)
		{
			this.configuration = configuration;
			this.lastRepositorySnapshots = lastRepositorySnapshots;
			this.updateSession = updateSession;
		}
		#endregion

		#region Properties
		public string Name { get { return this.GetType().Name; } }
		private BulkCopyManagerGPO bulkCopyManager;
		private bool processed = true;
		private bool successed = false;
		private readonly bool updateSession;
		private DateTime? dateTimeSession;
		
		/// <summary>
		/// Gets or sets session start time. <see cref="DateTimeSession"/>
		/// </summary>
		public DateTime? DateTimeSession { get { return dateTimeSession; } set { dateTimeSession = value; } }

		#endregion

		#region Methods
		/// <summary>
		/// On the first call, builds the connection string and SQL impersonator from the reporting
		/// settings; later calls return the cached manager. The UpdateSnapshot and
		/// IncrementalUpdate flags set in DoImport therefore stay on that shared instance from one
		/// item to the next.
		/// </summary>
		private BulkCopyManagerGPO BulkCopyManagerGPO()
		{
			if (bulkCopyManager != null)
				return bulkCopyManager;

			string connectionString = DatabaseManager.CreateConnectionString(configuration.ReportingSettings.SqlServerInstance,
				configuration.ReportingSettings.Database,
				configuration.ReportingSettings.WindowsAuthentication,
				configuration.ReportingSettings.UserName,
				configuration.ReportingSettings.Password);

			IImpersonator imp = ImpersonationFactory.CreateSqlImpersonator(configuration.ReportingSettings.UserName,
				configuration.ReportingSettings.Password,
				configuration.ReportingSettings.WindowsAuthentication);

			bulkCopyManager = new BulkCopyManagerGPO(connectionString, configuration.AuditSystemSettings.ContainerName,
				configuration.Id, imp);

			return bulkCopyManager;
		}

		/// <summary>
		/// Import items snapshot to database - item#4535
		/// </summary>
		/// <param name="itemSettings"></param>
		/// <param name="scopeNotInSession"></param>
		/// <returns>In  success case returns "true"</returns>
		public bool UploadItemSnapshot(ScopeCommonSettings itemSettings, bool scopeNotInSession)
		{
			System.Diagnostics.Trace.TraceInformation("GP DB import of snapshot for scope item - '" + itemSettings.Name + "' - started.");

			if (!processed)
			{
				System.Diagnostics.Trace.TraceWarning("GP DB import of snapshot for scope item - '" + itemSettings.Name + "' - skipped. because of previous errors.");
				return false;
			}

			Singleton<RegistryKeysManager>.Instance.InitializeMORegistryNode(itemSettings.Name);

			SnapshotInformation snapshotInformation;
			// When no new full snapshot is found, the method returns false without tracing an
			// error, the same result as a failed import.
			if (!GpSnapshotRepositoryHelper.TryGetNewFullGpSnapshot(itemSettings, configuration.CommonSettings.AuditArchive, lastRepositorySnapshots, out snapshotInformation))
			{
				System.Diagnostics.Trace.TraceWarning("GP DB import of snapshot for scope item - '" + itemSettings.Name + "' - skipped, but won't raise errors.");
				return false;
			}
			try
			{
				System.Diagnostics.Trace.TraceInformation("GP DB import - fot item - '" + snapshotInformation.Name + "' - started.");
				DoImport(itemSettings.Name, snapshotInformation, updateSession, scopeNotInSession);
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Commit any changes to MO. Changed parameter is CurrentDatabase, so that following restores of MO could find preferable database. 
		/// </summary>
		public void Commit()
		{
			// Without a successful import in this handler, the registry is left untouched.
			if (!successed)
				return;

			try
			{
				foreach (string scopeName in lastRepositorySnapshots.Keys)
				{
					DatabaseSettingsMO registryDatabaseMO = new DatabaseSettingsMO(scopeName);
					// The flag is only raised from 0 to 1; any other value is kept.
					if (registryDatabaseMO.SessionImportGPWasAlwaysSwitchedOn == 0)
						registryDatabaseMO.SessionImportGPWasAlwaysSwitchedOn = 1;
				}

			}
			catch (Exception ex)
			{
				// Registry errors are traced and not rethrown.
				System.Diagnostics.Trace.TraceError(string.Format(Common.Resources.UntranslatableRes.STR_ERROR_DB_TRACKING, ex));
			}
		}

		private void DoImport(string scopeItemName, SnapshotInformation snapshotInformation, bool updateSessionValue, bool scopeNotInSession)
		{
			try
			{
				string sessionStoringSkippedMessage = "Import GP Session values storing skipped by customer's settings.";
				System.Diagnostics.Trace.TraceInformation(sessionStoringSkippedMessage);

				string importParamsMessage = string.Format("GP import: scopeItemName={0}; SnapshotInformation.Name = {1}; UpdateSessionValue = {2}; scopeNotInSession = {3}",
										scopeItemName, snapshotInformation.Name, updateSessionValue, scopeNotInSession);
				System.Diagnostics.Trace.TraceInformation(importParamsMessage);

				// Snapshot update happens only for a scope in session with updateSession on, and
				// incremental update happens whenever the scope is not in session. With
				// scopeNotInSession=false and updateSession=true, UpdateSnapshot=true and
				// IncrementalUpdate=false. With scopeNotInSession=true, UpdateSnapshot=false and
				// IncrementalUpdate=true, whatever updateSession is.
				BulkCopyManagerGPO().UpdateSnapshot = !scopeNotInSession && updateSessionValue;
				BulkCopyManagerGPO().IncrementalUpdate = scopeNotInSession;

				string dateTimeSessionStr = String.Format("DateTimeSession = {0}; UpdateSnapshot = {1}; IncrementalUpdate = {2}",
					this.DateTimeSession,
					BulkCopyManagerGPO().UpdateSnapshot,
					BulkCopyManagerGPO().IncrementalUpdate);
				System.Diagnostics.Trace.TraceInformation(dateTimeSessionStr);

				// DateTimeSession is read from the handler at this point, so it has to be set
				// before the upload for the processor to get it.
				SnapshotProcessorGPO snapshotProcessorGPO = new SnapshotProcessorGPO(scopeItemName, this.BulkCopyManagerGPO(), null) { DateTimeSession = this.DateTimeSession };
				snapshotProcessorGPO.SnapshotToDatabase(snapshotInformation.Name, true);

				System.Diagnostics.Trace.TraceInformation(sessionStoringSkippedMessage);

				// Set only after SnapshotToDatabase returns and never reset, so one success
				// enables Commit for every scope.
				successed = true;
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.TraceError(String.Format(Common.Resources.UntranslatableRes.STR_ERROR_IMPORT_SNAPSHOT_TO_DB, snapshotInformation.Name, ex));
					throw ;
			}
		}

		#endregion
	}
}
