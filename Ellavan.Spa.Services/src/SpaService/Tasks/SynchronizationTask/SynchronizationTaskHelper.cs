/*
 * Assembles per-site data for the synchronization task: event filters merged across the audit,
 * security and view-event logs, and the site collections marked as audited in the monitored
 * configuration. GetAllFilters passes one dictionary through GetFiltersForSite once per enabled
 * storage. Each call adds to the SiteFilters entry for a site key instead of replacing it, so a
 * site reported by several logs ends up with one entry holding every list. The configuration
 * overload reads its settings under the configuration lock and then walks the farm outside it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common;
using Ellavan.Spa.Core.Audit;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Services.Interfaces;

namespace Ellavan.Spa.Services.SpaService.Tasks.SynchronizationTask
{
    internal static class SynchronizationTaskHelper
    {
        /// <summary>
        /// Get All Filters From Events
        /// </summary>
        /// <param name="auditStorage">Storage</param>
        /// <param name="securityStorage">Storage</param>
        /// <param name="viewEventStorage">Storage</param>
        /// <param name="webDataServiceCreationPolicy">webDataServiceCreationPolicy</param>
        /// <returns>Dictionary with Filters</returns>
        public static IDictionary<SiteKey, SiteFilters> GetAllFilters(AuditStorageManager auditStorage, SecurityStorageManager securityStorage, ViewEventStorageManager viewEventStorage, ICreationPolicy<CustomResourceWrapper<ISharePointDataService>> webDataServiceCreationPolicy)
        {
            // Shared across the three storage passes below; with every storage null or disabled
            // the empty dictionary is returned.
            var result = new Dictionary<SiteKey, SiteFilters>();

            if (auditStorage != null
                && auditStorage.IsCollectEventEnabled())
            {
                // The lambda picks which list of SiteFilters receives this storage's filters, so
                // the audit, security and view passes can share one grouping routine.
                GetFiltersForSite(auditStorage, webDataServiceCreationPolicy, result, (filters, siteFilters) => filters.AuditFilters.AddRange(siteFilters));
            }

            if (securityStorage != null
                && securityStorage.IsCollectEventEnabled())
            {
                GetFiltersForSite(securityStorage, webDataServiceCreationPolicy, result, (filters, siteFilters) => filters.SecurityFilters.AddRange(siteFilters));
            }


            if (viewEventStorage != null
                && viewEventStorage.IsCollectEventEnabled())
            {
                GetFiltersForSite(viewEventStorage, webDataServiceCreationPolicy, result, (filters, siteFilters) => filters.ViewFilters.AddRange(siteFilters));
            }

            return result;
        }

        /// <summary>
        /// Get Audited site collections for synchronizing DataHolder with configuration
        /// </summary>
        public static IDictionary<SiteKey, SiteAuditItem> GetAuditedSiteCollections(IManagedObjectConfiguration configuration)
        {
            // The flag, the retention settings and the cloned monitored tree are read together
            // inside ExecuteWithLock; the retention object and the clone are new objects, so the
            // farm walk below runs after the lock is released.
            var snapshot = configuration.ExecuteWithLock(() =>
                Tuple.Create(configuration.CommonConfiguration.AutomaticAuditConfiguration,
                    new SharePointEventRetention(configuration.CommonConfiguration.SharePointEventRetention),
                    configuration.AuditConfiguration.MonitoredConfiguration.Clone()));

            IDictionary<SiteKey, SiteAuditItem> result = new Dictionary<SiteKey, SiteAuditItem>();
            // Both automatic audit and event retention must be on; otherwise an empty dictionary
            // is returned, never null.
            if (snapshot.Item1 && snapshot.Item2.Enabled)
            {
                result = GetAuditedSiteCollections(snapshot.Item3.Farm);
            }
            return result;
        }

        /// <summary>
        /// Get Audited site collections for synchronizing DataHolder with configuration
        /// </summary>
        public static IDictionary<SiteKey, SiteAuditItem> GetAuditedSiteCollections(FarmAuditItem farm)
        {
            if (farm == null)
            {
                return new Dictionary<SiteKey, SiteAuditItem>();
            }

            // Flattens web apps into their audited sites, keyed by site id paired with web app id;
            // two audited sites in one web app give two entries sharing that web app id, and
            // ToDictionary throws if the same pair appears twice.
            var result = farm.WebApps
                .SelectMany(wa => wa.Sites
                    .Where(site => site.IsAudited())
                    .Select(site => new KeyValuePair<SiteKey, SiteAuditItem>(new SiteKey(site.Id, wa.Id), site)))
                .ToDictionary(x => x.Key, x => x.Value);
            return result;
        }

        private static void GetFiltersForSite<TEvent, TCustomSharePointEvent, TFilter>(EventStorageManager<TEvent, TCustomSharePointEvent, TFilter> eventStorage, ICreationPolicy<CustomResourceWrapper<ISharePointDataService>> webDataServiceCreationPolicy, IDictionary<SiteKey, SiteFilters> result, Action<SiteFilters, IEnumerable<TFilter>> func)
            where TEvent : class
            where TCustomSharePointEvent : CustomSharePointEvent
            where TFilter : AuditEventFilter
        {
            HashSet<TFilter> filters = eventStorage.GetFilters(webDataServiceCreationPolicy);
            // Each group holds only this storage's filters for one site key.
            foreach (var group in filters.GroupBy(f => f.SiteKey))
            {
                //here we can have 2 filters with the same site key, for security and audit, if has been collected previously 
                //create filters for any other log
                if (!result.ContainsKey(group.Key))
                {
                    // The first storage to report this site creates its entry.
                    var siteFilters = new SiteFilters(group.Key);
                    func.Invoke(siteFilters, group);
                    result.Add(group.Key, siteFilters);
                }
                else
                {
                    // A site already added by an earlier pass, such as audit before security, gets
                    // this storage's filters appended to its existing SiteFilters.
                    func.Invoke(result[group.Key], group);
                }
            }
        }
    }
}
