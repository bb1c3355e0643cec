/*
 * Resolves which servers to use as global catalogs for one domain and caches the list after the
 * first successful lookup. A configured server list is loaded first. When it is empty, every
 * forest global catalog plus the domain's controllers is returned, deduplicated without regard to
 * case. Otherwise only configured names that match a forest global catalog or a domain controller
 * are kept. If the forest lookup throws, the configured list is returned uncached, so the next
 * call tries again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices.ActiveDirectory;
using System.Linq;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Configurations;
using Ellavan.ADA.Common.EllavanLists;

internal sealed class GlobalCatalogResolver
{
	private string domainName;

	private List<string> globalCatalogs;

	public GlobalCatalogResolver(string domainName)
	{
		this.domainName = domainName;
	}

	public IList<string> GetGlobalCatalogs()
	{
		if (globalCatalogs == null)
		{
			List<string> listedServers = new List<string>();
			try
			{
				// A load failure is only traced; resolution goes on with an empty list and so
				// falls back to forest discovery.
				listedServers = new List<string>(EllaVanListsUtils.LoadListData(domainName, ResourceStrings.GetString(-1403119719)));
			}
			catch (Exception ex)
			{
				string message = ResourceStrings.GetString(-1403119683) + ex.ToString();
				Trace.TraceWarning(message);
			}
			try
			{
				DomainTarget target = new DomainTarget();
				Forest forest = Singleton<DomainConfiguration>.Instance.GetForest(domainName);
				target.domainDnsName = Singleton<DomainConfiguration>.Instance.GetDomainDNS(domainName);
				// Null when no forest domain has this DNS name; domain controllers are then not
				// queried.
				Domain domain = forest.Domains.Cast<Domain>().FirstOrDefault(target.MatchesDomainName);
				globalCatalogs = new List<string>();
				if ((listedServers == null) || (listedServers.Count == 0))
				{
					HashSet<string> hashSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
					foreach (GlobalCatalog catalog in forest.GlobalCatalogs)
					{
						hashSet.Add(catalog.Name);
					}
					if (domain != null)
					{
						var array = new DomainControllersProviderCached(false, true).GetDomainControllers(target.domainDnsName, null, true);
						foreach (string item in array)
						{
							hashSet.Add(item);
						}
					}
					globalCatalogs = hashSet.ToList();
				}
				else
				{
					foreach (string listedServer in listedServers)
					{
						bool isGlobalCatalog = false;
						foreach (GlobalCatalog catalog in forest.GlobalCatalogs)
						{
							if (listedServer.EqualsCaseInsensitive(catalog.Name))
							{
								// Adds the catalog's own spelling, so a listed "dc1" matching
								// catalog "DC1" yields "DC1".
								globalCatalogs.Add(catalog.Name);
								isGlobalCatalog = true;
								break;
							}
						}
						if (!isGlobalCatalog && domain != null)
						{
							var domainControllers = new DomainControllersProviderCached(false, true).GetDomainControllers(target.domainDnsName, null, true);
							foreach (string text in domainControllers)
							{
								if (listedServer.EqualsCaseInsensitive(text))
								{
									globalCatalogs.Add(text);
								}
							}
						}
					}
				}
			}
			catch (Exception ex2)
			{
				Trace.TraceWarning(ResourceStrings.GetString(-1403119857), ex2);
				globalCatalogs = null;
				return listedServers;
			}
		}
		return globalCatalogs;
	}

	private sealed class DomainTarget
	{
		/// <summary>
		/// Read by MatchesDomainName so it can serve as the FirstOrDefault predicate over the
		/// forest's domains.
		/// </summary>
		public string domainDnsName;

		internal bool MatchesDomainName(Domain domain)
		{
			return domain.Name.EqualsCaseInsensitive(domainDnsName);
		}
	}
}
