/*
 * Builds the workflow that takes an Azure AD snapshot for one scope and reports how it went.
 * CreateWorkflow queues up to three action work items. The first is the collection item. The
 * second, added only when an error file name is given, writes the logger's status and records to
 * that file. The third resolves the tenant name. The collection item writes tenant metadata and
 * runs the main snapshot collector. It then runs the Teams and membership collectors, which
 * proceed only if the main collection reported success, and finally applies snapshot retention.
 * All items share one lazily created authenticated client and one snapshot time fixed when the
 * workflow is built.
 */
using System;
using System.Linq;
using Ellavan.O365.AzureAd;
using Ellavan.O365.AzureAd.Snapshot;
using Ellavan.Auditing.Services;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.AzureAd;
using Ellavan.Common.AzureApi.Common;
using Ellavan.Common.AzureApiHelper;
using Ellavan.O365.AzureAdResources;
using Ellavan.O365.CloudServices.TenantMetadata;
using System.Collections.Generic;
using System.Diagnostics;
using Ellavan.Common.AzureApi;
using Ellavan.O365.AzureAd.AzureAdHelper;
using Ellavan.O365.AzureAd.ConfigurationServerHelpers;
using Ellavan.Common.Services.Threading;
using Ellavan.Common.NationalClouds;

namespace Ellavan.O365.AzureAd.Workflow.Managers
{
    public class SnapshotWorkflowManager
    {
        private readonly AzureAdSettings _settings;
        private readonly RepositoryAzureAdPathManager _repositoryPathManager;
        private readonly AzureAdCollectorSettings _collectorSettings;
        /// <summary>
        /// Managed-object path of this scope's snapshot repository; the main, Teams and membership
        /// collectors and the retention manager all work under it.
        /// </summary>
        private readonly string _snapshotRepositoryPath;
        private readonly ILogger _logger;
        private readonly string _errorFileName;
        private readonly ApiEndpointConfig _apiEndpointConfig;

        private readonly string _azureSnapshotInstanceId = Ellavan.O365.AzureAdResources.CollectorResources.SnapshotInstanceId;
        /// <summary>
        /// Cached client, null until GetAuthenticatedClient first runs.
        /// </summary>
        private IAuthenticatedClient _authenticatedClient;

        /// <summary>
        /// Every path is derived from the short-term archive path, so settings, its
        /// CommonSettings.AuditArchive and ScopeSettings must be non-null or construction throws
        /// NullReferenceException. No client is created here.
        /// </summary>
        public SnapshotWorkflowManager(
            AzureAdSettings settings,
            AzureAdCollectorSettings collectorSettings,
            ILogger logger,
            string errorFileName = null)
        {
            _settings = settings;
            _collectorSettings = collectorSettings;
            _logger = logger;
            _errorFileName = errorFileName;
            _repositoryPathManager = new RepositoryAzureAdPathManager(settings.CommonSettings.AuditArchive.ShortTermArchivePath);
            var snapshotRepositoryPathManager = new Ellavan.O365.AzureAd.Snapshot.SnapshotRepositoryPathManager(settings.ScopeSettings.Id, settings.CommonSettings.AuditArchive.ShortTermArchivePath);
            _snapshotRepositoryPath = snapshotRepositoryPathManager.GetManagedObjectPath();
            // Endpoint configuration comes from the audit system path and the scope id and is
            // reused for every client this manager creates.
            _apiEndpointConfig = ApiEndpointConfigFactory.Create(_repositoryPathManager.GetAuditSystemPath(), settings.ScopeSettings.Id);
        }

        /// <summary>
        /// True when the scope's audited system id equals the Azure AD system GUID;
        /// AddTeamsSnapshotCollector uses it to choose how the Teams client is obtained.
        /// </summary>
        private bool IsAzureAdAuditedSystem()
        {
            return _settings.ScopeSettings.AuditedSystemId == AzureAdConfigurationProvider.AzureAdAuditedSystemGuid;
        }

        /// <summary>
        /// Creates the audit-system client on the first call and returns that same instance
        /// afterwards. The collection, Teams, membership and tenant-resolve steps therefore share
        /// one client and one connection cache file.
        /// </summary>
        private IAuthenticatedClient GetAuthenticatedClient()
        {
            if (_authenticatedClient == null)
            {
                _authenticatedClient = AuthenticatedClientManager.CreateAuditSystemAuthenticatedClient(_settings.ScopeSettings, _collectorSettings.GraphApiConnectionSettings, _apiEndpointConfig,
                    _repositoryPathManager.GetConnectionCacheFile(), false);
            }
            return _authenticatedClient;
        }

        public IWorkflow CreateWorkflow()
        {
            Trace.TraceInformation("Create workflow for '{0}'", this._settings.ScopeSettings.Id.ToString());

            var workflow = new Auditing.Workflow.Workflow(true);

            // Captured when the workflow is built, not when the item runs; the same value goes
            // into the collector result and into the status written to the error file.
            var snapshotTime = DateTime.UtcNow;
            var snapshotWorkItem = new ActionWorkItem(() =>
            {
                Trace.TraceInformation("Starting Azure Data collection");
                // An exception from metadata writing, the main collector or retention is caught
                // here and logged under the general event source, so it does not leave this work
                // item.
                try
                {
                    var client = GetAuthenticatedClient();
                    // The retention worker needs the client's tenant name, so the client is
                    // created before any other step of this item.
                    var worker = new SnapshotTempRetentionWorker(new SnapshotTempRetentionSettings
                    {
                        ScopeItemId = this._settings.ScopeSettings.Id,
                        ShortTermArchivePath = this._settings.CommonSettings.AuditArchive.ShortTermArchivePath,
                        TenantName = client.TenantName
                    });
                    worker.Start();

                    var repositoryPathManager = new RepositoryPathManager(_settings.ScopeSettings.Id, _settings.CommonSettings.AuditArchive.ShortTermArchivePath, new AzureAdTenantRepositoryMapper(_settings.CommonSettings.AuditArchive.ShortTermArchivePath));
                    // Records the tenant name as the organizational unit; the using block disposes
                    // the storage right after this single write.
                    using (var tenantMetadataStorage = TenantMetadataStorage.Create(_settings.ScopeSettings.Id, repositoryPathManager.GetBaseManagedObjectPath()))
                    {
                        tenantMetadataStorage.Write(new TenantMetadataContainer() { OrganizationalUnit = client.TenantName });
                    }

                    Trace.TraceInformation("Starting Azure Data collection");

                    IProcessor<IGraphUser> processor = null;
                    var user = new Snapshot.SnapshotCollector.GraphObjectFilteringProcessor<IGraphUser>();
                    var licenseUsageManager = new Snapshot.SnapshotCollector.AzureAdLicenseUsageManager(AzureAdConfigurationProvider.AzureAdAuditedSystemGuid, _settings.ScopeSettings.Id);
                    // The user processor wraps the filtering processor with the active-user
                    // counter as pre-processing; the counter is tied to a license usage manager
                    // for the Azure AD audited system and this scope.
                    processor = new ProcessorWithPreProcessing<IGraphUser>(user, new Snapshot.SnapshotCollector.ActiveUserCounter(licenseUsageManager));

                    // The returned bool gates the Teams and membership steps through the result
                    // object below. A thrown exception instead skips those steps and retention.
                    bool collectingStatus = new AzureAdSnapshotCollector(_settings, _snapshotRepositoryPath, _logger, client, _collectorSettings.GraphApiConnectionSettings, snapshotTime, processor).Collect();

                    var snapshotCollectorResult = new AzureAdSnapshotCollectorResult { Result = collectingStatus, SnapshotTime = snapshotTime };

                    // Teams runs before membership, and each method catches its own exceptions, so
                    // a Teams failure does not stop membership collection or retention.
                    AddTeamsSnapshotCollector(snapshotCollectorResult);

                    AddMembershipSnapshotCollector(snapshotCollectorResult);

                    Trace.TraceInformation("Azure Data collection Completed");
                    // Retention runs whenever no exception escaped the steps above, including when
                    // the main collector returned false.
                    var snapshotRetentionManager = new SnapshotRetentionManager(_snapshotRepositoryPath, _collectorSettings);
                    snapshotRetentionManager.DoRetention();
                }
                catch (Exception ex)
                {
                    LogError(ex.Message);
                }

                Trace.TraceInformation("Azure Data collection Ended");
            }, null);

            workflow.AddWorkItem(snapshotWorkItem);

            // The status item is added second, after the collection item, so the records it reads
            // include errors that item logged.
            if (!string.IsNullOrEmpty(_errorFileName))
            {
                Trace.TraceInformation("SnapshotWorkflowManager: write execution result to file. Path '" + _errorFileName);
                workflow.AddWorkItem(
                    new ActionWorkItem(() =>
                    {
                        try
                        {
                            Trace.TraceInformation("Write execution result to file: " + _errorFileName);
                            // A logger that is not an ILoggerReader makes this cast throw
                            // InvalidCastException; the catch below only traces it.
                            var status = CompositeExecutorHelper.GetStatus((ILoggerReader)this._logger);
                            status.Time = snapshotTime;
                            var records = ((ILoggerReader)this._logger).GetRecords().ToList();
                            status.ServiceRecords = new List<ServiceRecord>(records);
                            var statusClient = new IpcWorkflowResultStatusClient(_errorFileName);
                            statusClient.SetStatus(status);
                        }
                        catch (Exception ex)
                        {
                            Trace.TraceError("Write execution result to file failed: " + ex);
                        }
                    }, null));
            }
            else
            {
                Trace.TraceInformation("SnapshotWorkflowManager: parameter errorFileName neither token nor file path. Write execution result to file ignored.");
            }

            // Added last, and it resolves the tenant name through the cached client, so no new
            // client is made if collection already created one. Exceptions here are not caught in
            // this lambda.
            workflow.AddWorkItem(
                new ActionWorkItem(() =>
                {
                    var accountValidator = new AccountTenantResolver(_settings.ScopeSettings,
                                                                       this._repositoryPathManager.GetAuditSystemPath());
                    accountValidator.ResolveTenantName(this.GetAuthenticatedClient());
                }, null));

            return workflow;
        }

        /// <summary>
        /// Runs Teams collection after the main snapshot. For an Azure AD audited system, a
        /// monitoring plan with Teams configuration must be found for the client's connection. For
        /// other systems that search is skipped. Both cases also need a successful main result and
        /// Teams collecting enabled in the settings read from the short-term archive path.
        /// </summary>
        private void AddTeamsSnapshotCollector(AzureAdSnapshotCollectorResult azureDataCollectorResult)
        {
            CommonContainerConfiguration monitoringPlan = null;
            var isNotAzureAdAuditedSystem = !IsAzureAdAuditedSystem();
            try
            {
                // Short-circuit: for a non-Azure AD system the plan search is never called and
                // monitoringPlan stays null. That is why the client choice below only dereferences
                // it in the Azure AD branch.
                if (isNotAzureAdAuditedSystem || MonitoringPlanSearcher.TryGetTeamsConfigurationByConnection(GetAuthenticatedClient(), out monitoringPlan))
                {
                    Trace.TraceInformation("Monitoring plan has enabled Teams data collecting");

                    if (azureDataCollectorResult == null || !azureDataCollectorResult.Result)
                    {
                        Trace.TraceInformation("Teams Collection: Azure Data Collection fail, skip Teams data collection");
                        return;
                    }
                    var settings = AzureAdTeamsSettingsManager.GetSettings(_settings.CommonSettings.AuditArchive.ShortTermArchivePath);
                    if (!settings.TeamsCollectingEnabled)
                    {
                        Trace.TraceInformation("Teams Collection: Teams collecting disabled, skip Teams data collection");
                        return;
                    }

                    // Non-Azure AD systems reuse the cached client. Azure AD systems build a
                    // separate MsGraphApp client from the plan's first scope settings; an empty
                    // list makes First throw into the general catch.
                    var teamsClient = isNotAzureAdAuditedSystem
                        ? GetAuthenticatedClient()
                        : AuthenticatedClientManager.CreateAuthenticatedClient(monitoringPlan.ScopeCommonSettings.First(), _collectorSettings.GraphApiConnectionSettings,
                            _apiEndpointConfig,
                            _repositoryPathManager.GetConnectionCacheFile(), AzureApplicationType.MsGraphApp);

                    var teamsCollector = new AzureAdTeamsCollector(new AzureAdTeamsCollectorSettings
                    {
                        AzureAdSettings = _settings,
                        TeamsSettings = settings,
                        SnapshotDirectory = _snapshotRepositoryPath,
                        AuthenticatedClient = teamsClient,
                        GraphApiConnectionSettings = _collectorSettings.GraphApiConnectionSettings,
                        SnapshotCollectorResult = azureDataCollectorResult
                    });

                    teamsCollector.Collect();

                    Trace.TraceInformation("Teams Collection Completed");
                }
            }
            catch (Common.AzureApi.GraphApi.AzureAdAuthenticationException ex)
            {
                string errorStr = null;

                if (_settings.ScopeSettings.CredentialsType == CredentialsType.Basic)
                {
                    errorStr = string.Format(Resources.Resources.TeamsBasicAuthValidationExceptionRoles, this._settings.ScopeSettings.AccountInfo.UserName);
                }
                else
                {
                    errorStr = ex.Message;
                }

                Trace.TraceError(errorStr);
                LogTeamsError(errorStr);
            }
            catch (Exception ex)
            {
                // Traced with the full exception but logged with only the message, under the Teams
                // event source.
                Trace.TraceError("Teams Collection Completed due to: {0}", ex.ToString());
                LogTeamsError(ex.Message);
            }
        }

        /// <summary>
        /// Runs membership collection only if the main snapshot succeeded and membership collecting
        /// is enabled in the settings read from the short-term archive path. Any exception is
        /// caught, traced and logged under the general event source.
        /// </summary>
        private void AddMembershipSnapshotCollector(AzureAdSnapshotCollectorResult azureDataCollectorResult)
        {
            try
            {
                Trace.TraceInformation("Membership Collection: Starting Membership data collection");

                if (azureDataCollectorResult == null || !azureDataCollectorResult.Result)
                {
                    Trace.TraceInformation("Membership Collection: Azure Data Collection fail, skip Membership data collection");
                    return;
                }

                AzureAdMembershipSettings settings = AzureAdMembershipSettingsManager.GetSettings(_settings.CommonSettings.AuditArchive.ShortTermArchivePath);

                if (!settings.MembershipCollectingEnabled)
                {
                    Trace.TraceInformation("Membership Collection: Membership collecting disabled, skip Membership data collection");
                    return;
                }

                var membershipCollector = new AzureAdMembershipCollector(new AzureAdMembershipCollectorSettings
                {
                    AzureAdSettings = _settings,
                    MembershipSettings = settings,
                    SnapshotDirectory = _snapshotRepositoryPath,
                    AuthenticatedClient = GetAuthenticatedClient(),
                    GraphApiConnectionSettings = _collectorSettings.GraphApiConnectionSettings,
                    ErrorLogger = LogError,
                    SnapshotCollectorResult = azureDataCollectorResult
                });

                membershipCollector.Collect();

                Trace.TraceInformation("Membership Collection Completed");
            }
            catch (Exception ex)
            {
                Trace.TraceError("Membership Collection: Membership collection failed {0}", ex);
                LogError(ex.Message);
            }
        }
        /// <summary>
        /// Same as LogError, but the record carries the Teams event source.
        /// </summary>
        private void LogTeamsError(string errorMessage)
        {
            LogError(errorMessage, CollectorResources.TeamsEventSource);
        }

        private void LogError(string errorMessage)
        {
            LogError(errorMessage, CollectorResources.EventSource);
        }

        /// <summary>
        /// Inserts the message into the snapshot-collecting error template and logs it as a failure
        /// record for the scope's name and the given event source.
        /// </summary>
        private void LogError(string errorMessage, string eventSource)
        {
            this._logger.LogRecord(new ServiceRecord(string.Format(Resources.Resources.AzureSnapshotCollectingError, errorMessage), this._settings.ScopeSettings.Name, Status.Failure, eventSource));
        }
    }
}
