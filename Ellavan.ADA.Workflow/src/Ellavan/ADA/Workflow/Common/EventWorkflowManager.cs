/*
 * Builds the workflow for one event collection run over an Active Directory scope. Work items run
 * in the order added: a prepare step that only starts a background watchdog, then event
 * collection, placed inside AutoAuditWorkItem when auto-audit is on. Admin Audit Log collection
 * follows when it is enabled and the account check passes, and status and service records
 * retention items follow when an error file name is given. The watchdog and the collector share
 * auditTasksCancellationToken, which the watchdog cancels once the configured timeout passes.
 * Failures while building the workflow or collecting cancel the optional finishingToken before
 * rethrowing.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Audit;
using Ellavan.ADA.Common.EventCollector;
using Ellavan.ADA.Common.Exchange2010.DataCollection;
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Common.Registry;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Resources;
using Ellavan.ADA.Common.Settings;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Services;
using Ellavan.Common.Services.Threading;
using CancellationTokenSource = Ellavan.Common.Services.Threading.CancellationTokenSource;

namespace Ellavan.ADA.Workflow.Common
{
    public class EventWorkflowManager
    {
        private readonly ActiveDirectoryCommonSettings settings;
        private readonly ILogger logger;
        private readonly DcOptionsContainer options;
        private readonly bool withAutoAudit;
        private readonly CancellationTokenSource finishingToken;
        private readonly ICancellationTokenSource auditTasksCancellationToken;
        private readonly bool asyncRun;

        private readonly string errorFileName;
        private readonly Repository repository;

        // 015's Exchange snapshot work item collects the events once, in this process, without
        // auto-audit.
        public EventWorkflowManager(ActiveDirectoryCommonSettings configuration, DcOptionsContainer options, ILogger logger)
            : this(configuration, options, logger, false, false)
        {
        }

        public EventWorkflowManager(
            ActiveDirectoryCommonSettings configuration, 
            DcOptionsContainer options, 
            ILogger logger,
            bool withAutoAudit, 
            bool asyncRun, 
            CancellationTokenSource finishingToken = null,
            string errorFileName = null)
        {
            settings = configuration;
            this.options = options;
            this.logger = logger;
            this.withAutoAudit = withAutoAudit;
            this.asyncRun = asyncRun;
            this.finishingToken = finishingToken;
            this.errorFileName = errorFileName;

            // The repository is used only for its service records directory, which is handed to
            // the retention work item.
            repository = RepositoryFactory.CreateStaRepository(
                                    configuration.CommonSettings.AuditArchive,
                                    configuration.ScopeSettings);
            // Created per manager and cancelled only by the watchdog in PrepareAuditInternal; it
            // reaches the collector alongside finishingToken.
            auditTasksCancellationToken = new CancellationTokenSource();
        }

        public IWorkflow CreateWorkflow()
        {
            var workflow = new Ellavan.Auditing.Workflow.Workflow(true);
            try
            {
                // Added first so the watchdog thread is already running when collection starts;
                // PrepareAudit returns right after starting it.
                workflow.AddWorkItem(WrapPrepareAudit());
                var workItem = withAutoAudit ? new AutoAuditWorkItem(settings.TaskInfo, logger, WrapCollectEvents()) : WrapCollectEvents();
                workflow.AddWorkItem(workItem);
                // When CollectAAL is on, the AAL item is added only if
                // AccountHelper.IsServiceAccountCred returns false for the scope credentials;
                // otherwise only a trace message is written.
                if (options.CollectOptions.CollectAAL)
                {
                    if (IsExchangeRunAsServiceAccount(settings.ScopeSettings.AccountInfo))
                    {
                        workflow.AddWorkItem(WrapCollectAAL());
                    }
                    else
                    {
                        Trace.TraceInformation(@"Collection of Admin Audit Logs is not possible because the Exchange server is not assigned to service account");
                    }
                }

                // append service file creation work item
                if (!string.IsNullOrEmpty(errorFileName))
                {
                    // logger must also implement ILoggerReader, or this cast throws
                    // InvalidCastException.
                    IWorkItem serviceStatusWorkItem = StatusActionFactory.CreateStatusWorkItem((ILoggerReader)logger, errorFileName, settings.ScopeSettings.Name, ChangeProviderType.EventCollector, null, true);
                    workflow.AddWorkItem(serviceStatusWorkItem);
                    IWorkItem serviceRecordsRetentionWorkItem = ServiceRecordsRetentionFactory.CreateWorkItem(
                        settings, repository.ServiceRecordsDirectory, UntranslatableRes.ServiceRecordsFileEventCollector);
                    workflow.AddWorkItem(serviceRecordsRetentionWorkItem);
                }
            }
            catch
            {
                // A failure while adding items cancels the finishing token, when one was given,
                // before the exception propagates.
                if (finishingToken != null)
                    finishingToken.Cancel();
                throw;
            }
            return workflow;
        }

        private bool IsExchangeRunAsServiceAccount(AccountInfo accountInfo)
        {
            return !AccountHelper.IsServiceAccountCred(accountInfo.UserName, accountInfo.Password);
        }

        private IWorkItem WrapCollectEvents()
        {
            var item = new ActionWorkItem(CollectLogs, null);
            return item;
        }

        private IWorkItem WrapCollectAAL()
        {
            var item = new ActionWorkItem(CollectAAL, null);
            return item;
        }
        
        private IWorkItem WrapPrepareAudit()
        {
            var item = new ActionWorkItem(PrepareAudit, null);
            return item;
        }

        private void CollectLogs()
        {
            string errorMessage;
            ChangeProviderType errorSource = ChangeProviderType.EventCollector;
            try
            {
                // With auto-audit off, the audit level settings are checked first; a problem is
                // logged as an Error record, but collection still goes ahead.
                if (!options.CollectOptions.AutoAudit)
                {
                    errorMessage = AD_Audit_Functions.VerifyAuditLevelSettings(settings.ScopeSettings.Name);
                    if (!string.IsNullOrEmpty(errorMessage))
                    {
                        logger.LogRecord(new ServiceRecord(errorMessage, settings.ScopeSettings.Name, Status.Error, errorSource.ToString()));
                    }
                }

                string staPath = RepositoryHelper.ConstructStaPath(settings.CommonSettings.AuditArchive);

                var collector = new EventLogCollector(
                    settings.ScopeSettings.Id,
                    settings.ScopeSettings.Name,
                    settings.ScopeSettings.AccountInfo,
                    staPath,
                    options, logger, auditTasksCancellationToken, finishingToken);

                // In async mode the work item returns once collection has started; otherwise it
                // blocks on Wait until the collector finishes.
                collector.StartCollectEvents();

                if (!asyncRun) collector.Wait();
            }
            catch
            {
                // As in CreateWorkflow, any failure cancels finishingToken, if set, before
                // rethrowing.
                if (finishingToken != null)
                    finishingToken.Cancel();
                throw;
            }
        }

        private void CollectAAL()
        {
            var taskName = @" AAL Collecting";

            // Runs the collector through SynchronizationHelper.SynchronousRun under the thread
            // name "Thread for AAL Collecting"; the leading space in taskName supplies the gap.
            SynchronizationHelper.SynchronousRun(() =>
            {
                // A registry value of exactly 1 selects AdminAuditLogCollectorV1; any other value,
                // including 0, uses AdminAuditLogCollector.
                if (Singleton<RegistryKeysManager>.Instance.ADChangeReporterKeys.AALCollectionVersion == 1)
                {
                    var collectAdminAuditLog = new AdminAuditLogCollectorV1(settings.TaskInfo, logger);
                    collectAdminAuditLog.CollectEvents();
                }
                else
                {
                    var collectAdminAuditLog = new AdminAuditLogCollector(settings.TaskInfo, logger);
                    collectAdminAuditLog.CollectEvents();
                }

            }, @"Thread for" + taskName, false);
        }

        private void PrepareAudit()
        {
            // As a background thread, the watchdog does not keep the process alive, and the work
            // item itself returns at once.
            new Thread(PrepareAuditInternal) { IsBackground = true }.Start();
        }

        private void PrepareAuditInternal()
        {
            // The start time is fixed once, so re-reading the settings below can change the limit
            // but not when the wait began.
            var start = DateTime.UtcNow;
            while (true)
            {
                // Settings are re-read on every pass, so a timeout changed between checks takes
                // effect at the next check.
                var manager = new EventCollectorSettingsManager(settings.CommonSettings.AuditArchive.ShortTermArchivePath,
                    settings.ScopeSettings.Name);
                var collectSettings = manager.GetSettings();
                // Timeouts are in seconds; CollectOnce picks CollectTimeout, otherwise
                // FastCollectTimeout is used.
                var interval = options.CollectOptions.CollectOnce
                    ? collectSettings.CollectTimeout : collectSettings.FastCollectTimeout;
                // Example: with an interval of 600, the first check that finds more than 600 s
                // elapsed cancels the audit tasks, so cancellation can lag the limit by up to
                // about a minute. The loop keeps polling until then, even if collection has
                // already finished.
                if (start.Add(TimeSpan.FromSeconds(interval)) < DateTime.UtcNow)
                {
                    Trace.TraceInformation("The Audit tasks will be cancelled because the wait timeout is exceeded. Waiting period is {0} sec.", interval);
                    if (auditTasksCancellationToken != null) 
                        auditTasksCancellationToken.Cancel();
                    return;
                }

                // Sleeps 60,000 ms, one minute, between checks.
                Thread.Sleep(1 * 60 * 1000);
            }
        }
    }
}
