/*
 * Wraps a TeamSearcher for one tenant. The constructor builds a cloud connection from the managed
 * object's account, the client certificate and the endpoint settings, resolves the SharePoint
 * admin URL, and subscribes to team change events, which are only logged. Update rebuilds the
 * connection and hands it to the same searcher, keeping the subscription. Refresh, per-site team
 * lookup and the SC-list dump all go through the searcher's Begin/End pairs; the lookup and the
 * dump call End at once and so complete before returning. Two small types route event log writes
 * to a TeamsEventLogProcessor's WriteSitEvent, one writer per factory Create call.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Text;

using Common.Logging;

using Ellavan.Common.AzureAd;
using Ellavan.Common.AzureApi;
using Ellavan.O365.Spa.AzureApi;
using Ellavan.O365.Spa.Core.Configurations;
using Ellavan.O365.Spa.GroupMembers;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Configurations.Interfaces;
using static Ellavan.Spa.Common.Utils;
// Both Azure API libraries declare CloudConnection; the team searcher takes 119's (Ellavan.O365.Spa.AzureApi).
using CloudConnection = Ellavan.O365.Spa.AzureApi.CloudConnection;
using CloudAuthentification = Ellavan.Common.AzureApi.CloudAuthentification;

namespace Ellavan.O365.Spa.Core.Teams
{
    public class TeamsSearchService : ITeamsSearchService, IDisposable
    {
        private static readonly ILog Logger = LogManager.GetCurrentClassLogger();

        private IAuthenticatedClient connection;
        /// <summary>
        /// Replaced together with connection and configuration by Update; GetSharepointAdmin and
        /// CreateCloudConnection read apiConfig from this field, not from a parameter.
        /// </summary>
        private ApiEndpointConfig apiConfig;
        private IManagedObjectConfiguration configuration;
        /// <summary>
        /// Fixed at construction; Update cannot change it, so a generated admin URL always uses
        /// this tenant name.
        /// </summary>
        private readonly string tenantName;
        /// <summary>
        /// Created once and reused: Update reconfigures this instance instead of replacing it, so
        /// the event subscription made in the constructor stays attached.
        /// </summary>
        private readonly TeamSearcher teamSearcher;

        public TeamsSearchService(IAuthenticatedClient connection, CloudAuthentification.ICertificate certificate, ApiEndpointConfig apiConfig,
            IManagedObjectConfiguration configuration, string tenantName)
        {
            this.connection = connection;
            this.apiConfig = apiConfig;
            this.configuration = configuration;
            this.tenantName = tenantName;

            // Must follow the field assignments above: with no AdminUrl configured,
            // GetSharepointAdmin builds the URL from this.tenantName and this.apiConfig.
            var sharepointAdminUrl = this.GetSharepointAdmin(configuration.Configuration);
            var cloudConnection = this.CreateCloudConnection(connection, certificate, configuration);
            this.teamSearcher = new TeamSearcher(cloudConnection, apiConfig.MicrosoftGraphEndpoint, sharepointAdminUrl, Logger);
            // Paired with the unsubscribe in Dispose.
            this.teamSearcher.TeamChangedEvent += this.TeamSearcher_TeamChangedEvent;
        }
        /// <summary>
        /// Only logs: when both values are present the change is logged as a failed add, a new
        /// value alone as an added team, an old value alone as a removed team; if neither is
        /// present nothing is logged.
        /// </summary>
        private void TeamSearcher_TeamChangedEvent(object sender, KeyValuePair<string, TeamInfo>? oldValue, KeyValuePair<string, TeamInfo>? newValue)
        {
            if (oldValue.HasValue && newValue.HasValue)
            {
                Logger.Info("Failed to add Team with SP Url = " + ToInfoString(oldValue) + ", as was SP Url = " + ToInfoString(newValue));
            }
            else if (newValue.HasValue)
            {
                Logger.Info("Team has added with SP Url = " + ToInfoString(newValue));
            }
            else if (oldValue.HasValue)
            {
                Logger.Info("Team has removed with SP Url = " + ToInfoString(oldValue));
            }
        }
        /// <summary>
        /// A null entry yields a fixed placeholder; a null TeamInfo still formats, with empty
        /// fields, because of the null-conditional reads, so key k with a null value gives "{ Team
        /// k () Id:  GroupMail:   DefaultChannel:  }". Doubled braces print literal braces.
        /// </summary>
        private string ToInfoString(KeyValuePair<string, TeamInfo>? keyValue)
        {
            if (!keyValue.HasValue)
            {
                return "{ No Team Info }";
            }

            var teamInfo = keyValue.Value;
            return string.Format("{{ Team {0} ({1}) Id: {2} GroupMail: {3}  DefaultChannel: {4} }}"
                , teamInfo.Key, teamInfo.Value?.Name, teamInfo.Value?.Id, teamInfo.Value?.GroupMail, teamInfo.Value?.DefaultChannel);
        }


        /// <summary>
        /// Swaps in new credentials and endpoints without recreating the searcher; the tenant name
        /// kept from construction is reused if the admin URL has to be generated.
        /// </summary>
        public void Update(IAuthenticatedClient connection, CloudAuthentification.ICertificate certificate, ApiEndpointConfig apiConfig, IManagedObjectConfiguration configuration)
        {
            this.connection = connection;
            this.apiConfig = apiConfig;
            this.configuration = configuration;

            // Runs after apiConfig is reassigned, so a generated URL uses the new SharePoint
            // domain.
            var sharepointAdminUrl = this.GetSharepointAdmin(configuration.Configuration);
            var cloudConnection = this.CreateCloudConnection(connection, certificate, configuration);
            this.teamSearcher.Update(cloudConnection, apiConfig.MicrosoftGraphEndpoint, sharepointAdminUrl, Logger);
        }

        /// <summary>
        /// Prefers the configured AdminUrl; a null or empty value falls back to a URL generated
        /// from tenantName and the endpoint's SharePoint domain.
        /// </summary>
        private string GetSharepointAdmin(Ellavan.O365.Spa.Core.Configurations.Interfaces.Configuration configuration)
        {
            var config = configuration;
            if (string.IsNullOrEmpty(config.AdminUrl))
            {
                var sharepointDomain = this.apiConfig.SharepointDomain;
                return Ellavan.O365.Spa.Core.Common.RequestHelper.GenerateSharepointAdminUrlFromTenantName(this.tenantName, sharepointDomain);
            }

            return config.AdminUrl;
        }
        /// <summary>
        /// Builds the connection that TeamSearcher uses. One error handler and one request-options
        /// object are shared by the connection options and the token options. The 300000 ms values
        /// are 5 minutes for request timeouts; 60000 ms is 60 seconds for the web request timeout
        /// and for the token's minimum gap before expiration.
        /// </summary>
        private CloudConnection CreateCloudConnection(IAuthenticatedClient connection, CloudAuthentification.ICertificate cloudCertificate, IManagedObjectConfiguration configuration)
        {
            var errorHandler = new AzureCloudErrorHandler(10, 10, TimeSpan.FromMilliseconds(300000), Logger);
            var requestOptions = new RequestOptions { TimeOut = TimeSpan.FromMilliseconds(60000) };
            var managedObjectAccount = configuration.Account;
            string userName;
            SecureString userPassword;
            // A service account supplies both user name and password; any other account type gets
            // an empty user name, but its password is still passed as the secret.
            if (managedObjectAccount.AccountType == Account.Type.ServiceAccount)
            {
                userName = managedObjectAccount.UserName;
                userPassword = SecureStringExtensions.ToSecureString(managedObjectAccount.Password);
            }
            else
            {
                userName = string.Empty;
                userPassword = SecureStringExtensions.ToSecureString(managedObjectAccount.Password);
            }
            // Tenant and client id come from the authenticated client; the certificate is passed
            // through as given.
            var cloudOptions = new CloudConnectionOptions
            {
                Tenant = connection.Tenant,
                ClientAppId = connection.ClientId,
                UserName = userName,
                Secret = userPassword,
                RequestTimeout = TimeSpan.FromMilliseconds(300000),
                WebRequestOptions = requestOptions,
                ErrorHandler = errorHandler,
                Certificate = cloudCertificate
            };
            // Token requests use the Azure AD authentication endpoint from the apiConfig field,
            // which the caller sets before this method runs.
            var tokenRequestOptions = new TokenRequestOptions(apiConfig.AzureADAuthenticationEndpoint)
            {
                MinGapBeforeExpiration = TimeSpan.FromMilliseconds(60000),
                ErrorHandler = errorHandler,
                RequestTimeout = TimeSpan.FromMilliseconds(300000),
                WebRequestOptions = requestOptions
            };

            var cloudConnection = new CloudConnection(cloudOptions, tokenRequestOptions, Logger);
            return cloudConnection;
        }
        /// <summary>
        /// Starts a refresh with no callback or state; the caller must pass the returned result to
        /// EndRefresh to complete it.
        /// </summary>
        public IAsyncResult BeginRefresh()
        {
            var asyncResult = this.teamSearcher.BeginRefresh(null, null);
            return asyncResult;
        }
        public void EndRefresh(IAsyncResult asyncResult)
        {
            this.teamSearcher.EndRefresh(asyncResult);
        }
        /// <summary>
        /// Runs one search to completion: the query carries the site URL and time, the searcher
        /// reports back through OnSearchResult, and Result stays null if no result is reported.
        /// </summary>
        public TeamInfo GetTeamInfo(string siteUrl, DateTime time)
        {
            var teamQuery = new TeamSearchQuery();
            teamQuery.SetSiteCollectionUrl(siteUrl);
            teamQuery.SetTimeStamp(time);
            // A one-element batch; EndSearch on the next line completes it before the result is
            // read.
            var asyncResult = this.teamSearcher.BeginSearch(new[] { teamQuery }, null, null);
            this.teamSearcher.EndSearch(asyncResult);

            return teamQuery.Result;
        }
        public void Dispose()
        {
            // Unsubscribes first, so no further change events reach this instance once the
            // searcher is disposed.
            this.teamSearcher.TeamChangedEvent -= this.TeamSearcher_TeamChangedEvent;
            this.teamSearcher?.Dispose();
        }

        /// <summary>
        /// Fetches the searcher's SC list and writes it as a single Info entry: a header, a blank
        /// line from the extra AppendLine, then one ToInfoString line per entry.
        /// </summary>
        public void LogTeamsInfos()
        {
            var asyncResult = this.teamSearcher.BeginGetScList(null, null);
            var scList = this.teamSearcher.EndGetScList(asyncResult);

            var builder = new StringBuilder("Current SC-List:\n");
            builder.AppendLine();

            foreach (var item in scList)
            {
                builder.AppendLine(this.ToInfoString(item));
            }

            Logger.Info(builder.ToString());
        }
        /// <summary>
        /// Single-use query object: the service sets URL and time before the search, the searcher
        /// reads them through the read-only ITeamQuery properties and writes back through
        /// OnSearchResult. SiteCollectionId is always null, so the query is described by URL and
        /// time alone.
        /// </summary>
        private sealed class TeamSearchQuery : ITeamQuery
        {
            private DateTime timeStamp;
            private string siteCollectionUrl;
            private TeamInfo result;

            public DateTime TimeStamp { get { return this.timeStamp; } }
            public void SetTimeStamp(DateTime value)
            {
                this.timeStamp = value;
            }

            public string SiteCollectionUrl { get { return this.siteCollectionUrl; } }
            public void SetSiteCollectionUrl(string value)
            {
                this.siteCollectionUrl = value;
            }

            public string SiteCollectionId { get { return null; } }

            public TeamInfo Result { get { return this.result; } }
            private void SetResult(TeamInfo value)
            {
                this.result = value;
            }

            public void OnSearchResult(TeamInfo value)
            {
                this.SetResult(value);
            }
        }
    }

    /// <summary>
    /// Forwards every event to the processor's WriteSitEvent with the same arguments; Dispose
    /// releases nothing, and the processor is not disposed here.
    /// </summary>
    public class TeamsSitEventLogWriter : IEventLogWriter, IDisposable
    {
        private readonly TeamsEventLogProcessor processor;

        public TeamsSitEventLogWriter(TeamsEventLogProcessor processor)
        {
            this.processor = processor;
        }
        public void WriteEvent(long id, int category, System.Diagnostics.EventLogEntryType type, string[] parameters)
        {
            this.processor.WriteSitEvent(id, category, type, parameters);
        }
        public void Dispose()
        {
        }
    }
    /// <summary>
    /// Each Create returns a new writer; all writers from one factory share its processor.
    /// </summary>
    public class TeamsSitEventLogWriterFactory : ICreationPolicy<IEventLogWriter>
    {
        private readonly TeamsEventLogProcessor processor;

        public TeamsSitEventLogWriterFactory(TeamsEventLogProcessor processor)
        {
            this.processor = processor;
        }
        public IEventLogWriter Create()
        {
            var value = new TeamsSitEventLogWriter(this.processor);
            return value;
        }
    }
}
