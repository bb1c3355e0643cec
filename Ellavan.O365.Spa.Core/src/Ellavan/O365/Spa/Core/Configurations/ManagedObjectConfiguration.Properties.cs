// The lost half of ManagedObjectConfiguration: the IManagedObjectConfiguration properties its callers
// read. Each returns its field through LoadValue with the matching loader of the other half (the
// helper stands there for them and is called nowhere else).
using System.Collections.Generic;
using Ellavan.O365.Spa.Core.Configurations.AIC;
using Ellavan.Spa.Common.Core.Configurations;

namespace Ellavan.O365.Spa.Core.Configurations
{
    public partial class ManagedObjectConfiguration
    {
        public HashSet<string> ExcludedItemLocations => LoadValue(ref _excludedItemLocations, LoadExcludedItemLocations);

        public HashSet<string> ExcludedViewItemLocations => LoadValue(ref _excludedViewItemLocations, LoadExcludedViewItemLocations);

        public HashSet<string> ExcludedSitItemLocations => LoadValue(ref _excludedSitItemLocations, LoadExcludedSitItemLocations);

        public HashSet<string> ExcludedSitSiteCollections => LoadValue(ref _excludedSitSiteCollections, LoadExcludedSitSiteCollections);

        public HashSet<string> ExcludedAicSiteCollections => LoadValue(ref _excludedAicSiteCollections, LoadExcludedAicSiteCollections);

        public HashSet<string> IncludedSitSiteCollections => LoadValue(ref _includedSitSiteCollections, LoadIncludedSitSiteCollections);

        public HashSet<string> IncludedSitSharingLinkContentTypes => LoadValue(ref _includedSitSharingLinkContentTypes, LoadIncludedSitSharingLinkContentTypes);

        public HashSet<string> ExcludedAccounts => LoadValue(ref _excludedAccounts, LoadExcludedAccounts);

        public HashSet<int> ExcludedEventLogIds => LoadValue(ref _excludedEventLogIds, LoadExcludedEventLogIds);

        public HashSet<string> SiteCollectionPatterns => LoadValue(ref _SiteCollectionPatterns, LoadSiteCollectionPatterns);

        public List<ScRequestMode> ScRequestModeSet => LoadValue(ref _scRequestModes, LoadScRequestModes);

        public HashSet<Ellavan.Spa.Common.UserAgent.UserAgentApplicationPattern> UserAgentPatterns => LoadValue(ref _userAgentPatterns, LoadUserAgentPatterns);

        public Dictionary<AicRightsMappingSource, HashSet<string>> AicRightsMap => LoadValue(ref _aicRightsMap, LoadAicRightsMap);

        public Ellavan.Spa.Common.Account Account => LoadValue(ref _account, LoadAccount);

        Parameters IManagedObjectConfiguration.ConfigParameters => ConfigParameters;
    }
}
