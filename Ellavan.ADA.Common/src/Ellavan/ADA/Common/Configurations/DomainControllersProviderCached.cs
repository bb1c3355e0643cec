/*
 * Supplies the DNS host names of a domain's controllers. It finds them through a searcher and
 * keeps the last discovered list in a per-domain settings store as a fallback. Discovery stores
 * the unfiltered entries. Read-only controllers and empty host names are filtered out on the way
 * out, for fresh and cached results alike, so the reading instance's constructor flags decide what
 * is returned.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.Common;
using Ellavan.Common.ActiveDirectory;

namespace Ellavan.ADA.Common.Configurations
{
	public class DomainControllersProviderCached : IDomainControllersProvider
	{
		public DomainControllersProviderCached(bool excludeReadOnlyDC = true, bool excludeEmptyHostName = true)
		{
			this.excludeReadOnlyDC = excludeReadOnlyDC;
			this.excludeEmptyHostName = excludeEmptyHostName;
		}

		public override string GetDomainController(string domainName, AuthenticationInfo authInfo, bool forceRediscovery = true)
		{
			var dcList = this.GetDomainControllers(domainName, authInfo, forceRediscovery);
			// The filtered list can be empty even when discovery or the cache succeeded, for
			// example when every controller is read-only and read-only ones are excluded; that
			// case throws.
			if (dcList.Count == 0)
				throw new Exception(QAR.D_IFDomainControllersProvider_NoDomainControllersFound);
			return dcList.First();
		}

		public override IReadOnlyCollection<string> GetDomainControllers(string domainName, AuthenticationInfo authInfo)
		{
			return this.GetDomainControllers(domainName, authInfo, true);
		}

		public IReadOnlyCollection<string> GetDomainControllers(string domainName, AuthenticationInfo authInfo = null, bool forceRediscovery = true)
		{
			System.Diagnostics.Trace.TraceInformation(String.Format(QAR.D_DomainControllersProvider_GetDomainControllers, forceRediscovery, this.excludeReadOnlyDC, this.excludeEmptyHostName));

			// Without forced rediscovery the cache is tried first, and discovery runs only on a
			// cache miss, with no further fallback if it fails.
			if (!forceRediscovery)
			{
				if (this.TryGetCachedEntries(domainName, out var tmp))
					return tmp;

				return this.DiscoverDomainControllers(domainName, authInfo);
			}

			try
			{
				return this.DiscoverDomainControllers(domainName, authInfo);
			}
			catch (Exception e)
			{
				System.Diagnostics.Trace.TraceWarning(QAR.D_DomainControllersProvider_ErrorWhileDiscovety, e);

				// With forced rediscovery the cache is used only when discovery throws; an empty
				// but successful discovery result is returned as it is.
				if (this.TryGetCachedEntries(domainName, out var cachedEntries))
					return cachedEntries;

				throw;
			}
		}

		private IReadOnlyCollection<string> DiscoverDomainControllers(string domainName, AuthenticationInfo authInfo)
		{
			if (authInfo == null)
			{
				authInfo = AuthenticationInfo.Default;
			}
			// The entries are filtered before caching, but the full unfiltered list is what gets
			// stored.
			var domainControllerEntries = DomainControllersSearcher.GetDomainControllers(domainName, authInfo);
			var filteredDomainController = this.FilterDomainControllers(domainControllerEntries);
			try
			{
				Trace.TraceInformation(QAR.D_TraceCacheDomainController, domainName);
				var key = new DomainControllerSettingsStore(domainName);
				var value = new DomainControllerEntries() {DomainControllers = new List<DomainControllerEntry>(domainControllerEntries)};
				key.SaveEntries(value);
			}
			catch (Exception ex)
			{
				Trace.TraceWarning(QAR.D_DomainControllerProvider_TraceDomainControllersList, ex);
			}

			return filteredDomainController.Select(dc => dc.DnsHostName).ToList();
		}

		private IReadOnlyCollection<DomainControllerEntry> FilterDomainControllers(IReadOnlyCollection<DomainControllerEntry> domainControllers)
		{
			var filteredDomainControllers = new List<DomainControllerEntry>();
			var invalidDomainControllers = new List<DomainControllerEntry>();

			foreach (var domainController in domainControllers)
			{
				// The && tests bind tighter than ||, so an entry is rejected when either enabled
				// rule matches it.
				if (this.excludeReadOnlyDC && domainController.ReadOnlyDC || this.excludeEmptyHostName && String.IsNullOrEmpty(domainController.DnsHostName))
					invalidDomainControllers.Add(domainController);
				else
					filteredDomainControllers.Add(domainController);
			}

			Trace.TraceInformation(QAR.D_DomainControllersProvider_CannotBeUsedFor + String.Join(@",", invalidDomainControllers.Select(d => d.DistinguishedName).ToArray()));
			Trace.TraceInformation(QAR.D_DomainControllersProvider_ListOf + String.Join(@",", filteredDomainControllers.Select(dc => dc.DistinguishedName).ToArray()));

			return filteredDomainControllers;
		}

		private bool TryGetCachedEntries(string domainName, out IReadOnlyCollection<string> cachedEntries)
		{
			Trace.TraceInformation(QAR.D_DomainControllersProvider_TryGetCache);
			var cacheKey = new DomainControllerSettingsStore(domainName);
			if (!cacheKey.TryLoadEntries(out var dmc))
			{
				Trace.TraceInformation(QAR.D_DomainControllersProvider_CacheNotFound);
				// On a miss the out value is an empty list, so callers do not get null.
				cachedEntries = new List<string>();
				return false;
			}

			Trace.TraceInformation(QAR.D_DomainControllersProvider_CachedDomainFound + String.Join(@",", dmc.DomainControllers.Select(dc => dc.DnsHostName).ToArray()));

			// Cached entries go through the same filter as fresh ones, so a cache written by an
			// instance with other flags is filtered again here.
			var filteredEntries = this.FilterDomainControllers(dmc.DomainControllers);
			cachedEntries = filteredEntries.Select(e => e.DnsHostName).ToList();

			return true;
		}

		private readonly bool excludeEmptyHostName;
		private readonly bool excludeReadOnlyDC;
	}
}
