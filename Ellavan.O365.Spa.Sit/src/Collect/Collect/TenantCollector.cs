/*
 * Collects tenant-level data from SharePoint Online: the tenant object, with one directory setting
 * read through Microsoft Graph, and the list of site collections to snapshot. Site listings are
 * paged for personal and non-personal sites separately, filtered by the exclude list, the include
 * list and the configured site types, optionally narrowed to sites backed by a team, then re-read
 * one by one for their sharing domain restrictions. Requests go through ExecuteRequest and
 * ExecuteAndParseRequest, and every step shares the configuration, endpoint settings and Graph
 * connection given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Common.AzureAd;
using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureApi.CloudAuthentification;
using Ellavan.Common.MicrosoftGraph;
using Ellavan.Common.MicrosoftGraph.MsGraphDataModel;
using Ellavan.Common.MsGraphConnectionHelper;
using Ellavan.Common.MsGraphConnectionHelper.Connection;
using Ellavan.O365.Spa.AzureApi;
using CloudConnection = Ellavan.O365.Spa.AzureApi.CloudConnection;
using Ellavan.O365.Spa.Core.Application.MsGraph;
using Ellavan.O365.Spa.Core.Common;
using Ellavan.O365.Spa.Core.Services;
using Ellavan.O365.Spa.GroupMembers;
using Ellavan.O365.Spa.Sit.Collect.Collect;
using Ellavan.O365.Spa.Sit.Collect.Common;
using Ellavan.O365.Spa.Sit.Collect.Configuration;
using Ellavan.O365.Spa.Sit.Collect.JsonModel;
using Ellavan.O365.Spa.Sit.Collect.ObjectModel;
using Ellavan.O365.Spa.Sit.Collect.RequestExecution;
using Ellavan.O365.Spa.Sit.Collect.RequestFactory;
using Ellavan.O365.Spa.Sit.Collect.RequestLibrary;
using Ellavan.O365.Spa.Sit.Collect.Snapshot;
using Ellavan.O365.Spa.Sit.GroupMembership.DirectorySettings;
using CertHelper = Ellavan.O365.Spa.Core.Common.CertHelper;

namespace Ellavan.O365.Spa.Sit.Collect.Collect
{
   internal class TenantCollector : Collector
   {
      /// <summary>
      /// Holds the constructor's spName argument, not spoPrefix; it is used only as the key for
      /// custom certificates and for the SharePoint certificate lookup.
      /// </summary>
      private readonly string _SharePointPrefix;
      /// <summary>
      /// May be null; ReadDirectorySettings then skips the Graph read and the tenant is converted
      /// with null settings.
      /// </summary>
      private readonly CloudConnection _MsGraphConnection;
      private readonly ApiEndpointConfig _ApiEndpointConfig;
      private readonly global::Common.Logging.ILog _Log;

      /// <summary>
      /// spoPrefix goes to the base collector, while spName is kept here; log is passed to the base
      /// and also stored locally.
      /// </summary>
      public TenantCollector(string spoPrefix, string spName, IRequestFactory requestFactory, IRequestExecutor requestExecutor, CollectConfiguration configuration, CloudConnection cloudConnection, ApiEndpointConfig apiConfig, global::Common.Logging.ILog log, System.Threading.CancellationToken token)
         : base(spoPrefix, requestFactory, requestExecutor, configuration, log, token)
      {
         this._SharePointPrefix = spName;
         this._MsGraphConnection = cloudConnection;
         this._ApiEndpointConfig = apiConfig;
         this._Log = log;
      }
      public Tenant GetTenant()
      {
         this._Log.Info(CollectStrings.TenantCollectorGetTenant);
         // GetTenantInner both sends the query and parses the reply, so ExecuteAndParseRequest
         // wraps the whole round trip under the tenant label.
         Tenant tenant = this.ExecuteAndParseRequest(() => this.GetTenantInner(), CollectStrings.TenantCollectorTenant);
         this._Log.Info(CollectStrings.TenantCollectorTenantInfo + tenant.Identity);
         return tenant;
      }
      private Tenant ParseTenantFromJsonTenant(string respond, string prefix)
      {
         this._Log.Debug(CollectStrings.ParseTenant + prefix);
         this._Log.Debug(respond);
         // ParseResponse turns the raw reply into typed objects keyed by property name; only the
         // tenant entry is read from it.
         IDictionary<string, JsonTypedObject> jsonTypedObjects = ParseResponse(respond, prefix, CollectStrings.TenantPropertyName);
         JsonTenant jsonTenant = GetValue<JsonTenant>(CollectStrings.TenantPropertyName, jsonTypedObjects);
         // Directory settings are read only after the tenant JSON has parsed, so a malformed reply
         // fails before any Graph call is made.
         DirectorySettings directorySettings = ReadDirectorySettings();
         Tenant returnObj = JsonObjectConverter.Convert(jsonTenant, directorySettings);
         return returnObj;
      }

      private DirectorySettings ReadDirectorySettings()
      {
         if (_MsGraphConnection == null)
         {
            return null;
         }

         var directorySetting = new DirectorySettings();
         var qualifiedSettingReader = new QualifiedSettingReader(this._MsGraphConnection, this._ApiEndpointConfig.MicrosoftGraphEndpoint, this._Log);
         // Begin and End are called back to back, so the read finishes here before its result is
         // cast to bool.
         IAsyncResult asyncResult = qualifiedSettingReader.BeginRead(QualifiedDirectorySettings.AllowGuestsToAccessO365GroupContent, null, null);
         directorySetting.AllowGuestsToAccessO365GroupContent = (bool)qualifiedSettingReader.EndRead(QualifiedDirectorySettings.AllowGuestsToAccessO365GroupContent, asyncResult);

         return directorySetting;
      }

      public IReadOnlyCollection<SiteInfo> GetSiteInfos(Tenant tenant, bool includePersonalSites)
      {
         this._Log.Info(CollectStrings.LabelTenantCollectGetSites + tenant.Identity);

         // Both full listings are loaded before any filtering; each uses its own paged query.
         IReadOnlyCollection<JsonSiteProperty> siteFilesPersonal = this.GetSiteProperties(true);

         IReadOnlyCollection<JsonSiteProperty> siteFilesNotPersonal = this.GetSiteProperties(false);

         List<SiteInfo> siteInfos = this.ConvertSiteInfos(siteFilesPersonal, siteFilesNotPersonal);
         if (includePersonalSites)
         {
            // With includePersonalSites set, the list is replaced by only those sites whose URL
            // matches a team, and every other site is dropped.
            siteInfos = this.AppendAdditionSiteInfo(siteInfos);
         }

         // Sends one extra request per remaining site; the admin site added below is not part of
         // this pass.
         this.UpdateSharingDomainRestrictions(siteInfos);

         // The admin site is appended only when personal sites are not requested and the
         // configured site types include the Admin flag; every other case only logs the skip.
         if (!includePersonalSites && (SitConfiguration.SiteType & ScType.Admin) == ScType.Admin)
         {
            siteInfos.Add(this.GetAdminSite());
         }
         else
         {
            this._Log.Info(CollectStrings.LabelTenantSkipAdminSite);
         }

         this._Log.Info(string.Format(CollectStrings.LabelTenantSitesInfoCount, tenant.Identity, siteInfos.Count));

         return siteInfos;
      }

      private SiteInfo GetAdminSite()
      {
         // Reads the site properties for this collector's own Url and tags the result as the admin
         // site.
         IDictionary<string, JsonTypedObject> jsonTypedObject = this.ExecuteAndParseRequest(RequestLibrary.RequestLibrary.GetSitePropertyByUrl(this.Url), CollectStrings.SitePropertyName, CollectStrings.TenantCollectGetAdminSites);
         SiteInfo additionSite = ConvertJsonSite(GetValue<JsonSiteProperty>(CollectStrings.SitePropertyName, jsonTypedObject), SiteType.Admin);
         this._Log.Info(string.Format(CollectStrings.LabelTenantInclude, additionSite.Url, additionSite.SiteType));

         return additionSite;
      }

      private SiteInfo GetAdditionSiteInfo(string url, SiteType siteType)
      {
         // Any failure, from the request or from the conversion, is logged as a warning and turned
         // into null instead of propagating.
         try
         {
            string errorMessage = CollectStrings.TenantCollectGetSharingDomainRestrictionsError + url + '.';
            IDictionary<string, JsonTypedObject> jsonTypedObject = this.ExecuteAndParseRequest(RequestLibrary.RequestLibrary.GetSitePropertyByUrl(url), CollectStrings.SitePropertyName, errorMessage); //May throw
            SiteInfo additionSite = ConvertJsonSite(GetValue<JsonSiteProperty>(CollectStrings.SitePropertyName, jsonTypedObject), siteType); //May throw
            return additionSite;
         }
         catch (Exception ex)
         {
            this._Log.Warn(string.Format(CollectStrings.LabelTenantCollectGetSharingDomainRestrictionsWarn, url, ex));
            return null; //return null to indicate an error
         }
      }

      private void UpdateSharingDomainRestrictions(IReadOnlyCollection<SiteInfo> sites)
      {
         foreach (var site in sites)
         {
            // A site whose re-read failed keeps the sharing values from the bulk listing; only the
            // three sharing fields are copied over.
            SiteInfo additionSite = this.GetAdditionSiteInfo(site.Url, site.SiteType);
            if (additionSite != null)
            {
               site.SharingDomainRestrictionMode = additionSite.SharingDomainRestrictionMode;
               site.SharingAllowedDomainList = additionSite.SharingAllowedDomainList;
               site.SharingBlockedDomainList = additionSite.SharingBlockedDomainList;
            }
         }
      }

      private IReadOnlyCollection<JsonSiteProperty> GetSiteProperties(bool isPersonalSites)
      {
         // Paging starts at "0" and follows NextStartIndexFromSharePoint until it comes back null;
         // replies carrying "100", then "200", then null give three requests whose items are
         // appended in order.
         string nextStartIndexFromSharePoint = "0";

         List<JsonSiteProperty> siteJsons = new List<JsonSiteProperty>();

         while (nextStartIndexFromSharePoint != null) //if nextStartIndexFromSharePoint has no value - stop iteration
         {
            // Checked before each page, so a cancelled run stops between requests with
            // OperationCanceledException.
            this.token.ThrowIfCancellationRequested();

            JsonSiteProperties siteJsonsProperties = this.ExecuteAndParseRequest(() => this.GetSiteProperty(nextStartIndexFromSharePoint, isPersonalSites), CollectStrings.LabelGetSiteProperty);

            nextStartIndexFromSharePoint = siteJsonsProperties.NextStartIndexFromSharePoint;

            siteJsons.AddRange(siteJsonsProperties._Child_Items_);
         }

         return siteJsons;
      }

      /// <summary>
      /// Parses one page of the site listing; the overload above calls it through GetSiteProperty.
      /// </summary>
      private JsonSiteProperties GetSiteProperties(string respond, string prefix)
      {
         this._Log.Debug(CollectStrings.ParseTenant + prefix);
         this._Log.Debug(respond);
         var jsonTypedObjects = ParseResponse(respond, prefix, CollectStrings.LabelSitesProperty);

         return GetValue<JsonSiteProperties>(CollectStrings.LabelSitesProperty, jsonTypedObjects);
      }

      private List<SiteInfo> ConvertSiteInfos(IReadOnlyCollection<JsonSiteProperty> personalSiteInfos, IReadOnlyCollection<JsonSiteProperty> siteInfos)
      {
         var sites = new List<SiteInfo>();
         // Records every non-personal URL, including omitted ones, so a personal entry with the
         // same URL is skipped even when its non-personal twin was filtered out. Matching uses the
         // default case-sensitive string comparison.
         var siteUrls = new HashSet<string>();
         foreach (var siteInfo in siteInfos)
         {
            string siteUrl = siteInfo.Url.ToString();
            siteUrls.Add(siteUrl);
            if (this.CheckOmitSite(siteUrl, SiteType.Default))
            {
               sites.Add(ConvertJsonSite(siteInfo, SiteType.Default));
            }
         }
         foreach (JsonSiteProperty personalSiteInfo in personalSiteInfos)
         {
            string url = personalSiteInfo.Url.ToString();
            if (!siteUrls.Contains(url) && this.CheckOmitSite(url, SiteType.Personal))
            {
               sites.Add(ConvertJsonSite(personalSiteInfo, SiteType.Personal));
            }
         }

         return sites;
      }

      /// <summary>
      /// Returns true when the site is to be collected. The exclude list is checked first and
      /// always wins. An exact entry in the include list comes next. Only when the whole tenant is
      /// selected do the configured site-type flags decide. Anything else is not collected.
      /// </summary>
      private bool CheckOmitSite(string url, SiteType siteType)
      {
         if (this.IsInOmitList(url))
         {
            this._Log.Info(string.Format(CollectStrings.LabelTenantOmit, url, siteType));
            return false;
         }

         if (SitConfiguration.IncludeSiteCollections.Contains(url))
         {
            this._Log.Info(string.Format(CollectStrings.LabelTenantInclude, url, siteType));
            return true;
         }

         if (SitConfiguration.AllTenant)
         {
            // Convert maps the SiteType onto the flag type used by SitConfiguration.SiteType, so
            // HasFlag can test it.
            bool siteTypeDetected = SitConfiguration.SiteType.HasFlag(siteType.Convert());
            if (siteTypeDetected)
            {
               this._Log.Info(string.Format(CollectStrings.LabelTenantInclude, url, siteType));
               return true;
            }
            this._Log.Info(string.Format(CollectStrings.LabelTenantOmitType, url, siteType));
            return false;
         }
         
         this._Log.Info(string.Format(CollectStrings.LabelTenantNotIncluded, url, siteType));
         return false;
         
      }

      private static SiteInfo ConvertJsonSite(JsonSiteProperty jsonSite, SiteType siteType)
      {
         JsonSiteProperty jsonPropertySite = jsonSite;
         SiteType scType = siteType;
         SiteInfo siteInfo = JsonObjectConverter.Convert(jsonPropertySite, scType);

         return siteInfo;
      }

      private bool IsInOmitList(string url)
      {
         // Each exclude entry is a wildcard pattern matched against the full URL; an empty exclude
         // list excludes nothing.
         return SitConfiguration.ExcludeSiteCollections.Any(item => OmitHelper.IsMatchWildcard(item, url));
      }

      private List<SiteInfo> AppendAdditionSiteInfo(List<SiteInfo> siteInfos)
      {
         // At least one certificate is required, since both the team connection and the Graph
         // connection take the first one.
         List<ICertificate> certificates = this.GetCertificates();

         IAuthenticatedClient authenticatedClient = this.GetAuthenticatedClient(certificates);

         var siteInfoList = new List<SiteInfo>();

         using (var teamSearcher = new TeamSearcher(CollectHelper.CreateConnection(authenticatedClient, SnapshotType.Teams, configuration, this._ApiEndpointConfig,
                    certificates.First()), this._ApiEndpointConfig.MicrosoftGraphEndpoint, this.Url, this._Log))
         {
            // The refresh is completed before the site-collection list is requested.
            IAsyncResult asyncResult = teamSearcher.BeginRefresh(null, null);
            teamSearcher.EndRefresh(asyncResult);

            asyncResult = teamSearcher.BeginGetScList(null, null);

            ICollection<KeyValuePair<string, TeamInfo>> teamCollection = teamSearcher.EndGetScList(asyncResult);

            // Team URLs are keyed case-insensitively, so letter case does not affect matching; two
            // team URLs that differ only in case make ToDictionary throw ArgumentException.
            Dictionary<string, TeamInfo> teamCollectionDic = teamCollection.ToDictionary(x => x.Key, x => x.Value, StringComparer.InvariantCultureIgnoreCase);

            foreach (SiteInfo siteInfo in siteInfos)
            {
               string url = siteInfo.Url;
               if (teamCollectionDic.ContainsKey(url))
               {
                  TeamInfo teamInfo = teamCollectionDic[url];
                  siteInfo.TeamId = teamInfo.Id;
                  siteInfo.TeamName = teamInfo.Name;
                  siteInfo.TeamDefaultChannel = teamInfo.DefaultChannel;
                  // Only matched sites go into the returned list, but the team fields are set on
                  // the same SiteInfo objects that were passed in.
                  siteInfoList.Add(siteInfo);
                  this._Log.Info(string.Format(CollectStrings.LabelTenantTeamSite, new object[] { url, siteInfo.TeamName, siteInfo.TeamId, siteInfo.TeamDefaultChannel }));
               }
               else
               {
                  this._Log.Info(CollectStrings.LabelTenantTeamOnly + url);
               }
            }
         }

         return siteInfoList;
      }

      private IAuthenticatedClient GetAuthenticatedClient(List<ICertificate> certificates)
      {
         ConnectInfo connectInfo = configuration.ConnectInfo;

         IAuthenticatedClient authenticatedClient;
         // The metadata factories of this tree ask whether the permissions are for Teams and for
         // the state-in-time collection (not for read-only and OneDrive access, as these calls
         // named them): this is the state-in-time collection of the product in use.
         if (connectInfo.CaMode == ConnectMode.Basic)
         {
            // Basic mode signs in with the stored user name and password; the other branch uses
            // the app id and client secret.
            MsGraphApplicationMetadata information = BasicAuthSpoMetadataFactory.GetSpoSitCertMetaData(connectInfo.CertAppName, connectInfo.CertAppId, certificates, isTeams: Ellavan.O365.Spa.Core.ProductInfo.isForTeams, isSit: true);
            authenticatedClient = ServiceHelper.CreateUserConnection(connectInfo.UserName, connectInfo.Password, information, this._ApiEndpointConfig);
         }
         else
         {
            MsGraphApplicationMetadata information = ModernAuthSpoMetadataFactory.GetSpoSitCertMetaData(certificates, isTeams: Ellavan.O365.Spa.Core.ProductInfo.isForTeams, isSit: true);
            authenticatedClient = ServiceHelper.CreateAppConnection(connectInfo.CaTenantName, connectInfo.CaAppId, connectInfo.CaClientSecret, information, this._ApiEndpointConfig);
         }

         // Of whichever client was built above, only TenantId and ClientId are read; the returned
         // connection authenticates with the first certificate instead.
         var authorizationProvider = new CertificateAuthorizationProvider(authenticatedClient.TenantId, authenticatedClient.ClientId, certificates.First(), this._ApiEndpointConfig);
         var graphCloudConnection = new MsGraphCloudConnection(authenticatedClient.TenantId, authenticatedClient.ClientId, authorizationProvider, this._ApiEndpointConfig);
         // WaitForAccess is run with an application-objects probe on the new connection, so
         // callers get the connection only after that call returns.
         MsGraphConnectionTestUtils.WaitForAccess(ServiceHelper.GetGraphApiConnection(graphCloudConnection, this._ApiEndpointConfig), new MsGraphObjectsApi<MsGraphApplication>(), 900, 5, this._ApiEndpointConfig);

         return graphCloudConnection;
      }

      private List<ICertificate> GetCertificates()
      {
         ConnectInfo connectInfo = configuration.ConnectInfo;

         List<ICertificate> certificates = new List<ICertificate>();

         // A custom certificate registered under this key takes precedence and gives a one-element
         // list. Otherwise the SharePoint lookup receives expiry windows converted from minutes,
         // so CertExpired = 60 becomes a one-hour TimeSpan.
         if (connectInfo.CustomCertificates.ContainsKey(this._SharePointPrefix))
         {
            CertLocation certLocation = connectInfo.CustomCertificates[this._SharePointPrefix];
            certificates.Add(CertHelper.GetCustomCertificate(certLocation.StoreName, certLocation.Serial));
         }
         else
         {
            certificates = CertHelper.GetSpoCertificate(this._SharePointPrefix, TimeSpan.FromMinutes(connectInfo.CertExpired), TimeSpan.FromMinutes(connectInfo.CertExpiredGap));
         }

         return certificates;
      }

      private Tenant GetTenantInner()
      {
         // The tenant query is sent and its raw reply is parsed in the same call.
         string respond = this.ExecuteRequest(RequestLibrary.RequestLibrary.GetTenantQuery(), CollectStrings.TenantCollectorTenant);
         var tenant = this.ParseTenantFromJsonTenant(respond, CollectStrings.TenantCollectorTenant);
         return tenant;
      }

      private JsonSiteProperties GetSiteProperty(string nextStartIndex, bool isPersonalSites)
      {
         // nextStartIndex is the cursor returned with the previous page, or "0" for the first
         // page.
         string respond = this.ExecuteRequest(RequestLibrary.RequestLibrary.GetSitePropertiesQuery(nextStartIndex, isPersonalSites), CollectStrings.LabelGetSiteProperty);

         return this.GetSiteProperties(respond, CollectStrings.LabelGetSiteProperty);
      }
   }
}
