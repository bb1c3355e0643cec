/*
 * Holds include and exclude lists for web applications, site collections, item locations and
 * sharing-link content types, plus a list of ScRequestMode values, and exposes them through
 * IExternalSettings. Every value arrives through the constructor, and each getter returns the
 * stored field itself. Callers therefore share the very collections that were passed in, and a
 * change made through one reference is seen through all of them.
 */
namespace Ellavan.Spa.Common.Sit.Config.External
{
    using Ellavan.Spa.Common.Core.Configurations;
    using System.Collections.Generic;

    internal class ExternalSettings : IExternalSettings
    {
        private readonly HashSet<string> excludedWebApplications;
        private readonly HashSet<string> excludedSiteCollections;
        private readonly HashSet<string> excludedItemLocations;
        private readonly HashSet<string> includedWebApplications;
        private readonly HashSet<string> includedSiteCollections;
        private readonly HashSet<string> includedSharingLinkContentTypes;
        /// <summary>
        /// This is a List rather than a HashSet like the other fields, so it keeps the caller's
        /// order and any duplicates.
        /// </summary>
        private readonly List<ScRequestMode> scRequestModeSet;

        public ExternalSettings(
            HashSet<string> excludedWebApplications,
            HashSet<string> excludedSiteCollections,
            HashSet<string> excludedLocations,
            HashSet<string> includedWebApplications,
            HashSet<string> includedSiteCollections,
            HashSet<string> includedSharingLinkContentTypes,
            List<ScRequestMode> scRequestModeSet
        )
        {
            // There are no null checks, so a null argument is stored as is and later returned by
            // its getter.
            this.excludedWebApplications = excludedWebApplications;
            this.excludedSiteCollections = excludedSiteCollections;
            // The excludedLocations parameter is stored as excludedItemLocations, which
            // GetExcludedItemLocations returns.
            this.excludedItemLocations = excludedLocations;
            this.includedWebApplications = includedWebApplications;
            this.includedSiteCollections = includedSiteCollections;
            this.includedSharingLinkContentTypes = includedSharingLinkContentTypes;
            this.scRequestModeSet = scRequestModeSet;
        }
        public HashSet<string> GetExcludedWebApplications()
        {
            return this.excludedWebApplications;
        }

        public HashSet<string> GetExcludedSiteCollections()
        {
            return this.excludedSiteCollections;
        }

        public HashSet<string> GetExcludedItemLocations()
        {
            return this.excludedItemLocations;
        }

        public HashSet<string> GetIncludedWebApplications()
        {
            return this.includedWebApplications;
        }

        public HashSet<string> GetIncludedSiteCollections()
        {
            return this.includedSiteCollections;
        }

        public HashSet<string> GetIncludedSharingLinkContentTypes()
        {
            return this.includedSharingLinkContentTypes;
        }

        public List<ScRequestMode> GetScRequestModeSet()
        {
            return this.scRequestModeSet;
        }
    }
}
