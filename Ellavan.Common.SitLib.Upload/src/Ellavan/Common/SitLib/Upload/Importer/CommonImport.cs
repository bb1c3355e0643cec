using System;
using Ellavan.Common.SitLib.Upload.DataBase;
using Ellavan.Common.SitLib.Utils;

namespace Ellavan.Common.SitLib.Upload.Importer
{
    /// <summary>
    /// Common import class for farm and site collection import
    /// It has implementation of IImport interface and requires implementation of TSnapshot itemImporter and TSnapshot additional parameters (importList)
    /// </summary>
    /// <typeparam name="TSnapshot"></typeparam>
    public abstract class CommonImport<TSnapshot> : IImport
    {
        private ImportErrorEventHandler importErrorEvent;
        protected ImportTask<TSnapshot> importTask;
        protected ImportSessionConfiguration sessionConfiguration;
        protected DbConnectionConfiguration dbConnectionConfig;
        protected readonly ITraceLogger trace;
        protected readonly ICancellationToken cancellationToken;
        protected IBulkInitiator bulker;
        private protected IValueSupplier<IDatabaseOperator> databaseOperator;
        protected IItemSnapshotImport<TSnapshot> itemImporter;
        protected AclForeignKeyInfo aclForeignKeys;

        /// <summary>
        /// Other arguments are stored unchecked; only cancellationToken is rejected when null.
        /// </summary>
        public CommonImport(
            ImportSessionConfiguration isc,
            DbConnectionConfiguration dbc,
            ImportTask<TSnapshot> it,
            IBulkInitiator bulker,
            IItemSnapshotImport<TSnapshot> itemImporter,
            AclForeignKeyInfo afki,
            ITraceLogger trace,
            ICancellationToken cancellationToken)
        {
            this.sessionConfiguration = isc;
            this.dbConnectionConfig = dbc;
            this.bulker = bulker;
            this.importTask = it;
            this.itemImporter = itemImporter;
            this.aclForeignKeys = afki;
            this.trace = trace;
            if (cancellationToken == null)
            {
                throw new ArgumentNullException(@"cancellationToken", string.Empty);
            }
            this.cancellationToken = cancellationToken;

            // Database calls made through databaseOperator are retried on deadlock as set in the
            // connection configuration.
            var dr = new RetryPolicy(dbc.DeadlockRetryConfiguration, trace);
            this.databaseOperator = new RetryingDatabaseOperatorFactory(SQLProvider.sProvider,
                dbc.ConnectionString,
                dbc.ConnectionTimeout,
                dbc.OperationTimeout,
                dr,
                cancellationToken);
        }

        /// <summary>
        /// Occurs when an item import error is registered.
        /// </summary>
        public event ImportErrorEventHandler ImportErrorEvent
        {
            add
            {
                this.importErrorEvent += value;
            }
            remove
            {
                this.importErrorEvent -= value;
            }
        }

        /// <summary>
        /// Raises the ImportError event.
        /// </summary>
        /// <param name="severity">The severity of the import error.</param>
        /// <param name="ex">The exception thrown. </param>
        protected virtual void RaiseImportErrorEvent(string mpItemName, SeverityLevel severity, Exception ex)
        {
            // Raised directly without copying the delegate, so this is meant for single-threaded
            // subscribe and raise.
            if (importErrorEvent != null)
            {
                importErrorEvent(this, mpItemName, severity, ex);
            }
        }

        /// <summary>
        /// Implements of functionality to show an import error.
        /// </summary>
        protected abstract void OnFarmImportErrors(object sender, string mpItemName, SeverityLevel severity, Exception ex);

        /// <summary>
        /// Imports each item of the import list.
        /// </summary>
        /// <param name="bdm">Bulk data manager.</param>
        /// <param name="csm">Configuration session manager.</param>
        protected virtual void InternalImport(BulkDataManager bdm, ConfSessionManager csm)
        {
            int importedCount = 0;
            // Each item fails on its own: its error is logged and reported, and the loop goes on
            // with the next item.
            foreach(var itemToImport in this.importTask.ImportList)
            {
                this.ThrowIfCancelled();
                try
                {
                    trace.TraceInformation(@"Importing "+itemToImport.Key+" for monitoring plan: "+this.sessionConfiguration.MonitoringPlanName);
                    this.itemImporter.Import(itemToImport.Key, bdm, itemToImport.Value, this.OnFarmImportErrors);
                    trace.TraceInformation(@"Importing " + itemToImport.Key + " has been completed for monitoring plan: " + this.sessionConfiguration.MonitoringPlanName);
                    ++importedCount;
                }
                catch (Exception ex)
                {
                    // A failure caused by cancellation is rethrown here rather than being reported
                    // as an item error.
                    this.cancellationToken.ThrowIfCancellationRequested();
                    this.trace.TraceError(string.Format(@"Importing {0} has failed for monitoring plan: {1} by cause of {2}", itemToImport.Key, this.sessionConfiguration.MonitoringPlanName, ex.ToString()));
                    this.RaiseImportErrorEvent(itemToImport.Key, SeverityLevel.Error, ex);
                }
            }
            // Only fails the session when every item failed; an empty import list passes without
            // error.
            if(importedCount == 0 && this.importTask.ImportList.Count > 0)
            {
                // A zero session carries no session date, so the exception is built without one.
                if (this.sessionConfiguration.IsZeroSession) throw new SitSessionImportFailureException();
                else throw new SitSessionImportFailureException(this.sessionConfiguration.SessionDateTime);
            }
        }

        /// <summary>
        /// Starts the import.
        /// </summary>
        public abstract void Import();

        /// <summary>
        /// Throws an OperationCanceled exception if the cancelation flag is set.
        /// </summary>
        protected void ThrowIfCancelled()
        {
            this.cancellationToken.ThrowIfCancellationRequested();
        }

    }
}
