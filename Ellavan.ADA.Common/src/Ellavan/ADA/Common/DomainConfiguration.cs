/*
 * Process-wide cache of Active Directory forest and domain facts, keyed by lower-cased names so
 * that lookups ignore case. Forest lookups go through InitializeForestNoCatch, which first scans
 * the cached forests for one that lists the domain and only on a miss asks the forest provider. It
 * then records every domain of that forest, so later lookups for sibling domains hit the cache.
 * Domain DNS and distinguished names are cached separately per domain, and TryGetDomainParameters
 * remembers domains that failed. Initialize swaps the providers but keeps what is already cached,
 * so it must run before the first lookup.
 */
namespace Ellavan.ADA.Common
{
    using System;
    using System.Collections.Generic;
    using System.DirectoryServices.ActiveDirectory;
    using System.Diagnostics;
    using System.Linq;
    using Ellavan.Auditing.Services;
    using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
    using Ellavan.Common.ActiveDirectory;
    using Ellavan.ADA.Common.Configurations;
    using System.Security.Principal;
    using System.DirectoryServices;


    public sealed class DomainConfiguration : Singleton<DomainConfiguration>
    {
        /// <summary>
        /// Maps a lower-case forest name to its context; each context lists its domains keyed by
        /// lower-case domain name. Guarded by locking on this dictionary.
        /// </summary>
        private readonly Dictionary<string, ForestContext> _domainDescriptors = new Dictionary<string, ForestContext>();
		private readonly Dictionary<string, DomainParameters> _domainParameters = new Dictionary<string, DomainParameters>();

        /// <summary>
        /// Domains whose parameter lookup threw, compared ignoring case; nothing removes entries,
        /// so a domain that failed once is skipped for the life of the process.
        /// </summary>
        private readonly HashSet<string> _invalidDomains = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        
		private IForestProvider _forestProvider = new DefaultForestProvider();
		private IDomainControllersProvider _dcProvider = new DefaultDomainControllersProvider();

		private DomainConfiguration()
		{
		}

		private void SetDomainControllersProvider(IDomainControllersProvider provider)
		{
			_dcProvider = provider;
		}

		public IDomainControllersProvider DomainControllersProvider
		{
			get
			{
				return _dcProvider;
			}
		}

		public void Initialize(IForestProvider forestProvider, IDomainControllersProvider domainControllersProvider)
		{
			_forestProvider = forestProvider;
			SetDomainControllersProvider(domainControllersProvider);
		}

		public Forest GetForest(string domainName)
        {
            var descriptor = GetDomainDescriptor(domainName.ToLower());
            // Null when the resolved forest does not list the domain; errors from the forest
            // provider still propagate.
            return descriptor == null ? null : descriptor.GetForest();
        }

        private ForestContext GetDomainDescriptor(string domain)
        {
            // On a cache hit InitializeForestNoCatch returns Forest.Name unchanged, which may not
            // be lower case, so the key is lowered here to match how entries were stored.
            var key = InitializeForestNoCatch(domain.ToLower()).ToLower();
            if (!string.IsNullOrEmpty(key))
            {
                lock (_domainDescriptors)
                {
                    var forestDescriptor = _domainDescriptors[key];
                    if (forestDescriptor.GetDomainObjects().ContainsKey(domain.ToLower()))
                    {
                        return forestDescriptor;
                    }
                }
            }
            
            return null;
        }

        /// <summary>
        /// Determines is given domain root domain in the forest
        /// </summary>
        public bool IsForestRootDomain(string domainName)
        {
            return domainName.EqualsCaseInsensitive(ADChangeSecure.GetRootDomainCName(domainName));
        }

        /// <summary>
        /// Checks whether we can reach the domain
        /// </summary>
        public bool CheckForestName(string strDomain)
        {
            // InitializeForest logs any exception and returns an empty string, which turns into
            // false here.
            return !string.IsNullOrEmpty(InitializeForest(strDomain));
        }

        public string InitializeForest(string domainName)
        {
            try
            {
                return InitializeForestNoCatch(domainName);
            }
            catch (Exception e)
            {
                Trace.TraceWarning("Failed to get the name of the forest '{0}'. Details: {1}", domainName, e.ToString());
                return string.Empty;
            }
        }

        public string InitializeForestNoCatch(string domainName)
        {
            domainName = domainName.ToLower();

            var forestName = GetForestNameForDomainName(domainName);
            if (string.IsNullOrEmpty(forestName))
            {
                // Cache miss: load the forest and index all of its domains, so looking up a child
                // domain also caches its parent and siblings under the same context.
                var forest = _forestProvider.GetForest(domainName);
                var domains = forest.Domains;
                var descriptor = new ForestContext(forest);
                foreach (Domain domain in domains)
                {
                    Trace.TraceInformation("Get domain descriptor for '{0}'.", domain.Name);
                    descriptor.GetDomainObjects().Add(domain.Name.ToLower(), new DomainObject(domain));
                }
                lock (_domainDescriptors)
                {
                    // Indexer assignment replaces any context already stored for the same forest
                    // instead of throwing.
                    _domainDescriptors[descriptor.GetForest().Name.ToLower()] = descriptor;
                }
                // A miss returns the lower-case forest name, while a hit returns Forest.Name as
                // cached.
                forestName = descriptor.GetForest().Name.ToLower();
            }

            return forestName;
        }

		public Forest GetForestNoCache(string domainName, AuthenticationInfo authenticationInfo)
		{
			// Bypasses the cache and passes the given credentials through on every call.
			return _forestProvider.GetForest(domainName, authenticationInfo);
		}

		public Forest GetForestNoCache(ScopeCommonSettings scopeSettings)
		{
			return GetForestNoCache(scopeSettings.Name, new AuthenticationInfo(scopeSettings.AccountInfo.UserName, scopeSettings.AccountInfo.Password));
		}

		/// <summary>
		/// Returns the name of the cached forest that contains the given domain,
		/// or an empty string if no cached forest contains it
		/// </summary>
        private string GetForestNameForDomainName(string domainName)
        {
            domainName = domainName.ToLower();

            lock (_domainDescriptors)
            {
                foreach (var descriptor in _domainDescriptors.Values)
                {
                    if (descriptor.GetDomainObjects().ContainsKey(domainName))
                    {
                        return descriptor.GetForest().Name;
                    }        
                }
            }

            return string.Empty;
        }

		public DomainParameters GetDomainParameters(string domainName)
		{
			return GetDomainParameters(domainName, AuthenticationInfo.Default);
		}

		public DomainParameters GetDomainParameters(string domainName, AuthenticationInfo authInfo)
		{
			DomainParameters parameters = null;
			domainName = domainName.ToLower();
			// The AD lookup runs while the lock is held, so concurrent callers wait even for other
			// domains. If AD_Utils throws, nothing is stored and the next call tries again. For
			// example, "Corp" and "corp" share one entry.
			lock (_domainParameters)
    {
        if (!_domainParameters.ContainsKey(domainName))
        {
            var dnsDomainName = string.Empty;
            var dnDomainName = string.Empty;

							AD_Utils.GetDomainParameters(domainName.ToLower(), ref dnsDomainName, ref dnDomainName);
            parameters = new DomainParameters(domainName.ToLower(), dnsDomainName, dnDomainName);
							_domainParameters.Add(domainName, parameters);
        }
        else
        {
							parameters = _domainParameters[domainName];
        }
    }
			return parameters;
		}

		/// <summary>
		/// Unlike TryGetDomainParameters, this throws when the lookup fails.
		/// </summary>
		public string GetDomainDNS(string domainName)
		{
			return GetDomainParameters(domainName).DNSDomainName;
		}

        public bool TryGetDomainParameters(string domainName, out DomainParameters domainParameters)
        {
            // Skips the lookup outright for domains that failed before. GetDomainParameters
            // lower-cases the name, and this set ignores case, so both match the same way.
            if (!_invalidDomains.Contains(domainName))
            {
                try
                {
                    domainParameters = GetDomainParameters(domainName);                    
                    return true;
                }
                catch (Exception ex)
                {
                    // Recorded before logging, so every later call for this domain returns false
                    // without contacting AD.
                    _invalidDomains.Add(domainName);
                    Trace.TraceError("Failed to get domain parameters for: {0}. Error details: {1}", domainName, ex);
                }
            }

            domainParameters = null;
            return false;
        }

		/// <summary>
		/// Throws when the lookup fails, like GetDomainDNS.
		/// </summary>
		public string GetDomainDN(string domainName)
		{
			return GetDomainParameters(domainName).DNDomainName;
		}
  }
}
