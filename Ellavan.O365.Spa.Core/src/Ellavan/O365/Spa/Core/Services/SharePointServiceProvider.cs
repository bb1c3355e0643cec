/*
 * Builds the SharePoint management, subscription and Teams search services for one tenant from a
 * configuration that can be swapped at runtime. Update stores a new configuration, drops the
 * cached authenticated client and marks the Teams search service stale. The next GetDataService or
 * GetConfigurationService call rebuilds that client lazily under syncRoot, and the next
 * GetTeamsSearchService call refreshes the search service with a newly built Graph client and
 * certificate. GetDataService and GetConfigurationService need Update to have run first, because
 * only Update sets the configuration field. The two ICreationPolicy Create methods forward to the
 * public getters, and Dispose releases only the Teams search service.
 */
namespace Ellavan.O365.Spa.Core.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Ellavan.Common.AzureApi;
    using Ellavan.Common.AzureApi.CloudAuthentification;
    using Ellavan.Common.AzureAd;
    using Ellavan.O365.SharePoint.Interfaces.ManagementApi;
    using Ellavan.O365.Spa.Core.Configurations;
    using Ellavan.O365.Spa.Core.Configurations.Interfaces;
    using Ellavan.O365.Spa.Core.Teams;
    using Ellavan.Spa.Common;
    using Ellavan.Spa.Common.Core.Configurations.Interfaces;

    public sealed class SharePointServiceProvider :
        ISharePointServiceProvider,
        ICreationPolicy<CustomResourceWrapper<IManagementDataService>>,
        ICreationPolicy<CustomResourceWrapper<IConfigurationService>>,
        IDisposable
    {
        /// <summary>
        /// Held while the authenticated client, the Teams search service and the Graph client with
        /// its certificates are built, so that concurrent callers do not interleave those builds.
        /// </summary>
        private readonly object syncRoot = new object();

        /// <summary>
        /// Null until Update runs; it is replaced wholesale on each Update.
        /// </summary>
        private IManagedObjectConfiguration managedObjectConfiguration;

        private readonly ApiEndpointConfig endpointConfig;

        private readonly string tenantId;

        private readonly string tenantName;

        /// <summary>
        /// Read once at construction; when false, Teams search falls back to EmptySearchService and
        /// no Graph client or certificates are built.
        /// </summary>
        private readonly bool isTeams;

        private readonly CancellationToken token;

        private IAuthenticatedClient authenticatedClient;

        private IAuthenticatedClient msGraphAuthorizedClient;

        /// <summary>
        /// Filled by GetSpoCertificates; only the first entry is handed to the search service.
        /// </summary>
        private List<ICertificate> msGraphCertificates;

        private ITeamsSearchService teamsSearchService;

        private bool isTeamsSearchServiceOutOfDate;

        public SharePointServiceProvider(
            string itemId,
            string tenantId,
            string tenantName,
            CancellationToken cancellationToken)
        {
            this.tenantId = tenantId;
            this.tenantName = tenantName;
            this.token = cancellationToken;

            // itemId must be GUID text, since Guid.Parse throws on null or malformed input.
            this.endpointConfig = ServiceHelper.GetEndpointConfig(Guid.Parse(itemId));
            this.isTeams = ProductInfo.Get().IsTeams;
        }

        public void Update(IManagedObjectConfiguration configuration)
        {
            this.managedObjectConfiguration = configuration;
            // Clearing the cached client makes the next GetAuthenticatedClient call build one from
            // the new account and app properties.
            this.authenticatedClient = null;
            // An existing search service keeps running with the old settings until
            // GetTeamsSearchService sees this flag.
            this.isTeamsSearchServiceOutOfDate = true;
        }

        CustomResourceWrapper<IManagementDataService>
            ICreationPolicy<CustomResourceWrapper<IManagementDataService>>.Create()
        {
            return this.GetDataService();
        }

        CustomResourceWrapper<IConfigurationService>
            ICreationPolicy<CustomResourceWrapper<IConfigurationService>>.Create()
        {
            return this.GetConfigurationService();
        }

        public CustomResourceWrapper<IManagementDataService> GetDataService()
        {
            // Settings are read on every call, so each new ManagementDataService sees the current
            // configuration, while the authenticated client stays cached until the next Update.
            var account = this.managedObjectConfiguration.ExecuteWithLock(() => this.managedObjectConfiguration.Account);
            var request = this.managedObjectConfiguration.ExecuteWithLock(() => this.managedObjectConfiguration.Configuration.RequestConfiguration);
            var appProperties = this.managedObjectConfiguration.ExecuteWithLock(() => this.managedObjectConfiguration.Configuration.AppProperties);

            var dataService = new ManagementDataService(
                this.GetAuthenticatedClient(),
                account,
                request,
                appProperties,
                this.endpointConfig,
                this.token);

            // Each call returns a new service instance wrapped with Utils.NoDisposeStrategy.
            return new CustomResourceWrapper<IManagementDataService>(dataService, Utils.NoDisposeStrategy);
        }

        public CustomResourceWrapper<IConfigurationService> GetConfigurationService()
        {
            var account = this.managedObjectConfiguration.ExecuteWithLock(() => this.managedObjectConfiguration.Account);
            this.managedObjectConfiguration.ExecuteWithLock(() => this.managedObjectConfiguration.Configuration.AppProperties);

            var dataService = new SubscriptionService(
                  this.GetAuthenticatedClient(),
                  this.endpointConfig);

            return new CustomResourceWrapper<IConfigurationService>(dataService, Utils.NoDisposeStrategy);
        }

        public ITeamsSearchService GetTeamsSearchService()
        {
            // Double-checked creation: the outer test skips the lock once the service exists, and
            // the inner test stops a second thread from creating it again.
            if (this.teamsSearchService == null)
            {
                lock (this.syncRoot)
                {
                    if (this.teamsSearchService == null)
                    {
                        this.teamsSearchService = this.CreateTeamsSearchService();
                        // A service that was just created already holds the current settings, so
                        // it needs no refresh.
                        this.isTeamsSearchServiceOutOfDate = false;
                    }
                }
            }

            if (!this.isTeamsSearchServiceOutOfDate)
            {
                return this.teamsSearchService;
            }

            // Rebuilds the Graph client and reloads certificates; for a non-Teams product this
            // returns early and leaves both fields unchanged.
            this.GetMsGraphAuthorizedClient();

            // The null-conditional handles the non-Teams case, where the certificate list was
            // never assigned and the certificate passed on is null.
            var certificate = this.msGraphCertificates?.First();
            this.teamsSearchService.Update(this.msGraphAuthorizedClient, certificate, this.endpointConfig, this.managedObjectConfiguration);
            this.isTeamsSearchServiceOutOfDate = false;

            return this.teamsSearchService;
        }

        private ITeamsSearchService CreateTeamsSearchService()
        {
            if (!this.isTeams)
            {
                // A non-Teams product gets the empty implementation without touching the
                // configuration or certificates.
                return new EmptySearchService();
            }

            this.GetMsGraphAuthorizedClient();
            return new TeamsSearchService(
                this.msGraphAuthorizedClient,
                this.msGraphCertificates.First(),
                this.endpointConfig,
                this.managedObjectConfiguration,
                this.tenantName);
        }

        private IAuthenticatedClient GetAuthenticatedClient()
        {
            // Same double-checked pattern as the search service: the lock is taken only while the
            // client is missing.
            if (this.authenticatedClient == null)
            {
                lock (this.syncRoot)
                {
                    if (this.authenticatedClient == null)
                    {
                        this.CreateAuthenticatedClient();
                    }
                }
            }

            return this.authenticatedClient;
        }

        private void CreateAuthenticatedClient()
        {
            // Monitor locks are re-entrant, so taking syncRoot again here while
            // GetAuthenticatedClient holds it does not deadlock.
            lock (this.syncRoot)
            {
                var account = this.managedObjectConfiguration.ExecuteWithLock(() => this.managedObjectConfiguration.Account);
                var appProperties = this.managedObjectConfiguration.ExecuteWithLock(() => this.managedObjectConfiguration.Configuration.AppProperties);
                var userTenantName = this.managedObjectConfiguration.Configuration.UserTenantName;

                this.authenticatedClient = ServiceHelper.CreateConnection(account, appProperties, userTenantName, this.endpointConfig);
            }
        }

        /// <summary>
        /// Unlike the SharePoint client, this is rebuilt on every call and never cached; both
        /// callers invoke it immediately before they use the Graph client.
        /// </summary>
        private void GetMsGraphAuthorizedClient()
        {
            if (!this.isTeams)
            {
                return;
            }

            lock (this.syncRoot)
            {
                var account = this.managedObjectConfiguration.ExecuteWithLock(() => this.managedObjectConfiguration.Account);
                var certificateSettings = this.managedObjectConfiguration.ExecuteWithLock(() => this.managedObjectConfiguration.Configuration.CertificateSettings);
                var userTenantName = this.managedObjectConfiguration.Configuration.UserTenantName;

                // Certificates are loaded first because the connection is created from them.
                this.msGraphCertificates = this.GetSpoCertificates(certificateSettings);
                this.msGraphAuthorizedClient = ServiceHelper.CreateConnection(account, userTenantName, this.msGraphCertificates, this.endpointConfig, certificateSettings, this.isTeams);
            }
        }

        /// <summary>
        /// A custom certificate registered for this tenant takes precedence; otherwise the tenant's
        /// SPO certificates are fetched with expiry settings given in minutes, so CertExpired 90
        /// becomes a 1.5-hour TimeSpan.
        /// </summary>
        private List<ICertificate> GetSpoCertificates(CertificateSettings certificateSettings)
        {
            var result = new List<ICertificate>();
            if (certificateSettings.CustomCertificates.ContainsKey(this.tenantId))
            {
                var certData = certificateSettings.CustomCertificates[this.tenantId];
                // Gives a one-element list, located by store name and serial number.
                result.Add(Common.CertHelper.GetCustomCertificate(certData.StoreName, certData.Serial));
            }
            else
            {
                result = Common.CertHelper.GetSpoCertificate(
                    this.tenantId,
                    TimeSpan.FromMinutes(certificateSettings.CertExpired),
                    TimeSpan.FromMinutes(certificateSettings.CertExpiredGap));
            }

            return result;
        }

        public void Dispose()
        {
            this.teamsSearchService?.Dispose();
        }
    }
}
