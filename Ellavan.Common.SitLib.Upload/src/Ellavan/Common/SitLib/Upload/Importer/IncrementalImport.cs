/*
 * Runs an incremental import of a monitoring plan into the database, with a fallback full
 * reupload. Import first removes old site collections, then probes whether database identity
 * values passed the configured maximum, then runs an incremental update, and runs a reupload after
 * it only when the probe found the limit exceeded. Each stage builds its own BulkDataManager from
 * the session and connection configuration inherited from CommonImport, so no bulk state crosses
 * stages. Failures after a cancellation request surface as OperationCanceledException; others are
 * rethrown unchanged. The file also defines the exception type for a session import that failed
 * for all items.
 */
using System;
using System.Linq;
using Ellavan.Common.SitLib.Upload.DataBase;
using Ellavan.Common.SitLib.Upload.Properties;
using Ellavan.Common.SitLib.Utils;

namespace Ellavan.Common.SitLib.Upload.Importer
{
	/// <summary>
	/// Abstract; overrides Import and adds private stages, while InternalImport and the
	/// configuration fields come from CommonImport.
	/// </summary>
	public abstract class IncrementalImport<TSnapshot>: CommonImport<TSnapshot>
	{
		/// <summary>
		/// Read here only for MaxDatabaseIdValue, both to build the probing BulkDataManager and for
		/// the warning text.
		/// </summary>
		private IncrementalImportConfiguration _incrementalConf;

		/// <summary>
		/// Everything except iic goes to CommonImport, which supplies the configuration, trace,
		/// cancellation token, bulker, database operator and ACL foreign-key fields used below.
		/// </summary>
		public IncrementalImport(
			ImportSessionConfiguration isc, IncrementalImportConfiguration iic, DbConnectionConfiguration dbc,
			ImportTask<TSnapshot> it, IBulkInitiator bulker, IItemSnapshotImport<TSnapshot> itemImporter,
			AclForeignKeyInfo afki, ITraceLogger trace, ICancellationToken cancellationToken)
			: base(isc, dbc, it, bulker, itemImporter, afki, trace, cancellationToken)
		{
			_incrementalConf = iic;
		}

		override public void Import()
		{
			try
			{
				// Runs before the probe and both upload stages, so old site collections are
				// removed before anything is written.
				DeleteOldSiteCollections();

				// Full reupload is forced if the database identity values exceeded the maximum valid value.
				bool databaseIdExceeded = IfIncrementalApplicable();
				if (databaseIdExceeded)
				{
					trace.TraceWarning(
						String.Format("The database exceeded the maximum valid ID value ({0}). Full reupload will be performed.", _incrementalConf.MaxDatabaseIdValue));
				}

				// The update runs in both cases; when the limit was exceeded the reupload follows
				// it rather than replacing it.
				InitBulkAndDoUpdate();

				if (databaseIdExceeded)
				{
					InitBulkAndDoReupload();
				}
			}
			catch (OperationCanceledException)
			{
				// rethrow canceling exception
				throw;
			}
			catch (Exception exception)
			{
				// Turns any failure into OperationCanceledException when cancellation was
				// requested meanwhile, so callers see a cancel rather than the follow-on error;
				// otherwise throw rethrows the original exception with its stack.
				cancellationToken.ThrowIfCancellationRequested();
				throw;
			}
		}

		/// <summary>
		/// Incremental pass: initialize the zero session for the new session date, import all
		/// items, flush, stamp the session date and finish the bulk, in that order. The bulk is
		/// also finished on a non-cancel failure, and whichever managers were created are disposed
		/// whatever the outcome.
		/// </summary>
		private void InitBulkAndDoUpdate()
		{
			BulkDataManager bdm = null;
			ConfSessionManager csm = null;
			try
			{
				bdm = new BulkDataManager(dbConnectionConfig.ConnectionString, sessionConfiguration.MonitoringPlanName
					, sessionConfiguration.MoniroringPlanId
					, dbConnectionConfig.ImpersonationContextRunner, dbConnectionConfig.ConnectionTimeout, dbConnectionConfig.OperationTimeout
					, dbConnectionConfig.BulkInsertConstraintCheckMode, sessionConfiguration.BulkLimits, sessionConfiguration.ProductCode, bulker, trace
					, cancellationToken, databaseOperator, aclForeignKeys);
				csm = new ConfSessionManager(dbConnectionConfig.ConnectionString, sessionConfiguration.MonitoringPlanName, sessionConfiguration.MoniroringPlanId, dbConnectionConfig.ImpersonationContextRunner,
					dbConnectionConfig.ConnectionTimeout, dbConnectionConfig.OperationTimeout, sessionConfiguration.ProductCode, trace, dbConnectionConfig.DeadlockRetryConfiguration, cancellationToken);

				trace.TraceInformation("Initializing bulk operation for '" + sessionConfiguration.MonitoringPlanName + "' monitoring plan.");
				bdm.InitializeZeroSessionIncrementalUpdate(sessionConfiguration.SessionDateTime);

				trace.TraceInformation("Performing import operation for '" + sessionConfiguration.MonitoringPlanName + "' monitoring plan.");
				InternalImport(bdm, csm);

				// Flush precedes UpdateSessionDateTime, so the date is stamped only once Flush has
				// returned without error.
				bdm.Flush();

				trace.TraceInformation("Setting SessionDateTime for '" + sessionConfiguration.MonitoringPlanName + "' monitoring plan.");
				bdm.UpdateSessionDateTime(sessionConfiguration.SessionDateTime);

				trace.TraceInformation("Finishing Bulk for '" + sessionConfiguration.MonitoringPlanName + "' monitoring plan.");
				bdm.FinishBulk();

				trace.TraceInformation("The import operation was done for '" + sessionConfiguration.MonitoringPlanName + "' monitoring plan.");
			}
			catch (OperationCanceledException)
			{
				throw;
			}
			catch (Exception exception)
			{
				// If cancellation was requested, this throws OperationCanceledException and skips
				// the log and FinishBulk below.
				cancellationToken.ThrowIfCancellationRequested();
				trace.TraceInformation(string.Format(
					"The import operation for '{0}' monitoring plan was canceled due to next error: '{1}'",
					sessionConfiguration.MonitoringPlanName, exception));
				// bdm is still null when its constructor failed, so FinishBulk runs only on a
				// created manager.
				bdm?.FinishBulk();
				trace.TraceInformation("Finishing Bulk for '" + sessionConfiguration.MonitoringPlanName + "' monitor" +
									   "ing plan.");
				throw;
			}
			finally
			{
				// csm is disposed before bdm; either may be null if construction failed.
				if (csm != null)
				{
					csm.Dispose();
				}
				if (bdm != null)
				{
					bdm.Dispose();
				}
			}
		}

		/// <summary>
		/// Same sequence as InitBulkAndDoUpdate, but initialization uses
		/// InitializeZeroSessionIncrementalReupload, which takes no session date; the date is still
		/// stamped afterwards through UpdateSessionDateTime.
		/// </summary>
		private void InitBulkAndDoReupload()
		{
			BulkDataManager bdm = null;
			ConfSessionManager csm = null;
			try
			{
				bdm = new BulkDataManager(dbConnectionConfig.ConnectionString, sessionConfiguration.MonitoringPlanName
					, sessionConfiguration.MoniroringPlanId, dbConnectionConfig.ImpersonationContextRunner, dbConnectionConfig.ConnectionTimeout, dbConnectionConfig.OperationTimeout
					, dbConnectionConfig.BulkInsertConstraintCheckMode, sessionConfiguration.BulkLimits, sessionConfiguration.ProductCode, bulker, trace
					, cancellationToken, databaseOperator, aclForeignKeys);
				csm = new ConfSessionManager(dbConnectionConfig.ConnectionString, sessionConfiguration.MonitoringPlanName, sessionConfiguration.MoniroringPlanId, dbConnectionConfig.ImpersonationContextRunner,
					dbConnectionConfig.ConnectionTimeout, dbConnectionConfig.OperationTimeout, sessionConfiguration.ProductCode, trace, dbConnectionConfig.DeadlockRetryConfiguration, cancellationToken);

				trace.TraceInformation("Initializing bulk operation for '" + sessionConfiguration.MonitoringPlanName + "' monitoring plan.");
				bdm.InitializeZeroSessionIncrementalReupload();

				trace.TraceInformation("Performing import operation for '" + sessionConfiguration.MonitoringPlanName + "' monitoring plan.");
				InternalImport(bdm, csm);

				bdm.Flush();

				trace.TraceInformation("Setting SessionDateTime for '" + sessionConfiguration.MonitoringPlanName + "' monitoring plan.");
				bdm.UpdateSessionDateTime(sessionConfiguration.SessionDateTime);

				trace.TraceInformation("Finishing Bulk for '" + sessionConfiguration.MonitoringPlanName + "' monitoring plan.");
				bdm.FinishBulk();

				trace.TraceInformation("The import operation has been completed for '" + sessionConfiguration.MonitoringPlanName + "' monitoring plan.");
			}
			catch (OperationCanceledException)
			{
				throw;
			}
			catch (Exception exception)
			{
				cancellationToken.ThrowIfCancellationRequested();
				trace.TraceInformation(string.Format(
					"The import operation for '{0}' monitoring plan was canceled due to next error: '{1}'",
					sessionConfiguration.MonitoringPlanName, exception));
				bdm?.FinishBulk();
				trace.TraceInformation("Finishing Bulk for '" + sessionConfiguration.MonitoringPlanName + "' monitor" +
									   "ing plan.");
				throw;
			}
			finally
			{
				if (csm != null)
				{
					csm.Dispose();
				}
				if (bdm != null)
				{
					bdm.Dispose();
				}
			}
		}

		/// <summary>
		/// Uses a short-lived BulkDataManager, initialized for the session date like the update
		/// pass, and passes importTask.ExistingItemList as an array to DeleteOldItems; the using
		/// block disposes it even on error.
		/// </summary>
		private void DeleteOldSiteCollections()
		{
			using (BulkDataManager bdm = new BulkDataManager(dbConnectionConfig.ConnectionString, sessionConfiguration.MonitoringPlanName
				, sessionConfiguration.MoniroringPlanId
				, dbConnectionConfig.ImpersonationContextRunner, dbConnectionConfig.ConnectionTimeout, dbConnectionConfig.OperationTimeout
				, dbConnectionConfig.BulkInsertConstraintCheckMode, sessionConfiguration.BulkLimits, sessionConfiguration.ProductCode, bulker, trace
				, cancellationToken, databaseOperator, aclForeignKeys))
			{
				bdm.InitializeZeroSessionIncrementalUpdate(sessionConfiguration.SessionDateTime);
				trace.TraceInformation("Initialized import operation for '" + sessionConfiguration.MonitoringPlanName + "' monitoring plan.");
				var deletedSiteCollections = bdm.DeleteOldItems(importTask.ExistingItemList.ToArray());
				trace.TraceInformation("Finished removing old site collections for '" + sessionConfiguration.MonitoringPlanName + "' monitoring plan.");

				// Names are logged only when the returned collection is non-empty; for names A and
				// B the line reads "Deleted site collections: A, B".
				if (deletedSiteCollections.Count > 0)
				{
					trace.TraceInformation("Deleted site collections: " + string.Join(", ", deletedSiteCollections.ToArray()));
				}
			}
		}

		/// <summary>
		/// Returns true when identity values exceed the limit and false otherwise; only
		/// DatabaseIdExceededException maps to true, and any other exception from construction or
		/// initialization propagates to Import.
		/// </summary>
		private bool IfIncrementalApplicable()
		{
			try
			{
				using (BulkDataManager bdm = new BulkDataManager(dbConnectionConfig.ConnectionString, sessionConfiguration.MonitoringPlanName
					, sessionConfiguration.MoniroringPlanId
					, dbConnectionConfig.ImpersonationContextRunner, dbConnectionConfig.ConnectionTimeout, dbConnectionConfig.OperationTimeout
					, dbConnectionConfig.BulkInsertConstraintCheckMode, sessionConfiguration.BulkLimits, sessionConfiguration.ProductCode, bulker, trace
					, cancellationToken, _incrementalConf.MaxDatabaseIdValue, databaseOperator, aclForeignKeys))
				{
					bdm.InitializeZeroSessionIncrementalUpdate(sessionConfiguration.SessionDateTime);

					// Here we check if for this instance of importer DB identity columns is OK.
					// If not exception DatabaseIdExceededException is thrown.
					// This result is used to define if incremental update is applicable.
					return false;
				}
			}
			catch (DatabaseIdExceededException)
			{
				return true;
			}
		}
	}

	/// <summary>
	/// Carries an optional historical session time: null for the latest session, a value for a
	/// historical one.
	/// </summary>
	public class SitSessionImportFailureException : Exception
	{
		private readonly DateTime? _historicalSessionTime;

		/// <summary>
		/// The latest (zero) session failed for all items; it has no session time.
		/// </summary>
		public SitSessionImportFailureException()
			: base(Properties.Resources.ImportLatestAllItemsFailure)
		{
		}

		/// <summary>
		/// The message shows the time converted with ToLocalTime, while HistoricalSessionTime keeps
		/// the value exactly as passed.
		/// </summary>
		public SitSessionImportFailureException(DateTime historicalSession)
			: base(string.Format(Properties.Resources.ImportHistoricalAllItemsFailure,
				historicalSession.ToLocalTime()))
		{
			_historicalSessionTime = historicalSession;
		}

		/// <summary>
		/// Null when built with the parameterless constructor.
		/// </summary>
		public DateTime? HistoricalSessionTime
		{
			get
			{
				return _historicalSessionTime;
			}
		}
	}

}
