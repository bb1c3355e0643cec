/*
 * Adapts the shared database facade to this product: each importer hook refreshes the sensitivity
 * provider, converts the snapshot-holder task so its item names carry the database postfix and its
 * readers are created on demand, and wraps the importer so error events report the names with that
 * postfix removed. The session and database manager hooks build adapters from the container's
 * reporting and database settings. Uploading the AIC session and deleting AIC hosts do nothing
 * here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Logging;
using Ellavan.Common.SitLib.Upload.DataBase;
using Ellavan.Common.SitLib.Upload.Importer;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit.Catalog.SnapshotHolder;
using Ellavan.Spa.Common.Sit.Config;
using Ellavan.Spa.Common.Sit.Database;
using Ellavan.Spa.Common.Sit.Database.Bulk;
using Ellavan.Spa.Common.Sit.Deprecated.Adapter;
// The Deprecated adapter of the same name is visible here too; the configuration class is meant.
using ContainerConfiguration = Ellavan.Spa.Common.Sit.Config.ContainerConfiguration;
using Ellavan.Spa.Common.Sit.Deprecated.Common;
using Ellavan.Spa.Common.Sit.ImpersonationLib;
using Ellavan.Spa.Sit.Properties;
using Ellavan.Spa.Sit.Snapshot.Reader;
using Ellavan.Spa.Sit.Upload.Importer;

namespace Ellavan.Spa.Sit.Database
{
    /// <summary>
    /// Passes false as the base constructor's second argument and keeps the sensitivity provider
    /// for the importer hooks.
    /// </summary>
    internal class DatabaseFacade : Common.Sit.Database.DatabaseFacade
    {
        /// <summary>
        /// Refreshed before each importer is built, so the flag given to that importer is read
        /// fresh per import.
        /// </summary>
        private readonly IRefreshableProvider<bool> isSensitiveProvider;

        public DatabaseFacade(IParameters parameters, ITimeouts timeouts, IRefreshableProvider<bool> isSensitiveProvider)
            : base(parameters, false, timeouts)
        {
            this.isSensitiveProvider = isSensitiveProvider;
        }

        /// <summary>
        /// Empty body: calling it performs no upload.
        /// </summary>
        public override void UploadAicSession()
        {
        }

        /// <summary>
        /// Empty body: the host IDs are ignored.
        /// </summary>
        public override void DeleteAicHosts(IEnumerable<string> aicHostIDs)
        {
        }

        protected override IImport GetFullImporter(ImportSessionConfiguration importSessionConfiguration,
            DbConnectionConfiguration dbConnectionConfiguration, ImportTask<ISnapshotHolder> importTask,
            IBulkInitiator bulkInitiator, CancellationToken cancellationToken)
        {
            // Refresh comes before Get so the current value is used; for a zero session Get is not
            // reached at all.
            isSensitiveProvider.Refresh();
            // IsZeroSession true gives the importer false for sensitivity; IsZeroSession false
            // gives it whatever the provider returns.
            var result = new ImportWithErrorEvent(new FullImport(importSessionConfiguration, dbConnectionConfiguration,
                ConvertImportTask(importTask), bulkInitiator, importSessionConfiguration.IsZeroSession == false ? isSensitiveProvider.Get() : false,
                new TraceLoggerAdapter(LogManager.GetLogger<FullImport>()), cancellationToken));
            return result;
        }

        protected override IImport GetIncrementalImporter(ImportSessionConfiguration importSessionConfiguration,
            IncrementalImportConfiguration incrementalImportConfiguration,
            DbConnectionConfiguration dbConnectionConfiguration,
            ImportTask<ISnapshotHolder> importTask, IBulkInitiator bulkInitiator,
            CancellationToken cancellationToken)
        {
            // Same refresh-then-read order as the full importer, with the same zero-session rule.
            isSensitiveProvider.Refresh();
            var result = new ImportWithErrorEvent(new IncrementalImport(importSessionConfiguration,
                incrementalImportConfiguration,
                dbConnectionConfiguration, ConvertImportTask(importTask), bulkInitiator, importSessionConfiguration.IsZeroSession == false ? isSensitiveProvider.Get() : false,
                new TraceLoggerAdapter(LogManager.GetLogger<IncrementalImport>()), cancellationToken));
            return result;
        }

        protected override IConfSessionManager GetSessionManager(ContainerConfiguration reportSetting,
            CancellationToken cancellationToken, ILog logger, IParameters parameters)
        {
            // Connection string, impersonation runner and bulk initiator all come from the
            // reporting settings, not the database settings.
            var reportingConnectionString = GetConnectionString(reportSetting.ReportingSettings);
            var impersonationContextRunner =
                GetImpersonationContextRunner(reportSetting.ReportingSettings);
            var bulkInitiator = GetBulkInitiator(reportSetting.ReportingSettings);

            // new Guid throws if reportSetting.Id is null or not a GUID string; timeouts come from
            // the database settings, retry count and delay from the zero-session deadlock
            // configuration.
            return new ConfSessionManagerAdapter(
                reportingConnectionString,
                reportSetting.Name,
                new Guid(reportSetting.Id),
                impersonationContextRunner,
                reportSetting.DatabaseSettings.ConnectionTimeout,
                reportSetting.DatabaseSettings.OperationTimeout,
                parameters.ProductInfo.SubProductCode,
                new BulkAdapter(bulkInitiator),
                new TraceLoggerAdapter(logger),
                // The bulk uploader (162) takes its own retry configuration, which also asks whether
                // only the first error is retried; every deadlock is.
                new Ellavan.Common.SitLib.Upload.DeadlockRetryConfiguration(reportSetting.DatabaseSettings.DeadLockRetrySettings.ZeroSessionConfiguration.Count,
                    reportSetting.DatabaseSettings.DeadLockRetrySettings.ZeroSessionConfiguration.Delay, false),
                cancellationToken);
             
        }

        protected override IConfDbManager GetDbManager(ContainerConfiguration reportSetting,
            CancellationToken cancellationToken, DeadlockPriorityLevel deadlockPriorityLevel, ILog logger, IParameters parameters)
        {
            // The runner comes straight from the parameters' impersonation runner, using the
            // reporting settings' Windows-authentication flag, user name and password.
            Action<Action> runner = parameters.ImpersonationContextRunner.GetImpersonationContextRunner(
                                            reportSetting.ReportingSettings.WindowsAuthentication,
                                            reportSetting.ReportingSettings.UserName,
                                            reportSetting.ReportingSettings.Password);

            // The deadlock priority is the enum's integer value, set after construction through
            // the initializer.
            return new ConfDbManagerAdapter(GetConnectionString(reportSetting.ReportingSettings),
                runner,
                reportSetting.DatabaseSettings.ConnectionTimeout,
                reportSetting.DatabaseSettings.OperationTimeout,
                new TraceLoggerAdapter(logger),
                cancellationToken) {DeadlockPriority = (int) deadlockPriorityLevel};
        }

        /// <summary>
        /// Builds a new task rather than changing the given one; both import keys and existing
        /// items get the database postfix.
        /// </summary>
        private ImportTask<ICreationPolicy<ISnapshotReader>> ConvertImportTask(ImportTask<ISnapshotHolder> importTask)
        {
            var result = new ImportTask<ICreationPolicy<ISnapshotReader>>();
            result.ImportList.AddRange(ConvertImportList(importTask.ImportList));
            importTask.ExistingItemList.ForEach(item =>
            {
                result.ExistingItemList.Add(ConvertToDatabaseItemValue(item));
            });
            return result;
        }

        private IDictionary<string, ICreationPolicy<ISnapshotReader>> ConvertImportList(IDictionary<string, ISnapshotHolder> importList)
        {
            // The source keys are unique and all get the same suffix, so ToDictionary meets no
            // duplicates; a delegate is passed instead of a reader, so GetReader runs only when
            // the policy calls it.
            return importList.ToDictionary(item => ConvertToDatabaseItemValue(item.Key),
                                           item =>
                                               CreationPolicyFactory.Create(()=> item.Value.GetReader<ISnapshotReader>()));
        }


        /// <summary>
        /// Inverse of ConvertToArchiveItemValue: a name "X" becomes "X" followed by the postfix.
        /// </summary>
        private static string ConvertToDatabaseItemValue(string itemValueName)
        {
            return itemValueName + Resources.ItemValueDatabasePostfix;
        }

        private static string ConvertToArchiveItemValue(string itemValueName)
        {
            if (itemValueName == null)
            {
                throw new ArgumentNullException("itemValueName");
            }
            if (itemValueName == String.Empty)
            {
                throw new ArgumentException("itemValueName cannot be empty", "itemValueName");
            }
            // Finds the first occurrence of the postfix, so a name that contains it earlier is cut
            // at that earlier point.
            var resIndex = itemValueName.IndexOf(Resources.ItemValueDatabasePostfix);
            if (resIndex < 0)
            {
                throw new ArgumentException("Wrong database item value name. Cannot find " +
                             Resources.ItemValueDatabasePostfix +
                             " in item value name '" + itemValueName + "'", "itemValueName");
            }
            // Keeps everything before the postfix: "X" plus the postfix gives back "X", and any
            // text after the postfix is dropped.
            return itemValueName.Substring(0, resIndex);
        }

        /// <summary>
        /// Decorator that forwards Import unchanged and rewrites item names in error events from
        /// database form back to archive form.
        /// </summary>
        class ImportWithErrorEvent : IImport
        {
            private readonly IImport importer;
            private event ImportErrorEventHandler importErrorEvent;
            public ImportWithErrorEvent(IImport importer)
            {
                this.importer = importer;
                // Subscribes once in the constructor, so the inner importer holds a reference to
                // this wrapper for as long as it lives.
                importer.ImportErrorEvent +=
                    (sender, databaseItemValueName, severity, ex) =>
                        {
                            // Copying to a local means a handler removed between the null check
                            // and the call cannot cause a null invocation.
                            var se = importErrorEvent;
                            if (se == null)
                                return;
                            // The conversion throws for a null or empty name, or one without the
                            // postfix, and that exception goes to whatever raised the inner event.
                            se(sender,
                               ConvertToArchiveItemValue(databaseItemValueName),
                               severity,
                               ex);
                        };
            }


            /// <summary>
            /// Explicit accessors keep subscribers in the private field that the inner handler
            /// reads.
            /// </summary>
            public event ImportErrorEventHandler ImportErrorEvent
            {
                add { importErrorEvent += value; }
                remove { importErrorEvent -= value; }
            }

            public void Import()
            {
                // Delegates directly; the wrapper adds only the event name translation.
                importer.Import();
            }
        }


    }
}
