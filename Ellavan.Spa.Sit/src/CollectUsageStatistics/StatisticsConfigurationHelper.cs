/*
 * Builds the include and exclude lists for usage statistics collection from audit items and
 * configuration. The two include methods keep items of one object type whose audit flags contain
 * USAGE and yield their URLs lazily. GetExcludeItems takes a snapshot of four exclusion lists
 * under the configuration's lock. It then merges site collection exclusions with omissions
 * recorded by "Ellavan_SPA" into one map from URL to USAGE, VIEW or both. Finally it returns that
 * map, plus excluded web applications and subsites, as a set of CustomAuditItem entries.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Logging;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.SharePoint.Audit.Services.Interfaces.Omits;
using Ellavan.Spa.Common;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Services.Interfaces;

namespace Ellavan.Spa.Sit.CollectUsageStatistics;

internal class StatisticsConfigurationHelper
{
    /// <summary>
    /// Filtering is deferred, so the input is read only when the result is enumerated.
    /// </summary>
    public static IEnumerable<string> GetIncludeSites(IEnumerable<CustomAuditItem> items)
    {
        return items
            .Where(item => item.ObjectType == SharePointObjectType.SiteCollection && (item.AuditType & SharePointAuditType.USAGE) != SharePointAuditType.NONE)
            .Select(item => item.Url);
    }

    public static IEnumerable<string> GetIncludeWebApps(IEnumerable<CustomAuditItem> items)
    {
        // A web application counts if USAGE is among its audit flags, as a site collection does.
        return items.Where(item => item.ObjectType == SharePointObjectType.WebApplication && (item.AuditType & SharePointAuditType.USAGE) != SharePointAuditType.NONE).Select(item => item.Url);
    }

    public static HashSet<CustomAuditItem> GetExcludeItems(IManagedObjectConfiguration config, ILog logger)
    {
        // Copying all four lists inside one ExecuteWithLock call keeps them consistent with each
        // other while the rest of the method runs without the lock.
        var (excludedWebApplications, excludedSiteCollections, excludedViewSiteCollections, excludedUIOmits) = config.ExecuteWithLock
        (
            () => (
                config.ExcludedWebApplications.Clone(CreateStrategy.CreateNoCopy),
                config.ExcludedSiteCollections.Clone(CreateStrategy.CreateNoCopy),
                config.ExcludedViewSiteCollections.Clone(CreateStrategy.CreateNoCopy),
                config.ExcludedUIOmits.Clone(CreateStrategy.CreateNoCopy)
            )
        );

        // Each configured site collection starts with USAGE only. ToDictionary throws on a
        // repeated key, so this list must not contain a URL twice.
        var excludedSiteCollectionsDictionary = excludedSiteCollections
            .ToDictionary(sc => sc, sc => SharePointAuditType.USAGE);

        // Only omissions made by "Ellavan_SPA" count. URLs already in the site collection list
        // are dropped here, so the AddRange below never adds a key that is already present.
        var excludedUsageSubsites = excludedUIOmits
            .Where(omit => omit.Action is OmitAction.ExcludedFromReports or OmitAction.ExcludedFromAll &&
                           omit.WhoOmit == "Ellavan_SPA" &&
                           !excludedSiteCollectionsDictionary.ContainsKey(omit.UrlOmit))
            .Select(omit => omit.UrlOmit)
            .Distinct()
            .ToDictionary(sc => sc, sc => SharePointAuditType.USAGE);

        // This is a HashSet, so repeated omits collapse. Unlike the usage set above, site
        // collection URLs are not removed here, because the loops below OR VIEW into existing
        // keys.
        var excludedSubsites = excludedUIOmits
            .Where(omit => omit.Action is OmitAction.ExcludedFromViewReports or OmitAction.ExcludedFromAll &&
                           omit.WhoOmit == "Ellavan_SPA")
            .Select(omit => omit.UrlOmit)
            .ToHashSet();

        excludedSiteCollectionsDictionary.AddRange(excludedUsageSubsites);

        // A URL in both the site collection list and the view list ends up with USAGE | VIEW. A
        // URL only in the view list gets VIEW alone.
        foreach (string siteCollection in excludedViewSiteCollections)
        {
            if (excludedSiteCollectionsDictionary.ContainsKey(siteCollection))
                excludedSiteCollectionsDictionary[siteCollection] |= SharePointAuditType.VIEW;
            else
                excludedSiteCollectionsDictionary.Add(siteCollection, SharePointAuditType.VIEW);
        }

        // An ExcludedFromAll omit for URL X gets USAGE from the usage set and then VIEW here. X
        // therefore becomes a SiteCollection item with USAGE | VIEW.
        foreach (string subsite in excludedSubsites)
        {
            if (excludedSiteCollectionsDictionary.ContainsKey(subsite))
                excludedSiteCollectionsDictionary[subsite] |= SharePointAuditType.VIEW;
            else
                excludedSiteCollectionsDictionary.Add(subsite, SharePointAuditType.VIEW);
        }

        HashSet<CustomAuditItem> excludeItems = excludedSiteCollectionsDictionary.Select(item => new CustomAuditItem
        {
            ObjectType = SharePointObjectType.SiteCollection,
            Url = item.Key,
            AuditType = item.Value
        }).ToHashSet();

        excludeItems.AddRange(excludedWebApplications
            .Select(uri => new CustomAuditItem
                { ObjectType = SharePointObjectType.WebApplication, Url = uri, AuditType = SharePointAuditType.USAGE }));
        
        // The same subsite URLs are added again as Site items with VIEW only, so X from the
        // example above appears under both object types.
        excludeItems.AddRange(excludedSubsites
            .Select(uri => new CustomAuditItem
                { ObjectType = SharePointObjectType.Site, Url = uri, AuditType = SharePointAuditType.VIEW }));

        // Each item is logged only when Info is enabled and the set is non-empty.
        if (logger.IsInfoEnabled && excludeItems.Any())
        {
            logger.InfoFormat("Usage statistics excludes items: {0} rows", excludeItems.Count);
            foreach (CustomAuditItem item in excludeItems)
                logger.InfoFormat("Excelded: Url = {0}, AuditType = {1}, ObjectType = {2}", item.Url, item.AuditType, item.ObjectType);
        }


        return excludeItems;
    }
}
