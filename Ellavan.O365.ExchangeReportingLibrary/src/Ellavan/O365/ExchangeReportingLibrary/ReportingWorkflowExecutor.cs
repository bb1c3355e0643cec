/*
 * Runs one reporting pass for a single Exchange Online scope. It loads and caches the scope's
 * Exchange Online and Nomba settings, then takes a cross-process single-instance lock keyed by the
 * scope id and checks the license. It then builds a list of SynchronizedExecutor collectors,
 * choosing the set by the audit log collection type. Both branches register their executors with a
 * SynchronizedExecutor wait routine, run them one after another, and release them in a finally
 * block. Executor failures, plus Failed or Error records from the service logger, become messages
 * that decide whether the optional IPC status client reports Failed or Finished. Settings and the
 * collector event logger are created lazily and shared through instance fields.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Auditing.Services;
using Ellavan.Auditing.Services.EllaVanEventLog;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.AzureApiHelper;
using Ellavan.Common.NationalClouds;
using Ellavan.Common.Services.Threading;
using Ellavan.O365.AzureAd;
using Ellavan.O365.AzureAd.AzureAdHelper;
using Ellavan.O365.AzureAd.ConfigurationDataModel;
using Ellavan.O365.AzureAd.ManagementApi.Converter;
using Ellavan.O365.CloudServices.DataCollectionSettings;
using Ellavan.O365.CloudServices.TenantMetadata;
using Ellavan.O365.ExchangeAuditServices.AdminAuditLog;
using Ellavan.O365.ExchangeOnline;
using Ellavan.O365.ExchangeOnline.AdminAuditLogProvider;
using Ellavan.O365.ExchangeOnline.ConfigurationServerHelpers;
using Ellavan.O365.ExchangeOnlineResources;
using Ellavan.O365.ExchangeReportingLibrary.Helpers;
using Ellavan.O365.MailboxAudit;
using Ellavan.O365.MailboxAudit.ConfigurationServerHelpers;
using LoggingManager = Ellavan.O365.ExchangeOnline.LoggingManager;
using RepositoryPathManager = Ellavan.O365.ExchangeOnline.RepositoryPathManager;

namespace Ellavan.O365.ExchangeReportingLibrary
{
    /// <summary>
    /// Entry point is Execute. Every other member is a lazy loader or a step called from Execute,
    /// directly or through one of the two branch methods.
    /// </summary>
    public class ReportingWorkflowExecutor : IExecutionManager
    {
        /// <summary>
        /// Null until LoadExchangeOnlineSettings succeeds once. After that, every caller gets the
        /// same cached instance.
        /// </summary>
        private ExchangeOnlineSettings _exchangeOnlineSettings;
        private NombaOnlineSettings _nombaOnlineSettings;
        /// <summary>
        /// Left null when the constructor receives a null or empty error file path. Every status
        /// update uses the null-conditional call, so in that case no status is reported.
        /// </summary>
        private readonly IpcWorkflowResultStatusClient _ipcWorkflowResultStatusClient;

        /// <summary>
        /// Holds the containerGuid constructor argument. Together with _scopeGuid, it identifies
        /// the configuration that both settings providers read.
        /// </summary>
        private readonly Guid _systemGuid;
        private readonly Guid _scopeGuid;

        public ReportingWorkflowExecutor(Guid containerGuid, Guid scopeGuid, string errorFilePath)
        {
            if (!string.IsNullOrEmpty(errorFilePath))
            {
                _ipcWorkflowResultStatusClient = new IpcWorkflowResultStatusClient(errorFilePath);
            }
            _scopeGuid = scopeGuid;
            _systemGuid = containerGuid;
        }

        /// <summary>
        /// Reads the configuration only on the first call and caches it. If GetConfiguration
        /// throws, the field stays null, so the next call tries the load again.
        /// </summary>
        private ExchangeOnlineSettings LoadExchangeOnlineSettings()
        {
            if (_exchangeOnlineSettings == null)
            {
                Trace.TraceInformation("Loading exchange online settings. Scope guid = {0}", _scopeGuid.ToString("B"));
                var provider = new ExchangeOnlineConfigurationProvider(_systemGuid, _scopeGuid);
                _exchangeOnlineSettings = provider.GetConfiguration();
            }
            return _exchangeOnlineSettings;
        }

        /// <summary>
        /// Same lazy pattern as LoadExchangeOnlineSettings, but for the Nomba settings, which drive
        /// every mailbox-related executor in the branch methods.
        /// </summary>
        private NombaOnlineSettings LoadNombaOnlineSettings()
        {
            if (_nombaOnlineSettings == null)
            {
                Trace.TraceInformation("Loading Naaba online settings. Scope guid = {0}", _scopeGuid.ToString("B"));
                var provider = new NombaOnlineConfigurationProvider(_systemGuid, _scopeGuid);
                _nombaOnlineSettings = provider.GetConfiguration();
            }
            return _nombaOnlineSettings;
        }

        private ICollectorEventLogger _collectorEventLogger;

        /// <summary>
        /// Built on first use from the container name in the Exchange Online settings, so the first
        /// call can also trigger the settings load.
        /// </summary>
        private ICollectorEventLogger LoadCollectorEventLogger()
        {
            return _collectorEventLogger ?? (_collectorEventLogger = new CollectorEventLogger(
                LoadExchangeOnlineSettings().AuditSystemSettings.ContainerName,
                CollectorResources.EventSource,
                SystemRecordFilter.FilterMessageText,
                SystemHealthEventFilter.FilterOnlyStart));
        }

        /// <summary>
        /// Writes the exception message as a Failed service record under the scope name. This
        /// depends on the settings loading, so it is only called after Execute has already cached
        /// them.
        /// </summary>
        void LogException(Exception exc)
        {
            LoadCollectorEventLogger().LogRecord(
                new ServiceRecord(
                    exc.Message,
                    LoadExchangeOnlineSettings().ScopeSettings.Name,
                    Status.Failed,
                    CollectorResources.EventSource));
        }


        /// <summary>
        /// Runs at most one pass per scope at a time. It reports the outcome through the status
        /// client and, apart from a failure while loading settings, does not throw to the caller.
        /// </summary>
        public void Execute()
        {
            ExchangeOnlineSettings exchangeOnlineSettings;
            ServiceLogger logger;
            NombaOnlineSettings nombaOnlineSettings;
            // Settings are loaded outside the main try. A failure here cannot be written through
            // the collector event logger, which needs these settings, so it is only traced,
            // reported as Failed and rethrown.
            try
            {
                exchangeOnlineSettings = LoadExchangeOnlineSettings();
                nombaOnlineSettings = LoadNombaOnlineSettings();
            }
            catch (Exception ex)
            {
                Trace.TraceError("Unhandled exception {0}", ex);
                _ipcWorkflowResultStatusClient?.SetStatus(
                    WorkflowComponentStatus.Failed, string.Format(CollectorResources.FatalError, ex));
                throw;
            }

            // Any exception from this point on is traced, logged as a service record and reported
            // as Failed, but not rethrown.
            try
            {
                // The handle name combines the reporting prefix with the scope id, so separate
                // scopes can run in parallel while two runs of the same scope cannot.
                var singleInstance = new SingleInstance(CreateReportAvailabilityTrackerEventName(
                    exchangeOnlineSettings.ScopeSettings.Id,
                    "$NWExchangeAuditor_Reporting"));

                // The using block releases the single-instance handle on every exit path,
                // including the early return after a failed license check and any exception.
                using (singleInstance)
                {
                    // Waits up to one hour for another run on the same scope to finish. On
                    // timeout, the TimeoutException is caught by the outer catch and reported as
                    // Failed.
                    if (!singleInstance.TryMakeSingleInstance(TimeSpan.FromHours(1)))
                        throw new TimeoutException(ReportResources.GetIntroText());

                    // The service logger writes to a fresh temporary log path under the short-term
                    // archive. Its Failed and Error records are read back later to decide the
                    // final status.
                    logger = new ServiceLogger(
                        new LoggingManager(
                            _scopeGuid,
                            exchangeOnlineSettings.CommonSettings.AuditArchive.ShortTermArchivePath).
                            GetRandomTemporaryServiceLogPath(),
                        true);

                    // When the license check fails, only the real-time post-processing workflow
                    // runs. A warning record is written, Failed is reported with the license
                    // warning, and no collector is started.
                    if (!new AuditCoreHelpers.LicenseHelper.LicenseVerifier().CheckLicense(
                        ExchangeOnlineConfigurationProvider.ExchangeOnlineAuditedSystemGuid))
                    {
                        LoadCollectorEventLogger().LogRecord(
                            new ServiceRecord(
                                ReportResources.GetNoticeText(),
                                exchangeOnlineSettings.ScopeSettings.Name,
                                Status.Warning,
                                CollectorResources.EventSource));

                        RunRealtimeExcecutors(
                            exchangeOnlineSettings,
                            LoadCollectorEventLogger());

                        _ipcWorkflowResultStatusClient?.SetStatus(
                            WorkflowComponentStatus.Failed,
                            CollectorResources.NonValidLicenseWarning);
                        logger.Dispose();
                        return;
                    }

                    Trace.TraceInformation("Initiaize Provider and gather data collection task settings");

                    // Taken once so that every collector in this pass receives the same timestamp.
                    var collectorTimeStamp = DateTime.Now;

                    // The returned collector settings choose the branch below and supply the
                    // long-running-task and PowerShell connection limits.
                    var exchangeOnlinesettings = ExchangeOnlineCollectorsSettingsProvider.ProvideAndSave(
                        exchangeOnlineSettings.ScopeSettings,
                        exchangeOnlineSettings.CommonSettings.AuditArchive.ShortTermArchivePath);

                    // The composite sends each executor's records to both the collector event
                    // logger and the temporary service logger.
                    var compositeLogger = new CompositeLoger(LoadCollectorEventLogger(), logger);

                    var logMassages = new List<string>();

                    // True only for the Default credentials type. In the non-unified branch, that
                    // type skips collection entirely.
                    var configureServicePrincipal = exchangeOnlineSettings.ScopeSettings.CredentialsType == CredentialsType.Default;

                    // Unified audit log collection runs for any credentials type. Any other
                    // collection type runs the admin audit log branch only when credentials are
                    // not Default. Otherwise no executor runs, and only logger records can make
                    // the status Failed.
                    if (exchangeOnlinesettings.AuditLogDataCollectionType == AuditLogDataCollectionType.UnifiedAuditLog)
                    {
                        Trace.TraceInformation("Collecting Audit Log data is enabled");
                        logMassages.AddRange(DivergeForUnifiedAuditLogData(
                            exchangeOnlineSettings,
                            nombaOnlineSettings,
                            compositeLogger,
                            collectorTimeStamp,
                            exchangeOnlinesettings));
                    }
                    else
                    {
                        if (!configureServicePrincipal)
                        {
                            Trace.TraceInformation("Collecting Admin Audit Log data with Exchange Online Reporting options");
                            logMassages.AddRange(DivergeForAdminAuditLogData(
                                exchangeOnlineSettings,
                                nombaOnlineSettings,
                                compositeLogger,
                                collectorTimeStamp,
                                exchangeOnlinesettings));
                        }
                        else
                        {
                            Trace.TraceInformation("Reporting options are not supportable with App Registration");
                        }
                    }
                    
                    
                    // Adds the message of every Failed or Error record from the service logger, so
                    // problems that executors logged without throwing also count.
                    logMassages.AddRange(logger.GetRecords(x => x.Status == Status.Failed || x.Status == Status.Error).Select(x => x.Message));

                    // Any single message makes the pass Failed. For example, one executor
                    // exception plus zero error records gives one message and Failed, while an
                    // empty list gives Finished.
                    var status = logMassages.Any() ? WorkflowComponentStatus.Failed : WorkflowComponentStatus.Finished;

                    _ipcWorkflowResultStatusClient?.SetStatus(status, logMassages);
                    logger.Dispose();
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("Unhandled exception {0}", ex);
                LogException(ex);
                _ipcWorkflowResultStatusClient?.SetStatus(WorkflowComponentStatus.Failed, ex.Message);
            }
        }

        /// <summary>
        /// Collects through the management API. It authenticates, stores the tenant name as
        /// metadata, then builds, waits for, runs and releases the executors. It returns one
        /// message per executor that threw.
        /// </summary>
        private List<string> DivergeForUnifiedAuditLogData(ExchangeOnlineSettings exchangeOnlineSettings, 
            NombaOnlineSettings nombaOnlineSettings,
            ILogger compositeLogger,
            DateTime collectorTimeStamp,
            ExchangeOnlineCollectorSettings exchangeOnlineCollectorSettings)
        {
            var executors = new List<SynchronizedExecutor>();
            var failedExecutors = new List<SynchronizedExecutor>();
            var messages = new List<string>();

            ExchangeOnlineEndpointValidator.CheckEndpointConfig(exchangeOnlineSettings);

            // Administrator events are always collected. Mailbox events are added only when the
            // Nomba audit system is enabled.
            var managementApiSettings = new MaapiExchangeSettings(
                exchangeOnlineSettings.CommonSettings,
                exchangeOnlineSettings.ScopeSettings,
                exchangeOnlineSettings.AuditSystemSettings)
            {
                CollectedTypes = new Collection<ExchangeEventOrigin> { ExchangeEventOrigin.AdministratorEvents }
            };

            if (nombaOnlineSettings.AuditSystemSettings.Enabled)
            {
                managementApiSettings.CollectedTypes.Add(ExchangeEventOrigin.MailboxEvents);
            }

            var azureAdPathManager = RepositoryPathManager.GetAzureAdRepositoryPathManager();
            var pathManager = new AdminAuditLogRepositoryPathManager(
                exchangeOnlineSettings.ScopeSettings.Id,
                exchangeOnlineSettings.CommonSettings.AuditArchive.ShortTermArchivePath);

            var apiEndpointConfig = ApiEndpointConfigFactory.Create(
                exchangeOnlineSettings.CommonSettings.AuditArchive.ShortTermArchivePath, 
                exchangeOnlineSettings.ScopeSettings.Id);

            // The client's TenantName is used both for the stored tenant metadata and as the key
            // of the bookmark provider below.
            var authenticatedClient = AuthenticatedClientManager.CreateAuthenticatedClient(
                managementApiSettings.ScopeSettings,
                GraphApiConnectionSettings.Default(),
                apiEndpointConfig,
                azureAdPathManager.GetConnectionCacheFile(),
                AzureApplicationType.NativeClient);

            // The storage is disposed as soon as the tenant name is written, before any executor
            // runs.
            using (var storage = TenantMetadataStorage.Create(exchangeOnlineSettings.ScopeSettings.Id, pathManager.GetRepositoryPath()))
            {
                storage.Write(new TenantMetadataContainer { OrganizationalUnit = authenticatedClient.TenantName });
            }

            var adminAuditLogBookmarkProvider = new MaapiExchangeEventBookmarkProvider(
                authenticatedClient.TenantName,
                exchangeOnlineSettings.ScopeSettings.Id);

            executors.Add(new MaapiLogWorkflowExecutor(
                managementApiSettings,
                adminAuditLogBookmarkProvider,
                compositeLogger));
            executors.Add(new RealTimeWorkflowExecutor(exchangeOnlineSettings, compositeLogger));

            // Mailbox enumeration and permission collectors run here only when long-running tasks
            // are not handed to a standalone process. The permissions collector also requires
            // state-in-time collection to be enabled.
            if (!exchangeOnlineCollectorSettings.UseStandaloneProcessForLongRunningTasks)
            {
                executors.Add(new MailboxEnumerationWorkflowExecutor(
                    nombaOnlineSettings,
                    compositeLogger,
                    collectorTimeStamp));

                if (LoadExchangeOnlineSettings().AuditSystemSettings.StateInTimeSettings.Enabled)
                {
                    executors.Add(new MailboxPermissionsWorkflowExecutor(
                    nombaOnlineSettings,
                    compositeLogger,
                    collectorTimeStamp,
                    exchangeOnlineCollectorSettings.MaxPowerShellConnections));
                }
            }
            else
            {
                Trace.TraceInformation("Long running collectors disabled in user settings");
            }

            if (nombaOnlineSettings.AuditSystemSettings.Enabled)
            {
                executors.Add(new RealTimeMailboxAuditWorkflowExecutor(
                    nombaOnlineSettings,
                    compositeLogger));
            }

            // Snapshot of the executors taken before the owner notification executor is added.
            // Only the executors in this list are waited on and later released.
            failedExecutors.AddRange(executors);

            // Passes every registered executor to Wait2 with a 24-hour limit before any of them
            // runs.
            SynchronizedExecutor.Wait2(failedExecutors, TimeSpan.FromHours(24));

            // Appended after the wait, so it runs after every other executor and is neither waited
            // on nor released with Leave.
            if (nombaOnlineSettings.AuditSystemSettings.Enabled && nombaOnlineSettings.AuditSystemSettings.NotificateMailboxOwners)
            {
                // should be started last
                executors.Add(new MailboxOwnerNotificationExecutor(nombaOnlineSettings, compositeLogger));
            }

            try
            {
                // Executors run one after another in list order. RunExecutor catches each
                // exception, so one failure does not stop the rest.
                executors.ForEach(x => RunExecutor(x, messages));
            }
            finally
            {
                // Leave runs for every waited executor even if running throws, so the
                // synchronization taken by the wait is always released.
                foreach (var synchronizedExecutor in failedExecutors)
                {
                    synchronizedExecutor.Leave();
                }
            }
            return messages;
        }

        /// <summary>
        /// Collects through the admin audit log instead of the management API. It differs from the
        /// unified branch in its executor set, in an extra waited-only executor and in using Wait
        /// rather than Wait2. Otherwise it follows the same wait, run and release order.
        /// </summary>
        private List<string> DivergeForAdminAuditLogData(ExchangeOnlineSettings exchangeOnlineSettings,
            NombaOnlineSettings nombaOnlineSettings,
            ILogger compositeLogger,
            DateTime collectorTimeStamp,
            ExchangeOnlineCollectorSettings exchangeOnlineCollectorSettings)
        {
            var executors = new List<SynchronizedExecutor>();
            var failedExecutors = new List<SynchronizedExecutor>();

            ExchangeOnlineEndpointValidator.CheckEndpointConfig(exchangeOnlineSettings);

            new RepositoryPathManager(
                nombaOnlineSettings.ScopeSettings.Id,
                nombaOnlineSettings.CommonSettings.AuditArchive.ShortTermArchivePath);

            // The third argument is passed as null. Here this executor receives no bookmark
            // provider, unlike the management API executor in the unified branch.
            executors.Add(new AdminAuditLogWorkflowExecutor(exchangeOnlineSettings, compositeLogger, null));

            executors.Add(new RealTimeWorkflowExecutor(exchangeOnlineSettings, compositeLogger));

            if (!exchangeOnlineCollectorSettings.UseStandaloneProcessForLongRunningTasks)
            {
                executors.Add(new MailboxEnumerationWorkflowExecutor(
                    nombaOnlineSettings,
                    compositeLogger,
                    collectorTimeStamp));

                if (nombaOnlineSettings.AuditSystemSettings.Enabled)
                {
                    // This branch adds the mailbox audit log collector here, but only when
                    // long-running tasks are not delegated and the Nomba audit system is enabled.
                    executors.Add(new MailboxAuditLogWorkflowExecutor(
                    nombaOnlineSettings,
                    compositeLogger,
                    collectorTimeStamp));
                }

                if (LoadExchangeOnlineSettings().AuditSystemSettings.StateInTimeSettings.Enabled)
                {
                    executors.Add(new MailboxPermissionsWorkflowExecutor(
                    nombaOnlineSettings,
                    compositeLogger,
                    collectorTimeStamp,
                    exchangeOnlineCollectorSettings.MaxPowerShellConnections));
                }
            }
            else
            {
                Trace.TraceInformation("Long running collectors disabled in user settings");
            }

            if (nombaOnlineSettings.AuditSystemSettings.Enabled)
            {
                executors.Add(new RealTimeMailboxAuditWorkflowExecutor(nombaOnlineSettings, compositeLogger));
            }

            // As in the unified branch, the waited list is a copy taken before the owner
            // notification executor is added.
            failedExecutors.AddRange(executors);

            // This executor goes only into the waited list. It is waited on and released with the
            // others but is never run by RunExecutor.
            if (nombaOnlineSettings.AuditSystemSettings.Enabled)
            {
                failedExecutors.Add(new RealTimeMailboxAuditLogWorkflowExecutor(nombaOnlineSettings, compositeLogger));
            }

            // Passes every registered executor to Wait with a 24-hour limit before any of them
            // runs.
            SynchronizedExecutor.Wait(failedExecutors, TimeSpan.FromHours(24));

            if (nombaOnlineSettings.AuditSystemSettings.Enabled && nombaOnlineSettings.AuditSystemSettings.NotificateMailboxOwners)
            {
                // should be started last
                executors.Add(new MailboxOwnerNotificationExecutor(nombaOnlineSettings, compositeLogger));
            }

            // Filled only by RunExecutor, one exception message per failing executor.
            var messages = new List<string>();
            try
            {
                executors.ForEach(x => RunExecutor(x, messages));
            }
            finally
            {
                foreach (var synchronizedExecutor in failedExecutors)
                {
                    synchronizedExecutor.Leave();
                }
            }
            return messages;

        }

        /// <summary>
        /// Joins the prefix and the scope id in braces format. For example,
        /// "$NWExchangeAuditor_Reporting" and a scope id give the prefix directly followed by "{"
        /// plus the GUID plus "}", which the helper then turns into a global wait handle name.
        /// </summary>
        private static string CreateReportAvailabilityTrackerEventName(Guid scopeGuid, string prefix)
        {
            const string format = "{0}{1:B}";
            return SynchronizationHelper.CreateGlobalWaitHandleName(string.Format(format, prefix, scopeGuid));
        }

        /// <summary>
        /// Runs one executor and turns any exception into a trace entry, a Failed service record
        /// and one message. The caller's loop therefore always continues to the next executor.
        /// </summary>
        private void RunExecutor(SynchronizedExecutor executor, ICollection<string> messages)
        {
            try
            {
                executor.Excecute();
            }
            catch (Exception exc)
            {
                Trace.TraceError("Data collection failed. Details: {0}", exc);
                LogException(exc);
                messages.Add(exc.Message);
            }
        }

        /// <summary>
        /// Used only on the failed-license path. It runs the post-processing workflow with just the
        /// real-time collector, using the event logger as its logger.
        /// </summary>
        private static void RunRealtimeExcecutors(
            ExchangeOnlineSettings exchangeOnlineSettings,
            ILogger compositeLogger)
        {
            new PostProcessingWorkflow(exchangeOnlineSettings, compositeLogger).WithRealtimeCollector().Run();
        }
    }
}
