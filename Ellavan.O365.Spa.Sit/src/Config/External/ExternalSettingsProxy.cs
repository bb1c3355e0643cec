/*
 * Combines two external settings sources: the inherited source acts as a gate and the item's own
 * source overrides it. Every getter follows the same rule. When the inherited value is null, the
 * result is null whatever the own source holds. Otherwise the own value wins if it is non-null,
 * and the inherited value is used if it is not.
 */
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Sit.Config.External;
using System.Collections.Generic;

namespace Ellavan.O365.Spa.Sit.Config.External
{
    internal class ExternalSettingsProxy : IExternalSettings
    {
        /// <summary>
        /// Neither source is checked for null. A null sitInherited makes every getter throw
        /// NullReferenceException, and a null sitSelf throws whenever the inherited value is
        /// non-null.
        /// </summary>
        private IExternalSettings sitInherited;
        private IExternalSettings sitSelf;

        public ExternalSettingsProxy(IExternalSettings sitInherited, IExternalSettings sitSelf)
        {
            this.sitInherited = sitInherited;
            this.sitSelf = sitSelf;
        }

        public HashSet<string> GetExcludedWebApplications()
        {
            // Example: inherited {a} with own {b} gives {b}; inherited {a} with own null gives
            // {a}; inherited null gives null even if own is {b}. An empty own set is still
            // non-null and replaces the inherited one.
            if (sitInherited.GetExcludedWebApplications() == null)
                return null;
            // When the own source is a SitExternalReader, this call may load its managed object
            // configuration on first use; an inherited null skips that load.
            return sitSelf.GetExcludedWebApplications() ?? 
                   sitInherited.GetExcludedWebApplications();
        }

        public HashSet<string> GetExcludedSiteCollections()
        {
            if (sitInherited.GetExcludedSiteCollections() == null)
                return null;
            return sitSelf.GetExcludedSiteCollections() ?? 
                   sitInherited.GetExcludedSiteCollections();
        }

        public HashSet<string> GetExcludedItemLocations()
        {
            if (sitInherited.GetExcludedItemLocations() == null)
                return null;
            return sitSelf.GetExcludedItemLocations() ?? 
                   sitInherited.GetExcludedItemLocations();
        }

        public HashSet<string> GetIncludedWebApplications()
        {
            if (sitInherited.GetIncludedWebApplications() == null)
                return null;
            return sitSelf.GetIncludedWebApplications() ?? 
                   sitInherited.GetIncludedWebApplications();
        }

        public HashSet<string> GetIncludedSiteCollections()
        {
            if (sitInherited.GetIncludedSiteCollections() == null)
                return null;
            return sitSelf.GetIncludedSiteCollections() ?? 
                   sitInherited.GetIncludedSiteCollections();
        }

        public HashSet<string> GetIncludedSharingLinkContentTypes()
        {
            if (sitInherited.GetIncludedSharingLinkContentTypes() == null)
                return null;
            return sitSelf.GetIncludedSharingLinkContentTypes() ??
                   sitInherited.GetIncludedSharingLinkContentTypes();
        }

        /// <summary>
        /// The request mode list follows the same rule; an empty own list also counts as non-null
        /// and wins.
        /// </summary>
        public List<ScRequestMode> GetScRequestModeSet()
        {
            if (sitInherited.GetScRequestModeSet() == null)
                return null;
            return sitSelf.GetScRequestModeSet() ??
                   sitInherited.GetScRequestModeSet();
        }
    }
}
