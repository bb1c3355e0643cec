/*
 * Memoizes DomainConfiguration.Instance.GetDomainParameters per domain name, ignoring case, with
 * one dictionary for successes and one set for failures. GetDomainParameters is synchronized on
 * the instance, so lookups and cache updates on one cache object run one at a time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Ellavan.ADA.Common.Configurations
{
    /// <summary>
    ///     Provides cached information about domains in forest
    /// </summary>
    public class DomainParametersCache
    {
        private readonly Dictionary<string, DomainParameters> successfullyResolvedDomains;
        private readonly HashSet<string> failedToResolveDomains;

        /// <summary>
        ///     Creates instance of <see cref="Ellavan.ADA.Common.Configurations.DomainParametersCache" />
        /// </summary>
        public DomainParametersCache()
        {
            failedToResolveDomains = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            successfullyResolvedDomains = new Dictionary<string, DomainParameters>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        ///     Provides cached information about a domain
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public DomainParameters GetDomainParameters(string domainName)
        {
            // A domain that failed once returns null on every later call for the life of this
            // instance, with no retry.
            if (failedToResolveDomains.Contains(domainName))
                return null;

            DomainParameters tempDomainParameters;
            if (successfullyResolvedDomains.TryGetValue(domainName, out tempDomainParameters))
            {
                return tempDomainParameters;
            }

            try
            {
                tempDomainParameters = DomainConfiguration.Instance.GetDomainParameters(domainName);
                successfullyResolvedDomains.Add(domainName, tempDomainParameters);
            }
            catch(Exception ex)
            {
                Trace.TraceError("Failed to resolve a name for domain {0}, cause: {1}", domainName, ex);
                // When GetDomainParameters throws, tempDomainParameters keeps the null set by
                // TryGetValue, so this call also returns null after logging.
                failedToResolveDomains.Add(domainName);
            }

            return tempDomainParameters;
        }
    }
}
