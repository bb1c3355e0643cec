/*
 * Builds workflows that collect Azure AD sign-in events through the Graph API for one scope.
 * CreateWorkflow runs a fast pass: it takes an interval from the latest stored logon time and
 * preloads events already stored for that interval into a cache. It then pages sign-ins through a
 * filter into temp files. CreateVerifyWorkflow runs a longer pass that collects logons against
 * saved history, reprocesses failed intervals and then saves the history with start and end times.
 * Each method wraps its work in one action work item, added only when successful or failed logons
 * are monitored, and reports failures to the logger through RecordRepository.
 */
using System;
using System.Linq;
using Ellavan.Auditing.Services;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.AuditCoreHelpers;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.AzureAd;
using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureApiHelper;
using Ellavan.Common.NationalClouds;
using Ellavan.Common.Services.IO;
using Ellavan.O365.AzureAd.AzureAdHelper;
using Ellavan.O365.AzureAd.GraphAPILogons;
using Ellavan.O365.AzureAd.GraphAPILogons.Collector;
using Ellavan.O365.AzureAd.GraphApiLogons;
using Ellavan.O365.AzureAd.GraphApiLogons.Collector;
using Ellavan.O365.AzureAd.Resources;
using Ellavan.O365.AzureAdResources;

namespace Ellavan.O365.AzureAd.Workflow
{
    /// <summary>
    /// Holds only static factory methods and helpers, so no state is shared between calls other
    /// than what the settings managers read from and write to disk.
    /// </summary>
    class GraphApiLogonsWorkflowManager
    {
        /// <summary>
        /// Client creation, path managers and settings loading all happen inside the action, so
        /// nothing touches the network or disk until the workflow runs. The returned workflow has
        /// no work item when Graph API logons are disabled or when neither logon kind is monitored.
        /// </summary>
        public static IWorkflow CreateVerifyWorkflow(AzureAdSettings azureAdSettings, AzureAdCollectorSettings azureAdCollectorSettings, ILogger logger)
        {
            System.Diagnostics.Trace.TraceInformation("Create GraphApiLogons verify workflow for Scope = {0} ", azureAdSettings.ScopeSettings.Id);
            const bool allowPartialExecution = true;
            var verifyItemWorkflow = new Ellavan.Auditing.Workflow.Workflow(allowPartialExecution);
            Action graphApiLogonsVerifyAction = () =>
            {
                var localAppDataManager = new RepositoryPathManager(azureAdSettings.ScopeSettings.Id, azureAdSettings.CommonSettings.AuditArchive.ShortTermArchivePath);
                ApiEndpointConfig apiEndpointConfig = ApiEndpointConfigFactory.Create(localAppDataManager.GetAuditSystemPath(), azureAdSettings.ScopeSettings.Id);
                // The verify pass gets its client from the audit-system factory. CreateWorkflow
                // instead uses CreateAuthenticatedClient with the logons collector application
                // type.
                var client = AuthenticatedClientManager.CreateAuditSystemAuthenticatedClient(azureAdSettings.ScopeSettings,
                                                                                             azureAdCollectorSettings.GraphApiConnectionSettings,
                                                                                             apiEndpointConfig,
                                                                                             localAppDataManager.GetConnectionCacheFile(),
                                                                                             false);
                // Consent is checked only for user credentials. Here a failed check is only traced
                // as a warning and collection goes on, whereas CreateWorkflow records it to the
                // logger as an error.
                if (azureAdSettings.ScopeSettings.CredentialsType == CredentialsType.UserCredential)
                {
                    var graphApiLogonsValidator = new MsGraphApiLogonsValidator(client,
                                                                                azureAdSettings.ScopeSettings,
                                                                                apiEndpointConfig);
                    string error;
                    if (!graphApiLogonsValidator.TryValidate(azureAdSettings.ScopeSettings.AccountInfo.UserName, out error))
                    {
                        System.Diagnostics.Trace.TraceWarning("User is not consented to read signins-log via GraphApi." + error);
                    }
                }
                System.Diagnostics.Trace.TraceInformation("Starting GraphApiLogons collector workflow for Scope = {0} ", azureAdSettings.ScopeSettings.Id);

                var managedObjectPathManager = new GraphApiLogonsRepositoryPathManager(azureAdSettings.ScopeSettings.Id, azureAdSettings.CommonSettings.AuditArchive.ShortTermArchivePath);
                // The managed object path must exist before the settings manager and the logon
                // repository manager below are built on it.
                FileHelper.CreateDirectoryIfNotExists(managedObjectPathManager.GetManagedObjectPath());

                var settingsManager = new GraphApiLogonsSettingsManager(managedObjectPathManager.GetManagedObjectPath());
                var logonRepositoryManager = new LogonRepositoryManager(managedObjectPathManager.GetManagedObjectPath());
                // Stays null unless DCA filtering is enabled and the scope uses user credentials;
                // the null is passed to GraphApiLogonsFilter as is.
                IFilter<GraphApiLogonEvent> dcaFilter = null;
                if (azureAdCollectorSettings.FilterSuccessfulDcaLogons)
                {
                    if (azureAdSettings.ScopeSettings.CredentialsType == CredentialsType.UserCredential)
                    {
                        System.Diagnostics.Trace.TraceInformation("Filtering events for DCA application");
                        dcaFilter = new DcaEventFilter(azureAdSettings.ScopeSettings.AccountInfo.UserName);
                    }
                }
                GraphApiLogonsFilter logonFilter = new GraphApiLogonsFilter(azureAdSettings.CollectedActionSettings.SuccessfulLogons,
                                                                            azureAdSettings.CollectedActionSettings.FailedLogons,
                                                                            LogonEventFiltering.Create(),
                                                                            dcaFilter);

                // History, long collection settings and frequent collection settings all come from
                // the same managed object path; only the history is saved back at the end of a
                // successful pass.
                GraphApiLogonsVerifierHistory collectionHistory = settingsManager.LoadLongCollectionHistory(); 
                GraphApiLogonsVerifierSettings longCollectionSettings = settingsManager.LoadLongCollectionSettings();
                GraphApiLogonsCollectionSettings frequentCollectionSettings = settingsManager.LoadCollectionSettings();

                // The frequent collection settings and the latest stored logon time feed one
                // interval generator, which is handed to the interval validator. The same
                // validator is then shared by the failed-intervals processor and the verifier.
                FastCollectIntervalGenerator fastCollectIntervalGenerator = new FastCollectIntervalGenerator(frequentCollectionSettings, logonRepositoryManager.GetLastesLogonTime());
                GraphApiLogonIntervalValidator graphApiLogonIntervalValidator = new GraphApiLogonIntervalValidator(longCollectionSettings, logger, azureAdSettings.ScopeSettings.Name, fastCollectIntervalGenerator);
                GraphApiLogonsFailedIntervalsProcessor processor = new GraphApiLogonsFailedIntervalsProcessor(longCollectionSettings, managedObjectPathManager.GetManagedObjectPath(), graphApiLogonIntervalValidator);
                GraphApiLogonsVerifier graphApiLogonsVerifier = new GraphApiLogonsVerifier(new PageSignInGetter(client,
                                                                                                                apiEndpointConfig,
                                                                                                                azureAdCollectorSettings.GraphApiConnectionSettings.SignInsGraphApiVersion),
                                                                                           logonFilter,
                                                                                           longCollectionSettings,
                                                                                           collectionHistory,
                                                                                           logonRepositoryManager,
                                                                                           graphApiLogonIntervalValidator,
                                                                                           processor,
                                                                                           managedObjectPathManager.GetManagedObjectPath());
                try
                {
                    // Captured before CollectLogons so that LastCollectStart marks the start of
                    // the pass, while LastCollectEnd is taken after both collection steps finish.
                    var currentDateTime = DateTime.Now;
                    graphApiLogonsVerifier.CollectLogons();

                    // Runs after CollectLogons, so intervals that failed during this pass can be
                    // handled in the same run.
                    graphApiLogonsVerifier.HandleFailedCollections();

                    collectionHistory.LastCollectStart = currentDateTime;
                    collectionHistory.LastCollectEnd = DateTime.Now;
                    // Reached only when both steps succeed; after an exception the saved history
                    // keeps the previous run's start and end times.
                    settingsManager.Save(collectionHistory);
                }
                catch (Exception ex)
                {
                    // The exception is caught inside the action and does not propagate out of it;
                    // it is traced in full and recorded with only its message.
                    System.Diagnostics.Trace.TraceError(string.Format("Logons Collection error: {0}", ex));

                    RecordRepository(logger, ex.Message, azureAdSettings.ScopeSettings.Name, true);
                }
            };

            // Unlike CreateWorkflow, this method also honours DisableGraphApiLogons and adds no
            // work item when it is set.
            if (!azureAdCollectorSettings.DisableGraphApiLogons)
            {
                if (azureAdSettings.CollectedActionSettings.SuccessfulLogons
                    || azureAdSettings.CollectedActionSettings.FailedLogons)
                {
                    verifyItemWorkflow.AddWorkItem(new ActionWorkItem(graphApiLogonsVerifyAction));
                }
                else
                {
                    System.Diagnostics.Trace.TraceInformation("Skipping for Scope = {0}, no monitored actions");
                }
            }
            return verifyItemWorkflow;
        }

        /// <summary>
        /// Unlike the verify workflow, the path manager, endpoint config and client are created
        /// when the workflow is built, outside the action. Any exception from them propagates out
        /// of CreateWorkflow instead of being caught by the action's try block.
        /// </summary>
        public static IWorkflow CreateWorkflow(AzureAdSettings azureAdSettings, AzureAdCollectorSettings azureAdCollectorSettings, ILogger logger)
        {
            System.Diagnostics.Trace.TraceInformation("Create GraphApiLogons workflow for Scope = {0} ", azureAdSettings.ScopeSettings.Id);
            const bool allowPartialExecution = true;
            var verifyItemWorkflow = new Ellavan.Auditing.Workflow.Workflow(allowPartialExecution);
            var localAppDataManager = new RepositoryPathManager(azureAdSettings.ScopeSettings.Id, azureAdSettings.CommonSettings.AuditArchive.ShortTermArchivePath);
            ApiEndpointConfig apiEndpointConfig = ApiEndpointConfigFactory.Create(localAppDataManager.GetAuditSystemPath(), azureAdSettings.ScopeSettings.Id);
            var client = AuthenticatedClientManager.CreateAuthenticatedClient(azureAdSettings.ScopeSettings,
                                                                              azureAdCollectorSettings.GraphApiConnectionSettings,
                                                                              apiEndpointConfig,
                                                                              localAppDataManager.GetConnectionCacheFile(),
                                                                              AzureApplicationType.LogonsGrapApiCollector);
            
            Action graphApiLogonsAction = () =>
            {
                System.Diagnostics.Trace.TraceInformation("Starting GraphApiLogons collector workflow for Scope = {0} ", azureAdSettings.ScopeSettings.Id);

                // A failed consent check is recorded as an error, but the action still goes on to
                // collect.
                if (azureAdSettings.ScopeSettings.CredentialsType == CredentialsType.UserCredential)
                {
                     var graphApiLogonsValidator = new MsGraphApiLogonsValidator(client,
                                                                                  azureAdSettings.ScopeSettings,
                                                                                  apiEndpointConfig);
                    string error;
                    if (!graphApiLogonsValidator.TryValidate(azureAdSettings.ScopeSettings.AccountInfo.UserName, out error))
                    {
                        RecordRepository(logger, error, azureAdSettings.ScopeSettings.Name, true);                        
                    }
                }

                var managedObjectPathManager = new GraphApiLogonsRepositoryPathManager(azureAdSettings.ScopeSettings.Id, azureAdSettings.CommonSettings.AuditArchive.ShortTermArchivePath);
                string managedObjectPath = managedObjectPathManager.GetManagedObjectPath();
                FileHelper.CreateDirectoryIfNotExists(managedObjectPath);
                GraphApiLogonsSettingsManager settingsManager = new GraphApiLogonsSettingsManager(managedObjectPathManager.GetManagedObjectPath());
                GraphApiLogonsCollectionSettings collectionSettings = settingsManager.LoadCollectionSettings();
                var logonRepositoryManager = new LogonRepositoryManager(managedObjectPathManager.GetManagedObjectPath());
                // Deletes files that carry the same temp suffix the file event processor writes
                // with, so the collector starts with none of them present.
                logonRepositoryManager.DeleteTempFiles(GraphApiLogonsCollectorConstants.TempFileSuffix);
                FastCollectIntervalGenerator fastCollectIntervalGenerator = new FastCollectIntervalGenerator(collectionSettings, logonRepositoryManager.GetLastesLogonTime());

                // The interval is computed once and used three times: for the cache preload, for
                // the getter strategy and for the completion message.
                DateTime from, to;
                fastCollectIntervalGenerator.GetInterval(out from, out to);
                GraphApiLogonsRecentCollectedCache recentCollectCache = new GraphApiLogonsRecentCollectedCache(managedObjectPathManager.GetManagedObjectPath());
                // Loads logons already stored in the same from-to interval into the cache, which
                // the processor then receives.
                recentCollectCache.ReadToCache(logonRepositoryManager, from, to);

                IFilter<GraphApiLogonEvent> dcaFilter = null;
                if (azureAdCollectorSettings.FilterSuccessfulDcaLogons)
                {
                    if (azureAdSettings.ScopeSettings.CredentialsType == CredentialsType.UserCredential)
                    {
                        System.Diagnostics.Trace.TraceInformation("Filtering events for DCA application");
                        dcaFilter = new DcaEventFilter(azureAdSettings.ScopeSettings.AccountInfo.UserName);
                    }
                }

                GraphApiLogonsFilter logonFilter = new GraphApiLogonsFilter(azureAdSettings.CollectedActionSettings.SuccessfulLogons,
                                                                            azureAdSettings.CollectedActionSettings.FailedLogons,
                                                                            LogonEventFiltering.Create(),
                                                                            dcaFilter);
                GraphApiLogonsFileEventProcessor processor = new GraphApiLogonsFileEventProcessor(managedObjectPathManager.GetManagedObjectPath(),
                                                                                                  GraphApiLogonsCollectorConstants.TempFileSuffix,
                                                                                                  recentCollectCache,
                                                                                                  logonFilter);
                // Initialize must run before the strategy is handed to the collector, because it
                // receives the interval and settings only through this call.
                PagedLogonGetterStrategy eventGetterStrategy = new PagedLogonGetterStrategy();
                eventGetterStrategy.Initialize(from, to, collectionSettings);

                GraphApiLogonsCollector graphApiLogonsCollector = new GraphApiLogonsCollector(new PageSignInGetter(client,
                                                                                                                   apiEndpointConfig,
                                                                                                                   azureAdCollectorSettings.GraphApiConnectionSettings.SignInsGraphApiVersion),
                                                                                              eventGetterStrategy,
                                                                                              processor);
                try
                {
                    System.Diagnostics.Trace.TraceInformation("starting logon events collect");
                    graphApiLogonsCollector.CollectLogons();
                   
                    System.Diagnostics.Trace.TraceInformation("total events written = " + processor.TotalEventWritten.ToString());
                    System.Diagnostics.Trace.TraceInformation("initial cache count = " + recentCollectCache.InitialCacheCount.ToString());
                    System.Diagnostics.Trace.TraceInformation("initial cache hinted = " + recentCollectCache.InitialCacheHinted.ToString());
                 
                    // A message is recorded only when the preloaded cache had entries and none of
                    // them was hinted. For example, a count of 5 with 0 hinted records the
                    // interval, while a count of 0 records nothing. It is recorded with isError
                    // false, so it carries Information status.
                    if (recentCollectCache.InitialCacheCount > 0 && recentCollectCache.InitialCacheHinted == 0)
                    {
                        string strFromDate = ConvertDateTimeToUtcFormatString(from);
                        string strToDate = ConvertDateTimeToUtcFormatString(to);
                        System.Diagnostics.Trace.TraceInformation(").");
                        string message = String.Format("Collected events from {0} to {1} (UTC).", strFromDate, strToDate);

                        RecordRepository(logger, message, azureAdSettings.ScopeSettings.Name, false);
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.TraceError(string.Format("Logons Collection error: {0}", ex));
                    RecordRepository(logger, ex.Message, azureAdSettings.ScopeSettings.Name, true);
                }
             };

            // No DisableGraphApiLogons check is made here; only the monitored logon kinds decide
            // whether the action is added.
            if (azureAdSettings.CollectedActionSettings.SuccessfulLogons
                || azureAdSettings.CollectedActionSettings.FailedLogons)
            {
                verifyItemWorkflow.AddWorkItem(new ActionWorkItem(graphApiLogonsAction));
            }
            else
            {
                System.Diagnostics.Trace.TraceInformation("Skipping for Scope = {0}, no monitored actions");
            }
            return verifyItemWorkflow;
        }

        /// <summary>
        /// Converts the value to local time, formats it with the default DateTime.ToString of the
        /// current culture and appends the offset from the zzz format. A zone two hours east of
        /// UTC, for example, gives a suffix of (GMT+02:00).
        /// </summary>
        private static string ConvertDateTimeToUtcFormatString(DateTime utcDateTime)
        {
            var to = utcDateTime.ToLocalTime();
            return to.ToString() + " (GMT" + to.ToString("zzz") + ")";
        }

        /// <summary>
        /// isError chooses both the resource format and the trace level. Errors are logged with
        /// Status.Warning and everything else with Status.Information, so no record built here
        /// carries Error status. Each record is tagged with the scope name and the collector event
        /// source.
        /// </summary>
        private static void RecordRepository(ILogger logger, string message, string scopeName, bool isError)
        {
            string messageText = isError ?
                string.Format(Resources.Resources.GraphApiLogonsCollectionError, message) :
                string.Format(Resources.Resources.GraphApiLogonsCollectionWarning, message);

            Status status = isError ? Status.Warning : Status.Information;

            var record = new ServiceRecord(messageText, scopeName, status, CollectorResources.EventSource);

            if (isError)
            {
                System.Diagnostics.Trace.TraceError(messageText);
            }
            else
            {
                System.Diagnostics.Trace.TraceWarning(messageText);
            }
            logger.LogRecord(record);
        }
    }
}
