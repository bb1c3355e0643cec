/*
 * Runs one state-in-time collection pass for one scope of a container and reports the outcome
 * through an optional status client tied to an error file path. Execute loads the Exchange Online
 * and NOMBA settings, which are cached in fields, and saves the collector settings. It then takes
 * a per-scope single-instance lock, checks the license, and builds synchronized executors for
 * mailbox enumeration and, when enabled, mailbox permissions. After a bounded wait, the executors
 * run one by one with their errors collected, service-log errors are added, and an Ok or Warning
 * status is sent. Every executor created is left in the finally block.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.AuditCoreHelpers.LicenseHelper;
using Ellavan.Auditing.Services.EllaVanEventLog;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.O365.ExchangeAuditServices.Audit;
using Ellavan.O365.ExchangeOnline;
using Ellavan.O365.ExchangeOnline.ConfigurationServerHelpers;
using Ellavan.O365.ExchangeOnline.StateInTime;
using Ellavan.O365.ExchangeOnlineResources;
using Ellavan.O365.ExchangeReportingLibrary.Helpers;
using Ellavan.O365.MailboxAudit;
using Ellavan.O365.MailboxAudit.ConfigurationServerHelpers;
using Ellavan.Common.Services.IO;
using Ellavan.Common.Services.Threading;
using Ellavan.O365.CloudServices.DataCollectionSettings;

namespace Ellavan.O365.ExchangeReportingLibrary
{
    public class StateInTimeWorkflowExecutor : IExecutionManager
    {
        private ExchangeOnlineSettings exchangeOnlineSettings;
        private NombaOnlineSettings nombaOnlineSettings;
        private CommonContainerConfiguration commonContainerConfiguration;
        private ICollectorEventLogger eventLogger;
        /// <summary>
        /// Stays null when errorFilePath is null or empty. Every use below checks for null, so the
        /// status is then simply not reported.
        /// </summary>
        private readonly IpcWorkflowResultStatusClient statusClient;
        private readonly Guid scopeGuid;
        private readonly Guid containerGuid;
        private readonly ExecutionMode mode;

        public StateInTimeWorkflowExecutor(Guid containerGuid, Guid scopeGuid, string errorFilePath, ExecutionMode mode)
        {
            if (!string.IsNullOrEmpty(errorFilePath))
            {
                this.statusClient = new IpcWorkflowResultStatusClient(errorFilePath);
            }

            this.scopeGuid = scopeGuid;
            this.containerGuid = containerGuid;
            this.mode = mode;
        }

        /// <summary>
        /// Fetches the settings on the first call and returns the cached object afterwards. A null
        /// result is not cached, so the next call fetches again.
        /// </summary>
        private ExchangeOnlineSettings GetExchangeOnlineSettings()
        {
            if (this.exchangeOnlineSettings == null)
            {
                Trace.TraceInformation("Retrieve Exchange Online configuration {0}...", this.scopeGuid.ToString("N"));
                var provider = new ExchangeOnlineConfigurationProvider(this.containerGuid, this.scopeGuid);
                this.exchangeOnlineSettings = provider.GetConfiguration();
            }

            return this.exchangeOnlineSettings;
        }

        private NombaOnlineSettings GetNombaOnlineSettings()
        {
            if (this.nombaOnlineSettings == null)
            {
                Trace.TraceInformation("Retrieve NOMBA Online configuration {0}...", this.scopeGuid.ToString("N"));
                var provider = new NombaOnlineConfigurationProvider(this.containerGuid, this.scopeGuid);
                this.nombaOnlineSettings = provider.GetConfiguration();
            }

            return this.nombaOnlineSettings;
        }

        /// <summary>
        /// Reads the exchangeOnlineSettings field directly, not its getter.
        /// GetExchangeOnlineSettings must therefore have run first.
        /// </summary>
        private CommonContainerConfiguration GetCommonContainerConfiguration()
        {
            if (this.commonContainerConfiguration == null)
            {
                var configurationProvider = new CommonContainerConfigurationProvider(this.containerGuid, this.exchangeOnlineSettings.AuditSystemSettings.Id);
                this.commonContainerConfiguration = configurationProvider.GetConfiguration();
            }

            return this.commonContainerConfiguration;
        }

        private ICollectorEventLogger GetEventLogger()
        {
            // Created lazily on the first call and reused afterwards. Its container name comes
            // from the Exchange Online settings, which may trigger a fetch.
            return this.eventLogger ?? (this.eventLogger = new CollectorEventLogger(this.GetExchangeOnlineSettings().AuditSystemSettings.ContainerName, CollectorResources.EventSource, SystemRecordFilter.FilterMessageText, SystemHealthEventFilter.FilterOnlyStart));
        }

        private void LogError(Exception ex)
        {
            // Uses the exchangeOnlineSettings field directly. This is valid because Execute calls
            // it only after the settings loaded at the start of Execute succeeded.
            this.GetEventLogger().LogRecord(new ServiceRecord(ex.Message, this.exchangeOnlineSettings.ScopeSettings.Name, Status.Error, CollectorResources.EventSource));
        }

        /// <summary>
        /// Only configuration failures escape this method. Later failures are caught, logged and
        /// reported as Warning.
        /// </summary>
        public void Execute()
        {
            ExchangeOnlineSettings exchangeOnlineSettings;
            Ellavan.Common.Services.Threading.SingleInstance singleInstance;
            try
            {
                exchangeOnlineSettings = this.GetExchangeOnlineSettings();
                // The return value is discarded. The call only fills the nombaOnlineSettings
                // field, which later code reads directly.
                this.GetNombaOnlineSettings();
            }
            catch (Exception ex)
            {
                Trace.TraceError("Failed to read settings from configuration server; message: {0}", ex);
                IpcWorkflowResultStatusClient eventLoggerClient = this.statusClient;
                if (eventLoggerClient != null)
                {
                    eventLoggerClient.SetStatus(WorkflowComponentStatus.Warning, string.Format(CollectorResources.FailedToGetConfiguration, ex));
                }

                // Rethrows after reporting a Warning, so the caller sees configuration failures.
                // Failures in the block below are not rethrown.
                throw;
            }

            // The saved collector settings decide the connection count and whether refresh
            // executors are built.
            var providerSettings = ExchangeOnlineCollectorsSettingsProvider.ProvideAndSave(exchangeOnlineSettings.ScopeSettings, exchangeOnlineSettings.CommonSettings.AuditArchive.ShortTermArchivePath);
            var synchronizedExecutors = new List<SynchronizedExecutor>();
            try
            {
                // The lock name comes from the scope id, so concurrent runs for the same scope
                // serialize. Leaving the using block disposes the lock.
                using (singleInstance = new Ellavan.Common.Services.Threading.SingleInstance(SynchronizedWorkflowExecutor.CreateInstanceId(exchangeOnlineSettings.ScopeSettings.Id, MailboxAuditResources.ContainerWorkflowInstanceId)))
                {
                    // Waits up to one hour. On timeout, the TimeoutException is caught below and
                    // reported as a Warning with its message.
                    if (!singleInstance.TryMakeSingleInstance(TimeSpan.FromHours(1)))
                    {
                        throw new TimeoutException(Ellavan.O365.MailboxAudit.Resources.Resources.PermissionsTimeoutError);
                    }

                    // Writes to a random temporary service log. Its Error and Critical records
                    // later feed the reported status.
                    var logger = new Ellavan.Auditing.Services.EllavanLogging.ServiceLogger(new LoggingManager(this.scopeGuid, exchangeOnlineSettings.CommonSettings.AuditArchive.ShortTermArchivePath).GetRandomTemporaryServiceLogPath(), true);
                    // When the license check fails, only a warning is logged and reported. No
                    // executors are created, so the finally block has nothing to leave.
                    if (!new LicenseVerifier().CheckLicense(ExchangeOnlineConfigurationProvider.ExchangeOnlineAuditedSystemGuid))
                    {
                        this.GetEventLogger().LogRecord(new ServiceRecord(ReportResources.GetNoticeText(), exchangeOnlineSettings.ScopeSettings.Name, Status.Warning, CollectorResources.EventSource));
                        var eventLoggerClient = this.statusClient;
                        if (eventLoggerClient != null)
                        {
                            eventLoggerClient.SetStatus(WorkflowComponentStatus.Warning, CollectorResources.LicenseFailureMessageStateInTime);
                        }
                    }
                    else
                    {
                        WorkflowComponentStatus workflowComponentStatus1;
                        Trace.TraceInformation("Starting auditing of the following scopes:");
                        var loggers = new ILogger[] { this.GetEventLogger(), logger };
                        var compositeLoger = new CompositeLoger(loggers);
                        var data = new List<string>();
                        var snapshotManager = new PermissionsSnapshotManager(new RepositoryPathManager(this.nombaOnlineSettings.ScopeSettings.Id, this.nombaOnlineSettings.CommonSettings.AuditArchive.ShortTermArchivePath).GetMailboxPermissionsItemPath());
                        // Max collection uses MaxPowerShellConnections and any other type uses
                        // MinPowerShellConnections. For example, Max with limits Min 2 and Max 10
                        // gives 10 parallel mailbox accesses.
                        var count = providerSettings.AuditLogDataCollectionType != AuditLogDataCollectionType.Max ? providerSettings.MinPowerShellConnections : providerSettings.MaxPowerShellConnections;
                        // With no permission snapshots yet, initial executors are built in any
                        // mode. Otherwise executors are built only for Refresh mode with
                        // standalone long-running processing. In every other case the list stays
                        // empty and no executor runs.
                        if (!snapshotManager.Snapshots.Any())
                        {
                            var utcNow = DateTime.UtcNow;
                            synchronizedExecutors.AddRange(this.CreateInitialExecutors(utcNow, count, compositeLoger));
                        }
                        else if (providerSettings.UseStandaloneProcessForLongRunningTasks && this.mode == ExecutionMode.Refresh)
                        {
                            var utcNow = DateTime.UtcNow;
                            synchronizedExecutors.AddRange(this.CreateRefreshExecutors(utcNow, count, compositeLoger));
                        }

                        //Wait for 24 hours
                        SynchronizedExecutor.Wait(synchronizedExecutors, TimeSpan.FromHours(24));
                        // Runs the executors in order. A failing executor adds its message to data
                        // and does not stop the rest.
                        synchronizedExecutors.ForEach(es => this.ExecuteSafely(es, data));
                        data.AddRange(logger.GetRecords((ServiceRecord _) => _.Status == Status.Error || _.Status == Status.Critical).Select(_ => _.Message));
                        // Any collected message, whether from executors or from the service log,
                        // yields Warning. This path never reports Error.
                        workflowComponentStatus1 = !data.Any() ? WorkflowComponentStatus.Ok : WorkflowComponentStatus.Warning;

                        var eventLoggerClient = this.statusClient;
                        if (eventLoggerClient != null)
                        {
                            eventLoggerClient.SetStatus(workflowComponentStatus1, (IEnumerable<string>)data);
                        }
                    }
                    logger.Dispose();
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("Failed to complete mailbox permission scan. Error: {0}", ex);
                this.LogError(ex);
                var eventLoggerClient = this.statusClient;
                // Reports the failure as a Warning, not an error status.
                eventLoggerClient?.SetStatus(WorkflowComponentStatus.Warning, ex.Message);
            }
            finally
            {
                // Calls Leave on every executor that was created, whether it ran, failed or timed
                // out. Nulls are skipped.
                foreach (var synchronizedExecutor1 in synchronizedExecutors)
                {
                    var synchronizedExecutor2 = synchronizedExecutor1;
                    synchronizedExecutor2?.Leave();
                }
            }
        }

        /// <summary>
        /// Mailbox enumeration is always included. Permissions collection is added only when both
        /// state-in-time and reporting are enabled, for example yielding one executor when
        /// reporting is off. The permission count limits parallel mailbox access.
        /// </summary>
        private IEnumerable<SynchronizedExecutor> CreateInitialExecutors(DateTime start, int maxParallelMailboxAccessCount, ILogger logger)
        {
            var synchronizedExecutorList = new List<SynchronizedExecutor>();
            synchronizedExecutorList.Add(new MailboxEnumerationWorkflowExecutor(this.nombaOnlineSettings, logger, start));
            if (this.GetExchangeOnlineSettings().AuditSystemSettings.StateInTimeSettings.Enabled)
            {
                if (this.GetCommonContainerConfiguration().ReportingSettings.Enabled)
                {
                    synchronizedExecutorList.Add(new MailboxPermissionsWorkflowExecutor(this.GetNombaOnlineSettings(), logger, start, maxParallelMailboxAccessCount));
                }
            }

            return synchronizedExecutorList;
        }

        /// <summary>
        /// Builds the same list as CreateInitialExecutors. The two differ only in the condition
        /// under which Execute calls them.
        /// </summary>
        private IEnumerable<SynchronizedExecutor> CreateRefreshExecutors(DateTime start, int maxParallelMailboxAccessCount, ILogger logger)
        {
            var synchronizedExecutorList = new List<SynchronizedExecutor>();
            synchronizedExecutorList.Add(new MailboxEnumerationWorkflowExecutor(this.nombaOnlineSettings, logger, start));
            if (this.GetExchangeOnlineSettings().AuditSystemSettings.StateInTimeSettings.Enabled)
            {
                if (this.GetCommonContainerConfiguration().ReportingSettings.Enabled)
                {
                    synchronizedExecutorList.Add(new MailboxPermissionsWorkflowExecutor(this.GetNombaOnlineSettings(), logger, start, maxParallelMailboxAccessCount));
                }
            }

            return synchronizedExecutorList;
        }

        /// <summary>
        /// Catches any exception from one executor, traces it, logs it to the event log and appends
        /// its message to the shared error list read by Execute.
        /// </summary>
        private void ExecuteSafely(SynchronizedExecutor se, ICollection<string> error)
        {
            try
            {
                se.Excecute();
            }
            catch (Exception ex)
            {
                Trace.TraceError("Failed to complete mailbox permission scan. Error: {0}", ex);
                this.LogError(ex);
                error.Add(ex.Message);
            }
        }
    }
}
