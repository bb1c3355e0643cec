/*
 * Supplies the Aic risk experts for a site collection. On a cache miss it fetches the string-based
 * rights mapping from the context provider for the fixed HostItemKey. AicRightsMapConverter turns
 * that mapping into Permissions sets, and one AicRiskExpert is built over the result. The list is
 * stored in the inherited expertsCache, keyed by the settings object.
 */
using System.Collections.Generic;
using Ellavan.O365.Spa.Core.Configurations;
using Ellavan.O365.Spa.Sit.Snapshot.AIC.Converters;
using Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.Expert;
using Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.Expert.RiskSettings;
using Ellavan.O365.Spa.Sit.Snapshot.Reader;
using Ellavan.Spa.Common.ContextProvider;
using Ellavan.Spa.Common.Core.Configurations;

namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.AicPermissions.Expert.Factory
{
    internal class AicSnapshotRiskExpertFactory : SnapshotRiskExpertFactory
    {
        private readonly HostItemKey _key;
        private readonly IContextProvider<HostItemKey, Dictionary<AicRightsMappingSource, HashSet<string>>> _provider;


        public AicSnapshotRiskExpertFactory(ISnapshotReader snapshotReader, HostItemKey itemKey,
            IContextProvider<HostItemKey, Dictionary<AicRightsMappingSource, HashSet<string>>> provider) : base(
            snapshotReader)
        {
            _key = itemKey;
            _provider = provider;
        }

        protected override IEnumerable<IRiskExpert> GetSiteCollectionExperts(
            SiteCollectionExpertSettings siteCollectionExpertSettings)
        {
            // On a cache hit the same list instance is returned, so the provider and converter are
            // skipped for repeat settings.
            if (expertsCache.ContainsKey(siteCollectionExpertSettings))
            {
                return expertsCache[siteCollectionExpertSettings];
            }

            var converter = new AicRightsMapConverter();
            var result = new List<IRiskExpert>();
            // The provider is asked for the mapping on every cache miss, always with the key given
            // to the constructor.
            result.Add(new AicRiskExpert(siteCollectionExpertSettings, converter.Convert(_provider.Get(_key))));

            // The list is cached only after it has been fully built.
            expertsCache.Add(siteCollectionExpertSettings, result);
            return result;
        }
    }
}
