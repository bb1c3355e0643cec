/*
 * Wraps another IManagedObjectConfiguration so that its members run under a shared ILockPolicy.
 * Most getters, the TenantsInfo setter, UpdateConfiguration and ValidateConfiguration call the
 * wrapped object inside a using block over an AutoLock built on that policy. The same policy also
 * backs the explicit Lock and Unlock methods. Because every guarded member uses the one policy, an
 * update and a read are both made under it, and how they are ordered then depends on what the
 * policy enforces.
 */
using System.Collections.Generic;
using Ellavan.O365.Spa.Core.Configurations.Interfaces;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.UserAgent;

namespace Ellavan.O365.Spa.Core.Configurations
{
    public class ManagedObjectConfigurationThreadSafeDecorator : IManagedObjectConfiguration
    {
        /// <summary>
        /// The wrapped configuration, which does the real work; this class only adds locking around
        /// its calls.
        /// </summary>
        private readonly IManagedObjectConfiguration inner;
        /// <summary>
        /// One policy shared by every guarded member and by Lock and Unlock. Replacing it with a
        /// separate policy per member would stop reads and updates from being coordinated with each
        /// other.
        /// </summary>
        private readonly ILockPolicy policy;
        
        public ManagedObjectConfigurationThreadSafeDecorator(IManagedObjectConfiguration target, ILockPolicy lockPolicy)
        {
            inner = target;
            policy = lockPolicy;
        }

        /// <summary>
        /// Lock and Unlock act on the policy, not on the wrapped object, so inner.Lock is never
        /// called through this wrapper. If a caller holds Lock and then reads a guarded property, a
        /// second AutoLock is taken on the same policy; whether that nests depends on the policy.
        /// </summary>
        public void Lock()
        {
            policy.Lock();
        }

        public void Unlock()
        {
            policy.Unlock();
        }

        /// <summary>
        /// The value is read inside the using block and returned after it, so the AutoLock is
        /// disposed before the caller sees the result, even when the read throws. The lock covers
        /// only fetching the reference, not anything the caller later does with the returned
        /// object.
        /// </summary>
        public Interfaces.Configuration Configuration
        {
            get
            {
                Interfaces.Configuration configuration;
                using (AutoLock autoLock = new AutoLock(policy))
                {
                    Interfaces.Configuration configuration2 = inner.Configuration;
                    configuration = configuration2;
                }
                return configuration;
            }
        }

        /// <summary>
        /// Runs under the same policy as the getters, so a getter and an update are both made under
        /// the shared policy.
        /// </summary>
        public void UpdateConfiguration()
        {
            using (AutoLock autoLock = new AutoLock(policy))
            {
                inner.UpdateConfiguration();
            }
        }

        /// <summary>
        /// Validation also runs under the shared policy, so it sees the configuration under the
        /// same locking as an update.
        /// </summary>
        public void ValidateConfiguration()
        {
            using (AutoLock autoLock = new AutoLock(policy))
            {
                inner.ValidateConfiguration();
            }
        }

        /// <summary>
        /// Only retrieving the set reference is guarded. Once returned, enumerating or changing the
        /// set happens outside the lock. This holds for each collection getter below that uses the
        /// same pattern.
        /// </summary>
        public HashSet<string> ExcludedItemLocations
        {
            get
            {
                HashSet<string> excludedItemLocations;
                using (AutoLock autoLock = new AutoLock(policy))
                {
                    HashSet<string> excludedItemLocations2 = inner.ExcludedItemLocations;
                    excludedItemLocations = excludedItemLocations2;
                }
                return excludedItemLocations;
            }
        }

        public HashSet<string> SiteCollectionPatterns
        {
            get
            {
                HashSet<string> siteCollectionPatterns;
                using (AutoLock autoLock = new AutoLock(policy))
                {
                    HashSet<string> siteCollectionPatterns2 = inner.SiteCollectionPatterns;
                    siteCollectionPatterns = siteCollectionPatterns2;
                }
                return siteCollectionPatterns;
            }
        }

        public HashSet<string> ExcludedViewItemLocations
        {
            get
            {
                HashSet<string> excludedViewItemLocations;
                using (AutoLock autoLock = new AutoLock(policy))
                {
                    HashSet<string> excludedViewItemLocations2 = inner.ExcludedViewItemLocations;
                    excludedViewItemLocations = excludedViewItemLocations2;
                }
                return excludedViewItemLocations;
            }
        }

        public HashSet<string> ExcludedSitItemLocations
        {
            get
            {
                HashSet<string> excludedSitItemLocations;
                using (AutoLock autoLock = new AutoLock(policy))
                {
                    HashSet<string> excludedSitItemLocations2 = inner.ExcludedSitItemLocations;
                    excludedSitItemLocations = excludedSitItemLocations2;
                }
                return excludedSitItemLocations;
            }
        }

        /// <summary>
        /// The SIT and AIC site collection sets follow the same guarded-read pattern as the item
        /// location sets above.
        /// </summary>
        public HashSet<string> ExcludedSitSiteCollections
        {
            get
            {
                HashSet<string> excludedSitSiteCollections;
                using (AutoLock autoLock = new AutoLock(policy))
                {
                    HashSet<string> excludedSitSiteCollections2 = inner.ExcludedSitSiteCollections;
                    excludedSitSiteCollections = excludedSitSiteCollections2;
                }
                return excludedSitSiteCollections;
            }
        }

        public HashSet<string> ExcludedAicSiteCollections
        {
            get
            {
                HashSet<string> excludedAicSiteCollections;
                using (AutoLock autoLock = new AutoLock(policy))
                {
                    HashSet<string> excludedAicSiteCollections2 = inner.ExcludedAicSiteCollections;
                    excludedAicSiteCollections = excludedAicSiteCollections2;
                }
                return excludedAicSiteCollections;
            }
        }

        public HashSet<string> IncludedSitSiteCollections
        {
            get
            {
                HashSet<string> includedSitSiteCollections;
                using (AutoLock autoLock = new AutoLock(policy))
                {
                    HashSet<string> includedSitSiteCollections2 = inner.IncludedSitSiteCollections;
                    includedSitSiteCollections = includedSitSiteCollections2;
                }
                return includedSitSiteCollections;
            }
        }

        public HashSet<string> IncludedSitSharingLinkContentTypes
        {
            get
            {
                HashSet<string> includedSitSharingLinkContentTypes;
                using (AutoLock autoLock = new AutoLock(policy))
                {
                    HashSet<string> includedSitSharingLinkContentTypes2 = inner.IncludedSitSharingLinkContentTypes;
                    includedSitSharingLinkContentTypes = includedSitSharingLinkContentTypes2;
                }
                return includedSitSharingLinkContentTypes;
            }
        }

        /// <summary>
        /// ExcludedAccounts is fetched under the lock in the same way, with the set itself used
        /// unguarded by the caller.
        /// </summary>
        public HashSet<string> ExcludedAccounts
        {
            get
            {
                HashSet<string> excludedAccounts;
                using (AutoLock autoLock = new AutoLock(policy))
                {
                    HashSet<string> excludedAccounts2 = inner.ExcludedAccounts;
                    excludedAccounts = excludedAccounts2;
                }
                return excludedAccounts;
            }
        }

        /// <summary>
        /// Same guarded read for the integer set of event log ids.
        /// </summary>
        public HashSet<int> ExcludedEventLogIds
        {
            get
            {
                HashSet<int> excludedEventLogIds;
                using (AutoLock autoLock = new AutoLock(policy))
                {
                    HashSet<int> excludedEventLogIds2 = inner.ExcludedEventLogIds;
                    excludedEventLogIds = excludedEventLogIds2;
                }
                return excludedEventLogIds;
            }
        }

        /// <summary>
        /// This getter and AicRightsMap below read the wrapped object directly, with no AutoLock
        /// around the call.
        /// </summary>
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
        /// The getter and setter both take the shared policy, so a read and a write of TenantsInfo
        /// are both made under the same lock.
        /// </summary>
        public TenantsInfo TenantsInfo
        {
            get
            {
                TenantsInfo tenantsInfo;
                using (AutoLock autoLock = new AutoLock(policy))
                {
                    TenantsInfo tenantsInfo2 = inner.TenantsInfo;
                    tenantsInfo = tenantsInfo2;
                }
                return tenantsInfo;
            }
            set
            {
                using (AutoLock autoLock = new AutoLock(policy))
                {
                    inner.TenantsInfo = value;
                }
            }
        }

        /// <summary>
        /// Forwards to the wrapped Account under the lock; if that wrapped object is the omits
        /// wrapper above, this returns null.
        /// </summary>
        public Ellavan.Spa.Common.Account Account
        {
            get
            {
                Ellavan.Spa.Common.Account account;
                using (AutoLock autoLock = new AutoLock(policy))
                {
                    Ellavan.Spa.Common.Account account2 = inner.Account;
                    account = account2;
                }
                return account;
            }
        }

        /// <summary>
        /// ConfigParameters uses the same guarded read, and the returned object is used outside the
        /// lock.
        /// </summary>
        public ManagedObjectConfiguration.Parameters ConfigParameters
        {
            get
            {
                ManagedObjectConfiguration.Parameters parameters;
                using (AutoLock autoLock = new AutoLock(policy))
                {
                    ManagedObjectConfiguration.Parameters parameters2 = inner.ConfigParameters;
                    parameters = parameters2;
                }
                return parameters;
            }
        }

        /// <summary>
        /// The list reference is taken under the lock like the sets above, and the caller then uses
        /// it outside the lock.
        /// </summary>
        public List<Ellavan.Spa.Common.Core.Configurations.ScRequestMode> ScRequestModeSet
        {
            get
            {
                List<Ellavan.Spa.Common.Core.Configurations.ScRequestMode> scRequestModeSet;
                using (AutoLock autoLock = new AutoLock(policy))
                {
                    List<Ellavan.Spa.Common.Core.Configurations.ScRequestMode> scRequestModeSet2 = inner.ScRequestModeSet;
                    scRequestModeSet = scRequestModeSet2;
                }
                return scRequestModeSet;
            }
        }
    }
}
