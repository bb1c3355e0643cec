/*
 * Wraps another IManagedObjectConfiguration and passes most calls through to it, while blanking
 * out a few members. Lock, Unlock, ConfigParameters, TenantsInfo and every collection getter
 * forward to the wrapped object. Configuration and Account return null, and UpdateConfiguration
 * and ValidateConfiguration do nothing, so none of these four ever reaches the wrapped object.
 * Code that receives this wrapper must be ready for null from those two getters and must not
 * expect an update or validation to take effect through it.
 */
using System.Collections.Generic;
using Ellavan.O365.Spa.Core.Configurations.Interfaces;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.UserAgent;

namespace Ellavan.O365.Spa.Core.Configurations
{
    public class ManagedObjectConfigurationOmitsDecorator : IManagedObjectConfiguration
    {
        /// <summary>
        /// The wrapped configuration, set once in the constructor with no null check. A null target
        /// only fails when a forwarding member first dereferences it; the four blanked members
        /// never touch it.
        /// </summary>
        private readonly IManagedObjectConfiguration inner;
        
        public ManagedObjectConfigurationOmitsDecorator(IManagedObjectConfiguration target)
        {
            inner = target;
        }

        /// <summary>
        /// Lock and Unlock go straight to the wrapped object, so this wrapper adds no locking of
        /// its own, and callers must pair them as the wrapped object requires.
        /// </summary>
        public void Lock()
        {
            inner.Lock();
        }

        public void Unlock()
        {
            inner.Unlock();
        }

        /// <summary>
        /// Returns null whatever the wrapped object holds, so callers reading Configuration through
        /// this wrapper get no configuration object.
        /// </summary>
        public Interfaces.Configuration Configuration
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Empty body: the call is not forwarded, so the wrapped object's configuration is not
        /// refreshed by calling it here.
        /// </summary>
        public void UpdateConfiguration()
        {
        }

        /// <summary>
        /// Empty body: no validation runs and nothing is thrown from here, so a call through this
        /// wrapper always completes.
        /// </summary>
        public void ValidateConfiguration()
        {
        }

        /// <summary>
        /// This getter and the other collection getters below hand back whatever instance the
        /// wrapped object returns, without copying. Any change a caller makes to that set goes to
        /// the wrapped object's instance.
        /// </summary>
        public HashSet<string> ExcludedItemLocations
        {
            get
            {
                HashSet<string> excludedItemLocations = inner.ExcludedItemLocations;
                return excludedItemLocations;
            }
        }

        public HashSet<string> SiteCollectionPatterns
        {
            get
            {
                HashSet<string> siteCollectionPatterns = inner.SiteCollectionPatterns;
                return siteCollectionPatterns;
            }
        }

        public HashSet<string> ExcludedViewItemLocations
        {
            get
            {
                HashSet<string> excludedViewItemLocations = inner.ExcludedViewItemLocations;
                return excludedViewItemLocations;
            }
        }

        public HashSet<string> ExcludedSitItemLocations
        {
            get
            {
                HashSet<string> excludedSitItemLocations = inner.ExcludedSitItemLocations;
                return excludedSitItemLocations;
            }
        }

        public HashSet<string> ExcludedSitSiteCollections
        {
            get
            {
                HashSet<string> excludedSitSiteCollections = inner.ExcludedSitSiteCollections;
                return excludedSitSiteCollections;
            }
        }

        public HashSet<string> ExcludedAicSiteCollections
        {
            get
            {
                HashSet<string> excludedAicSiteCollections = inner.ExcludedAicSiteCollections;
                return excludedAicSiteCollections;
            }
        }

        public HashSet<string> IncludedSitSiteCollections
        {
            get
            {
                HashSet<string> includedSitSiteCollections = inner.IncludedSitSiteCollections;
                return includedSitSiteCollections;
            }
        }

        public HashSet<string> IncludedSitSharingLinkContentTypes
        {
            get
            {
                HashSet<string> includedSitSharingLinkContentTypes = inner.IncludedSitSharingLinkContentTypes;
                return includedSitSharingLinkContentTypes;
            }
        }

        public HashSet<string> ExcludedAccounts
        {
            get
            {
                HashSet<string> excludedAccounts = inner.ExcludedAccounts;
                return excludedAccounts;
            }
        }

        public HashSet<int> ExcludedEventLogIds
        {
            get
            {
                HashSet<int> excludedEventLogIds = inner.ExcludedEventLogIds;
                return excludedEventLogIds;
            }
        }

        public List<Ellavan.Spa.Common.Core.Configurations.ScRequestMode> ScRequestModeSet
        {
            get
            {
                List<Ellavan.Spa.Common.Core.Configurations.ScRequestMode> scRequestModeSet = inner.ScRequestModeSet;
                return scRequestModeSet;
            }
        }

        public HashSet<UserAgentApplicationPattern> UserAgentPatterns
        {
            get
            {
                HashSet<UserAgentApplicationPattern> userAgentPatterns = inner.UserAgentPatterns;
                return userAgentPatterns;
            }
        }

        public Dictionary<AicRightsMappingSource, HashSet<string>> AicRightsMap
        {
            get
            {
                Dictionary<AicRightsMappingSource, HashSet<string>> aicRightsMap = inner.AicRightsMap;
                return aicRightsMap;
            }
        }

        /// <summary>
        /// The only settable member; both the read and the write pass straight through to the
        /// wrapped object.
        /// </summary>
        public TenantsInfo TenantsInfo
        {
            get
            {
                TenantsInfo tenantsInfo = inner.TenantsInfo;
                return tenantsInfo;
            }
            set
            {
                inner.TenantsInfo = value;
            }
        }

        /// <summary>
        /// Returns null whatever the wrapped object holds, like Configuration above.
        /// </summary>
        public Ellavan.Spa.Common.Account Account
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Forwarded, unlike Configuration, so parameter values still come from the wrapped object.
        /// </summary>
        public ManagedObjectConfiguration.Parameters ConfigParameters
        {
            get
            {
                return inner.ConfigParameters;
            }
        }
    }
}
