/*
 * Reads an item's external filter settings from its container's managed object configuration. That
 * configuration is loaded on the first getter call and reused for later calls. Site collection and
 * sharing link content type values are normalized by trimming trailing slashes, while the web
 * application filters come back empty.
 */
using Ellavan.O365.Spa.Core.Configurations;
using Ellavan.O365.Spa.Core.Configurations.Interfaces;
using Ellavan.AuditCore;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using Ellavan.Spa.Common.Sit.Config.External;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.O365.Spa.Sit.Config.External
{
    internal class SitExternalReader : IExternalSettings
    {
        private readonly HostItemKey hostItemKey;
        private readonly IManagedObjectNode containerNode;
        private readonly IContextCreationPolicy<IManagedObjectConfiguration, IACNode, HostItemKey> managedObjectConfigurationCreationPolicy;
        /// <summary>
        /// Null until the first getter call, then kept for the reader's lifetime and never
        /// refreshed.
        /// </summary>
        private IManagedObjectConfiguration managedObjectConfiguration;

        public SitExternalReader(
            HostItemKey hostItemKey,
            IManagedObjectNode containerNode, 
            IContextCreationPolicy<IManagedObjectConfiguration, IACNode, HostItemKey> managedObjectConfigurationCreationPolicy)
        {
            this.hostItemKey = hostItemKey;
            this.containerNode = containerNode;
            this.managedObjectConfigurationCreationPolicy = managedObjectConfigurationCreationPolicy;
        }

        /// <summary>
        /// Returns a new empty set on every call, never null, so inside ExternalSettingsProxy it
        /// replaces any non-null inherited value.
        /// </summary>
        public HashSet<string> GetExcludedWebApplications() => new HashSet<string>(); // Not supported, return always empty

        public HashSet<string> GetIncludedWebApplications() => new HashSet<string>(); // Not supported, return always empty

        /// <summary>
        /// Returned without trimming, unlike the site collection lists below.
        /// </summary>
        public HashSet<string> GetExcludedItemLocations() => GetSitSettings().ExcludedSitItemLocations;

        /// <summary>
        /// TrimEnd removes every trailing slash. For example, "/sites/x/", "/sites/x//" and
        /// "/sites/x" all become "/sites/x", and the set keeps them as one entry.
        /// </summary>
        public HashSet<string> GetExcludedSiteCollections() =>
            GetSitSettings().ExcludedSitSiteCollections.Select(url => url.TrimEnd('/')).ToHashSet();

        public HashSet<string> GetIncludedSiteCollections() => 
            GetSitSettings().IncludedSitSiteCollections.Select(url => url.TrimEnd('/')).ToHashSet();

        public HashSet<string> GetIncludedSharingLinkContentTypes() =>
            GetSitSettings().IncludedSitSharingLinkContentTypes.Select(c => c.TrimEnd('/')).ToHashSet();

        public List<ScRequestMode> GetScRequestModeSet() => GetSitSettings().ScRequestModeSet;

        private IManagedObjectConfiguration GetSitSettings()
        {
            // The node from GetNode is disposed when this block ends, right after the policy has
            // built the configuration from it.
            if (managedObjectConfiguration == null)
            {
                using IACNode moNode = containerNode.GetNode();
                managedObjectConfiguration = managedObjectConfigurationCreationPolicy.Create(moNode, hostItemKey);
            }
            return managedObjectConfiguration;
        }
    }
}
