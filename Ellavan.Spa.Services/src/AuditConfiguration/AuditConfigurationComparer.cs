// Written from its caller (ConfigurationSynchronizer.IsAuditConfigurationEqual).
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Spa.Services.Interfaces;

namespace Ellavan.Spa.Services.SpaService
{
    /// <summary>
    /// Tells whether two audit configurations of the instance ask SharePoint for the same audit: the
    /// same items (web applications, site collections, webs, lists, list items by id, and the snapshot)
    /// with the same settings. The state of each item, its last update result and its event times are
    /// the instance's bookkeeping and are not compared, nor are titles and urls.
    /// </summary>
    internal static class AuditConfigurationComparer
    {
        public static bool IsEquals(AuditConfiguration config1, AuditConfiguration config2)
        {
            if (ReferenceEquals(config1, config2))
                return true;
            if (config1 == null || config2 == null)
                return false;
            return IsEquals(config1.MonitoredConfiguration?.Farm, config2.MonitoredConfiguration?.Farm);
        }

        private static bool IsEquals(FarmAuditItem farm1, FarmAuditItem farm2)
        {
            if (farm1 == null || farm2 == null)
                return farm1 == farm2;
            return farm1.Id == farm2.Id
                && (farm1.Snapshot == null) == (farm2.Snapshot == null)
                && (farm1.Snapshot == null || IsSettingsEqual(farm1.Snapshot, farm2.Snapshot))
                && AreEqual(farm1.WebApps, farm2.WebApps, _ => _.Id, IsEquals);
        }

        private static bool IsEquals(WebAppAuditItem webApp1, WebAppAuditItem webApp2)
        {
            return IsSettingsEqual(webApp1, webApp2) && AreEqual(webApp1.Sites, webApp2.Sites, _ => _.Id, IsEquals);
        }

        private static bool IsEquals(SiteAuditItem site1, SiteAuditItem site2)
        {
            return IsSettingsEqual(site1, site2)
                && site1.AuditLogTrimmingRetention == site2.AuditLogTrimmingRetention
                && AreEqual(site1.Webs, site2.Webs, _ => _.Id, IsEquals);
        }

        private static bool IsEquals(WebAuditItem web1, WebAuditItem web2)
        {
            return IsSettingsEqual(web1, web2)
                && web1.ParentWebId == web2.ParentWebId
                && (web1.AuditView?.Operation ?? false) == (web2.AuditView?.Operation ?? false)
                && (web1.AuditView?.OperationFilter ?? WebLevelViewWebOperationFilters.None) == (web2.AuditView?.OperationFilter ?? WebLevelViewWebOperationFilters.None)
                && AreEqual(web1.Lists, web2.Lists, _ => _.Id, IsEquals);
        }

        private static bool IsEquals(ListAuditItem list1, ListAuditItem list2)
        {
            return IsSettingsEqual(list1, list2) && AreEqual(list1.Items, list2.Items, _ => _.ItemId, IsSettingsEqual);
        }

        private static bool IsSettingsEqual(MonitoredAuditItem item1, MonitoredAuditItem item2)
        {
            return item1.Operations.SetEquals(item2.Operations)
                && ((item1 as SharePointAuditItem)?.Security ?? SecurityOperations.None) == ((item2 as SharePointAuditItem)?.Security ?? SecurityOperations.None);
        }

        /// <summary>Both collections hold the same keys, and the items of each key are equal.</summary>
        private static bool AreEqual<T, TKey>(IEnumerable<T> items1, IEnumerable<T> items2, Func<T, TKey> key, Func<T, T, bool> isEqual)
        {
            var list1 = items1.ToList();
            var items2ByKey = items2.ToDictionary(key);
            if (list1.Count != items2ByKey.Count)
                return false;
            foreach (var item1 in list1)
            {
                if (!items2ByKey.TryGetValue(key(item1), out var item2) || !isEqual(item1, item2))
                    return false;
            }
            return true;
        }
    }
}
