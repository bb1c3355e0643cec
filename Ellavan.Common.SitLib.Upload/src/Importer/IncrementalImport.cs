/*
 * Runs an incremental import as up to four database passes, each with its own BulkDataManager
 * built from isc, dbc and afki settings. The first pass initializes the zero session and passes
 * the task's existing item list to DeleteOldItems. The second only initializes with the configured
 * maximum id and turns DatabaseIdExceededException into a flag. The third imports all data through
 * the inherited InternalImport, and the fourth, run only when the flag is set, repeats that after
 * InitializeZeroSessionIncrementalReupload. Cancellation exceptions pass through unchanged in
 * every pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Common.SitLib.Upload.DataBase;
using Ellavan.Common.SitLib.Utils;

namespace Ellavan.Common.SitLib.Upload.Importer
{
    public abstract class IncrementalImport<TSnapshot> : CommonImport<TSnapshot>
    {
        /// <summary>
        /// Only MaxDatabaseIdValue is read from it: as the probe's id limit, and in the warning
        /// when that limit is exceeded.
        /// </summary>
        private readonly IncrementalImportConfiguration _iic;

        /// <summary>
        /// All arguments except iic go to CommonImport; the fields isc, dbc, it, bulker, trace,
        /// afki and cancellationToken used below are not declared here.
        /// </summary>
        public IncrementalImport(ImportSessionConfiguration isc, IncrementalImportConfiguration iic, DbConnectionConfiguration dbc, ImportTask<TSnapshot> it, IBulkInitiator bulker, IItemSnapshotImport<TSnapshot> itemImporter, AclForeignKeyInfo afki, ITraceLogger trace, ICancellationToken cancellationToken) : base(isc, dbc, it, bulker, itemImporter, afki, trace, cancellationToken)
        {
            _iic = iic;
        }
        
        public override void Import()
        {
            try
            {
                // Runs before the probe, so old items are dropped even when the id limit later
                // turns out to be exceeded.
                InternalImportWithExplicitId();
                // The probe only constructs a manager and initializes it; its result decides both
                // the warning and whether the fourth pass runs.
                bool maxIdExceeded = ImportWithMaxDatabaseIdGrowth();
                if (maxIdExceeded)
                    trace.TraceWarning(string.Format(Properties.Resources.MaxIdExceededAgainImportWithMaxId, _iic.MaxDatabaseIdValue));
                // The third pass always runs, even when the limit was exceeded; in that case the
                // growth pass then imports the data a second time.
                InternalImportWithMaxDatabaseIdIncrementReset();
                if (maxIdExceeded)
                    InternalImportWithMaxDatabaseIdGrowth();
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception)
            {
                // For any other failure the token gets the first chance to throw, so a failure
                // during a requested cancellation can surface as cancellation; otherwise the
                // original exception is rethrown.
                cancellationToken.ThrowIfCancellationRequested();
                throw;
            }
        }

        /// <summary>
        /// Third pass: initializes for an incremental update at the session date, imports every
        /// item, then calls Flush, UpdateSessionDateTime and EndBulk in that order.
        /// </summary>
        private void InternalImportWithMaxDatabaseIdIncrementReset()
        {
            // Declared outside the try and left null until constructed, so the catch and finally
            // use ?. to skip a manager whose constructor threw.
            BulkDataManager dm = null;
            ConfSessionManager csm = null;

            try
            {
                dm = new BulkDataManager(dbc.ConnectionString, isc.MonitoringPlanName, isc.MoniroringPlanId, dbc.ImpersonationContextRunner, dbc.ConnectionTimeout, dbc.OperationTimeout, dbc.BulkInsertConstraintCheckMode,
                    isc.BulkLimits, isc.ProductCode, bulker, trace, cancellationToken, ImportIdSourceType, ImportIdNextValue, afki);

                // Created only to hand to InternalImport; this method calls nothing on it except
                // Dispose.
                csm = new ConfSessionManager(dbc.ConnectionString, isc.MonitoringPlanName, isc.MoniroringPlanId, dbc.ImpersonationContextRunner, dbc.ConnectionTimeout, dbc.OperationTimeout, isc.ProductCode,
                    trace, dbc.DeadlockRetryConfiguration, cancellationToken, ImportIdSourceType);

                trace.TraceInformation(Properties.Resources.InitializingDatabaseCollection1Message + isc.MonitoringPlanName + Properties.Resources.InitializingDatabaseCollection2Message);
                dm.InitializeZeroSessionIncrementalUpdate(isc.SessionDateTime);

                trace.TraceInformation(Properties.Resources.ParsingCollectedDataMessage1 + isc.MonitoringPlanName + Properties.Resources.ParsingCollectedDataMessage2);
                InternalImport(dm, csm);

                // A failure in Flush skips UpdateSessionDateTime and the normal EndBulk, and goes
                // to the catch instead.
                dm.Flush();
                trace.TraceInformation(Properties.Resources.FinalizingDatabaseCollection1Message + isc.MonitoringPlanName + Properties.Resources.FinalizingDatabaseCollection2Message);

                dm.UpdateSessionDateTime(isc.SessionDateTime);
                trace.TraceInformation(Properties.Resources.ClosingDatabaseCollection1Message + isc.MonitoringPlanName + Properties.Resources.ClosingDatabaseCollection2Message);
                dm.EndBulk();
                trace.TraceInformation(Properties.Resources.DatabaseCollectionSavedMessage + isc.MonitoringPlanName + Properties.Resources.ClosingDatabaseCollection2Message);
                return;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                cancellationToken.ThrowIfCancellationRequested();
                trace.TraceInformation(string.Format(Properties.Resources.DatabaseCollectionFinalizingExceptionMessage, isc.MonitoringPlanName, ex));
                // EndBulk also runs on failure before the rethrow; dm is still null here if its
                // constructor threw.
                dm?.EndBulk();
                trace.TraceInformation(Properties.Resources.ClosingDatabaseCollection1Message + isc.MonitoringPlanName + Properties.Resources.ClosingDatabaseCollection2Message);
                throw;
            }
            finally
            {
                csm?.Dispose();
                dm?.Dispose();
            }
        }

        /// <summary>
        /// Fourth pass, run only after the probe reported an exceeded id: same sequence as the
        /// third pass, but initialized with InitializeZeroSessionIncrementalReupload and logging
        /// the database-id-increase success message.
        /// </summary>
        private void InternalImportWithMaxDatabaseIdGrowth()
        {
            BulkDataManager dm = null;
            ConfSessionManager csm = null;

            try
            {
                dm = new BulkDataManager(dbc.ConnectionString, isc.MonitoringPlanName, isc.MoniroringPlanId, dbc.ImpersonationContextRunner, dbc.ConnectionTimeout, dbc.OperationTimeout, dbc.BulkInsertConstraintCheckMode,
                    isc.BulkLimits, isc.ProductCode, bulker, trace, cancellationToken, ImportIdSourceType, ImportIdNextValue, afki);

                csm = new ConfSessionManager(dbc.ConnectionString, isc.MonitoringPlanName, isc.MoniroringPlanId, dbc.ImpersonationContextRunner, dbc.ConnectionTimeout, dbc.OperationTimeout, isc.ProductCode,
                    trace, dbc.DeadlockRetryConfiguration, cancellationToken, ImportIdSourceType);

                trace.TraceInformation(Properties.Resources.InitializingDatabaseCollection1Message + isc.MonitoringPlanName + Properties.Resources.InitializingDatabaseCollection2Message);
                dm.InitializeZeroSessionIncrementalReupload();

                trace.TraceInformation(Properties.Resources.ParsingCollectedDataMessage1 + isc.MonitoringPlanName + Properties.Resources.ParsingCollectedDataMessage2);
                InternalImport(dm, csm);

                dm.Flush();
                trace.TraceInformation(Properties.Resources.FinalizingDatabaseCollection1Message + isc.MonitoringPlanName + Properties.Resources.FinalizingDatabaseCollection2Message);

                dm.UpdateSessionDateTime(isc.SessionDateTime);
                trace.TraceInformation(Properties.Resources.ClosingDatabaseCollection1Message + isc.MonitoringPlanName + Properties.Resources.ClosingDatabaseCollection2Message);
                dm.EndBulk();
                trace.TraceInformation(Properties.Resources.DatabaseCollectionSavedWithDatabaseIdIncreaseMessage + isc.MonitoringPlanName + Properties.Resources.ClosingDatabaseCollection2Message);
                return;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                cancellationToken.ThrowIfCancellationRequested();
                trace.TraceInformation(string.Format(Properties.Resources.DatabaseCollectionFinalizingExceptionMessage, isc.MonitoringPlanName, ex));
                dm?.EndBulk();
                trace.TraceInformation(Properties.Resources.ClosingDatabaseCollection1Message + isc.MonitoringPlanName + Properties.Resources.ClosingDatabaseCollection2Message);
                throw;
            }
            finally
            {
                csm?.Dispose();
                dm?.Dispose();
            }
        }

        /// <summary>
        /// First pass: initializes the zero session, then drops items through DeleteOldItems; the
        /// using block disposes the manager, and exceptions propagate without EndBulk.
        /// </summary>
        private void InternalImportWithExplicitId()
        {
            using (BulkDataManager dm = new BulkDataManager(dbc.ConnectionString, isc.MonitoringPlanName, isc.MoniroringPlanId, dbc.ImpersonationContextRunner, dbc.ConnectionTimeout, dbc.OperationTimeout,
                dbc.BulkInsertConstraintCheckMode, isc.BulkLimits, isc.ProductCode, bulker, trace, cancellationToken, ImportIdSourceType, ImportIdNextValue, afki))
            {
                dm.InitializeZeroSessionIncrementalUpdate(isc.SessionDateTime);
                trace.TraceInformation(Properties.Resources.InitializingDatabaseCollection1Message + isc.MonitoringPlanName + Properties.Resources.InitializingDatabaseCollection2Message);
                // The returned names are logged only when at least one item was dropped.
                ICollection<string> droppedItems = dm.DeleteOldItems(it.ExistingItemList.ToArray());
                trace.TraceInformation(Properties.Resources.DatabaseCollectionClosingOldItemsDroppedMessage1 + isc.MonitoringPlanName + Properties.Resources.DatabaseCollectionClosingOldItemsDroppedMessage2);
                if (droppedItems.Count != 0)
                    trace.TraceInformation(Properties.Resources.DatabaseCollectionClosingDroppedItemsMessage + string.Join(", ", droppedItems.ToArray()));
            }
        }

        /// <summary>
        /// Probe pass: returns true only when constructing or initializing the limited manager
        /// throws DatabaseIdExceededException; any other exception propagates to Import.
        /// </summary>
        private bool ImportWithMaxDatabaseIdGrowth()
        {
            try
            {
                // This constructor overload adds _iic.MaxDatabaseIdValue before the id source
                // arguments; the other passes use the overload without it.
                using (BulkDataManager dm = new BulkDataManager(dbc.ConnectionString, isc.MonitoringPlanName, isc.MoniroringPlanId, dbc.ImpersonationContextRunner, dbc.ConnectionTimeout, dbc.OperationTimeout, dbc.BulkInsertConstraintCheckMode,
                    isc.BulkLimits, isc.ProductCode, bulker, trace, cancellationToken, _iic.MaxDatabaseIdValue, ImportIdSourceType, ImportIdNextValue, afki))
                {
                    dm.InitializeZeroSessionIncrementalUpdate(isc.SessionDateTime);
                }
            }
            catch (DatabaseIdExceededException)
            {
                return true;
            }
            return false;
        }
    }
}
