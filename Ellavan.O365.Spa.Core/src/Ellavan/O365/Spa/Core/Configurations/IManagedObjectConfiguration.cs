/*
 * Mostly read-only view of a managed object's settings: the underlying Configuration, the sets of
 * excluded and included locations, site collections, accounts and event log ids, the request
 * modes, user agent patterns and Aic rights map, plus the account and tenant info.
 * UpdateConfiguration and ValidateConfiguration act on the object itself and take no arguments. It
 * also carries a lock policy.
 */
using System.Collections.Generic;

using Ellavan.O365.Spa.Core.Configurations.Interfaces;
using Ellavan.O365.Spa.Core.DataClassification.Configuration;
using Ellavan.O365.Spa.DcLib.Core;
using Ellavan.O365.Spa.GroupMembers;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Configurations.Interfaces;
using Ellavan.Spa.Common.Security.AccountPrivileges;
using Ellavan.Spa.Common.UserAgent;

namespace Ellavan.O365.Spa.Core.Configurations
{
    public interface IManagedObjectConfiguration : ILockPolicy
    {
        Configuration Configuration { get; }
        void UpdateConfiguration();
        void ValidateConfiguration();
        HashSet<string> ExcludedItemLocations { get; }
        HashSet<string> ExcludedViewItemLocations { get; }
        HashSet<string> ExcludedSitItemLocations { get; }
        HashSet<string> ExcludedSitSiteCollections { get; }
        HashSet<string> ExcludedAicSiteCollections { get; }
        HashSet<string> IncludedSitSiteCollections { get; }
        HashSet<string> IncludedSitSharingLinkContentTypes { get; }
        HashSet<string> ExcludedAccounts { get; }
        HashSet<int> ExcludedEventLogIds { get; }        
        HashSet<string> SiteCollectionPatterns { get; }
        List<ScRequestMode> ScRequestModeSet { get; }
        HashSet<UserAgentApplicationPattern> UserAgentPatterns { get; }
        /// <summary>
        /// Each AicRightsMappingSource key maps to its own set of strings; the enum's indicator
        /// aliases share their values with Read through Admin, so they land on the same keys.
        /// </summary>
        Dictionary<AicRightsMappingSource, HashSet<string>> AicRightsMap { get; }
        /// <summary>
        /// The only member here with a setter, so callers can replace the tenant info after
        /// construction.
        /// </summary>
        TenantsInfo TenantsInfo { get; set; }
        Account Account { get; }

        ManagedObjectConfiguration.Parameters ConfigParameters { get; }
    }
}
