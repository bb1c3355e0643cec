/*
 * Builds the access-control data for a tenant snapshot. Get reads the tenant, its site collections
 * and its principals from the snapshot reader. It then walks every non-admin site collection and
 * turns each principal's merged effective permissions into resource, trustee and rights records.
 * Rights go through converters built from the supplied mappings, and trustee SIDs are resolved
 * through a cache that stays open, under the lock policy, for the whole walk and is stored after
 * each site. The de-duplicated records are returned with the scan type and the tenant host name.
 */
using Common.Logging;
using Ellavan.Common.SitLib.Upload.DataBase.Aic;
using Ellavan.O365.Spa.Core.Configurations;
using Ellavan.O365.Spa.Core.Services;
using Ellavan.O365.Spa.Sit.Properties;
using Ellavan.O365.Spa.Sit.Snapshot.AIC.Cache;
using Ellavan.O365.Spa.Sit.Snapshot.AIC.Converters;
using Ellavan.O365.Spa.Sit.Snapshot.AIC.Model;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Common;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection;
using Ellavan.O365.Spa.Sit.Snapshot.Reader;
using Ellavan.O365.Spa.Sit.Upload.Importer.Farm;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.ContextProvider;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.O365.Spa.Sit.Snapshot.AIC
{
    internal class AicDataProvider : IContextProvider<string, AicData>
    {
        #region private fields

        private readonly ISnapshotReader _source;
        private readonly ILockPolicy _lockPolicy;
        /// <summary>
        /// Rights mappings per source; they are converted once per run into the allow-rights
        /// converter that every permission mask goes through.
        /// </summary>
        private readonly Dictionary<AicRightsMappingSource, HashSet<string>> _mappings;
        /// <summary>
        /// Local path of the store behind the trustee SID cache; it is not checked for null here.
        /// </summary>
        private readonly string _hostNameStoreLocalPath;
        /// <summary>
        /// Filled with the tenant name and the SharePoint domain account name to give the
        /// personal-site root path used by ConvertToUri.
        /// </summary>
        private readonly string _siteUrlTemplateDefault = "/personal/{0}_{1}";
        private readonly string _siteUrlTemplateAdmin = "/personal/{0}_{1}";

        #endregion

        public AicDataProvider(
            ISnapshotReader source,
            string hostNameStoreLocalPath,
            Dictionary<AicRightsMappingSource, HashSet<string>> mappings,
            ILockPolicy lockPolicy)
        {
            // Source and mappings are required, so a null for either throws here; the path and the
            // lock policy are stored as given.
            _source = Throw.IfNullElseReturn(source, nameof(source));
            _mappings = Throw.IfNullElseReturn(mappings, nameof(mappings));
            _hostNameStoreLocalPath = hostNameStoreLocalPath;
            _lockPolicy = lockPolicy;
        }

        #region private static readonly ILog Logger = LogManager.GetCurrentClassLogger();

        private static readonly ILog Logger = LogManager.GetCurrentClassLogger();

        #endregion

        #region public AicData Get(string endpointConfigGuid)

        /// <summary>
        /// A null or malformed endpointConfigGuid makes the Guid constructor throw, after the
        /// tenant and site collections have been read.
        /// </summary>
        public AicData Get(string endpointConfigGuid)
        {
            var commonReader = _source.GetCommonSnapshotReader();
            var tenantUrl = commonReader.GetTenant().Url;
            var tenantName = commonReader.GetTenant().Name;
            var siteCollection = commonReader.GetSiteCollections();
            // try to get domain from endpointConfig
            var endpointConfig = ServiceHelper.GetEndpointConfig(new Guid(endpointConfigGuid));
            // This is null when no endpoint config is found; string.Format then inserts it as an
            // empty part of personal-site root paths.
            var accountName = endpointConfig?.SharepointDomain;

            // Principals are keyed by Id for the lookup made for each permission; a duplicate Id
            // makes ToDictionary throw.
            var principals = commonReader.GetPrincipals()
                .ToDictionary(p => p.Id, p => p);

            var hostName = GetHostName(tenantUrl);
            // ToList runs the deferred Distinct returned by GetResources, after that method has
            // released its lock and cache.
            return new AicData(this.GetResources(siteCollection, principals, tenantUrl, tenantName, accountName).ToList(),
                Resources.AicScanType,
                hostName);
        }
		#endregion

        #region public static string GetHostName(string url)
        /// <summary>
        /// Return SharePoint server hostName, i.e. the url without its scheme.
        /// </summary>
        public static string GetHostName(string url)
        {
            var uri = new Uri(url);
            return url.Replace(uri.Scheme + Uri.SchemeDelimiter, string.Empty);
        }

        #endregion

        #region private IEnumerable<AicResourceAccess> GetResources(IEnumerable<SiteCollection> siteCollections, Dictionary<int, Principal> principals)
        /// <summary>
        /// Walks all site collections with one set of converters, one lock and one SID cache; admin
        /// site collections are skipped.
        /// </summary>
        private IEnumerable<AicResourceAccess> GetResources(IEnumerable<SiteCollection> siteCollections, Dictionary<int, Principal> principals, string tenantUrl, string tenantName, string adminUrlName)
        {
            var trusteeTypeConverter = new TrusteeTypeConverter();
            var rightsMapConverter = new AicRightsMapConverter();
            var rightsConverter = new AllowRightsConverter(rightsMapConverter.Convert(this._mappings));

            // The lock is held and the cache kept open for the whole walk, so SID lookups for all
            // sites share one cache. Both are disposed in reverse order on exit or on exception.
            using (var autoLock = new AutoLock(this._lockPolicy))
            using (var cache = new TrusteeSidCache(this._hostNameStoreLocalPath, new MonitorResourceLock()))
            {
                var trusteeSidConverter = new TrusteeObjectSidConverter(cache);

                var result = new List<AicResourceAccess>();
                foreach (var site in siteCollections)
                {
                    if (site.Type == SiteCollectionType.Admin)
                    {
                        continue;
                    }

                    var siteResources = this.GetResources(site, principals, trusteeTypeConverter, rightsConverter, trusteeSidConverter, tenantUrl, tenantName, adminUrlName);
                    result.AddRange(siteResources);
                    // Cache entries are stored after every site, so SIDs resolved so far are
                    // persisted even if a later site throws.
                    cache.Store();
                }

                // Records that ResourceAccessComparer treats as equal collapse to one. Distinct is
                // deferred and runs when the caller enumerates it.
                return result.Distinct(new ResourceAccessComparer());
            }
        }
        #endregion

        #region private IEnumerable<AicResourceAccess> GetResources(SiteCollection site, Dictionary<int, Principal> principals, TrusteeTypeConverter trusteeTypeConverter,
        /// <summary>
        /// Yields one record per principal with effective permissions on the site, skipping any
        /// principal that cannot be expressed as a trustee with rights.
        /// </summary>
        private IEnumerable<AicResourceAccess> GetResources(SiteCollection site, Dictionary<int, Principal> principals, TrusteeTypeConverter trusteeTypeConverter,
            AllowRightsConverter rightsConverter, TrusteeObjectSidConverter trusteeSidConverter, string tenantUrl, string tenantName, string adminUrlName)
        {
            var result = new List<AicResourceAccess>();

            var reader = _source.GetSiteCollectionSnapshotReader(site.Id);
            // Entries for the same object and principal are OR-merged first, so each pair
            // contributes at most one mask.
            var eppRaw = this.GetEffectivePrincipalPermissions(reader.GetEffectivePrincipalPermissions());
            var epp = eppRaw?.Distinct().ToHashSet();
            // A site with no effective permissions returns an empty list before its resource URI
            // is computed.
            if (epp == null || !epp.Any())
            {
                return result;
            }

            // The resource key is the site URL relative to a tenant or personal-site root; the
            // full site URL is kept alongside it.
            var resource = ConvertToUri(site.Type, new Uri(site.Url), tenantUrl, tenantName, adminUrlName);
            var aicResource = new AicResource(Resources.AicResourceType, resource.ToString(), site.Url);
            foreach (var eppermission in epp)
            {
                // Permissions of principals missing from the snapshot's principal list are
                // ignored.
                if (!principals.ContainsKey(eppermission.PrincipalId))
                {
                    continue;
                }
                var principal = principals[eppermission.PrincipalId];

                var pName = TenantObjectsConverter.ConvertPrincipalObjectName(principal);
                var pType = TenantObjectsConverter.ConvertPrincipalObjectType(principal);
                

                var eType = trusteeTypeConverter.Convert(principal);
                // Trustees of unknown or unsupported type produce no record.
                switch (eType)
                {
                    case TrusteeType.Unknown:
                    case TrusteeType.Unsupported:
                        continue;
                }

                var mapped = rightsConverter.Convert(eppermission.Permissions);
                // A mask that maps to no allow rights produces no record.
                if (mapped == 0)
                {
                    continue;
                }

                var uSid = trusteeSidConverter.Convert(principal, new UniquePrincipalInfo(pName, pType));
                // Principals whose SID cannot be resolved are skipped.
                if (uSid == null)
                {
                    continue;
                }
                // An empty display name is stored as null.
                var displayName = string.IsNullOrEmpty(principal.DisplayName) ? null : principal.DisplayName;

                var aicTrustee = new AicTrustee(uSid, (byte)eType, principal.Name, displayName);
                // Denied rights are always zero, so only allow rights are reported.
                var aicRights = new AicRights(mapped, ConvertDeniedRight());
                result.Add(new AicResourceAccess(aicResource, aicTrustee, aicRights));
            }

            return result;
        }
		#endregion

        #region private IEnumerable<EffectivePrincipalPermission> GetEffectivePrincipalPermissions(IEnumerable<EffectivePrincipalPermission> collection)

        /// <summary>
        /// Groups entries by object, then by principal. A pair with several entries becomes one
        /// entry whose mask is the OR of all of them, starting from EmptyMask. Example: masks 0x1
        /// and 0x4 for object 5 and principal 7 become one entry with mask 0x5. Single entries pass
        /// through unchanged, and a null collection gives an empty list.
        /// </summary>
        private IEnumerable<EffectivePrincipalPermission> GetEffectivePrincipalPermissions(IEnumerable<EffectivePrincipalPermission> collection)
        {
            var result = new List<EffectivePrincipalPermission>();
            if (collection == null)
            {
                return result;
            }

            foreach (var group in collection.GroupBy(p => p.ObjectId))
            {
                foreach (var subGroup in group.GroupBy(p => p.PrincipalId))
                {
                    var principal = subGroup.ToList();
                    if (principal.Count > 1)
                    {
                        var permissions = principal.Aggregate(
                            Entity.Enums.Permissions.EmptyMask,
                            (current, permission) => current | permission.Permissions);
                        result.Add(new EffectivePrincipalPermission(group.Key, subGroup.Key, permissions));
                    }
                    else
                    {
                        result.AddRange(principal.ToList());
                    }
                }
            }

            return result;
        }

        #endregion

        #region denied right convert
        private byte ConvertDeniedRight()
        {
            return 0x00;
        }
        #endregion

        #region url converters
        /// <summary>
        /// Returns the site URL relative to a root chosen by site type; any type other than the
        /// three handled throws ArgumentOutOfRangeException.
        /// </summary>
        private Uri ConvertToUri(SiteCollectionType type, Uri uri, string tenantUrl, string tenantName, string adminUrlName)
        {
            switch (type)
            {
                case SiteCollectionType.Default:
                    var tenantRootUrl = new Uri(tenantUrl);
                    return tenantRootUrl.MakeRelativeUri(uri);
                case SiteCollectionType.Admin:
                    var tenantAdminRootUrl = new Uri(uri.Scheme + Uri.SchemeDelimiter + string.Format(this._siteUrlTemplateAdmin, tenantName, adminUrlName));
                    return tenantAdminRootUrl.MakeRelativeUri(uri);
                case SiteCollectionType.Personal:
                    // The personal root is the site's own scheme and host followed by the template
                    // filled with the tenant name and account name.
                    var tenantPersonalRootUrl = new Uri(uri.Scheme + Uri.SchemeDelimiter + uri.Authority + string.Format(this._siteUrlTemplateDefault, tenantName, adminUrlName));
                    return tenantPersonalRootUrl.MakeRelativeUri(uri);
                default: throw new ArgumentOutOfRangeException();
            }
        }
        #endregion
        
    }
}
