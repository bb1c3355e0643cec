/*
 * Lists a domain's crossRef entries from the configuration partition and turns matching pairs into
 * DomainControllerEntry values. The public overloads look up the domain's distinguished name
 * through the DomainConfiguration cache. They then query over LDAP with the given or default
 * credentials. Results whose objectCategory begins with "CN=Server,C", ignoring case, are
 * collected by nCName as sites, and the rest are indexed by nCName. Each site found in that index
 * yields one entry, built from the indexed result.
 */
namespace Ellavan.ADA.Common
{
	using System;
	using System.Collections.Generic;
	using System.DirectoryServices;
	using System.DirectoryServices.ActiveDirectory;
	using System.Diagnostics;
	using Ellavan.Common.ActiveDirectory;
	using AdConnectionFactory = Ellavan.Common.ActiveDirectory.AdConnectionFactory;

	public class DomainControllersSearcher
	{
		public static IReadOnlyCollection<DomainControllerEntry> GetDomainControllers(string domainName)
		{
			return GetDomainControllers(domainName, AuthenticationInfo.Default);
		}

		public static IReadOnlyCollection<DomainControllerEntry> GetDomainControllers(string domainName, AuthenticationInfo authInfo)
		{
			// A domain looked up earlier reuses its cached distinguished name instead of querying
			// again.
			var dnDomainName = DomainConfiguration.Instance.GetDomainParameters(domainName, authInfo).DNDomainName;
			return GetDomainControllers(domainName, dnDomainName, authInfo, null);
		}
		#region Implementation

		/// <summary>
		/// Finds crossRef objects under the configuration partition whose nCName matches, then
		/// pairs entries by nCName. Returns an empty list when nothing pairs up.
		/// </summary>
		private static IReadOnlyCollection<DomainControllerEntry> GetDomainControllers(string domainName, string dnDomainName, AuthenticationInfo authInfo, string forestName)
		{
			var result = new List<DomainControllerEntry>();
			var sites = new List<string>();
			var names = new Dictionary<string, SearchResult>();

			var defaultNamingContext = ADChangeSecure.GetRootDSEPropertyStringValue(domainName, "defaultNamingContext", authInfo);
			var objectName = (forestName == null ? "CN=Configuration," + defaultNamingContext : "GC://CN=Configuration," + forestName + "," + defaultNamingContext);
			var path = String.Format("LDAP://{0}/{1}", domainName, objectName);

			using (DirectoryEntry directoryEntry = AdConnectionFactory.AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectoryEntry(path, authInfo))
			{
				// The distinguished name is escaped so that characters special in LDAP filters
				// cannot alter the filter.
				var filter = String.Format("(&(objectCategory=crossRef)(nCName={0}))", LdapEscaper.Escape(dnDomainName));
				using (DirectorySearcher s = AdConnectionFactory.AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectorySearcher(directoryEntry, @filter, new string[0], SearchScope.Subtree))
				{
					s.PropertiesToLoad.Add("nCName");
					s.PropertiesToLoad.Add("dnsRoot");
					s.PropertiesToLoad.Add("nETBIOSName");
					s.PropertiesToLoad.Add("objectCategory");
					s.PropertiesToLoad.Add("instanceType");

					using (var searchResults = s.FindAll())
					{
						foreach (SearchResult sr in searchResults)
						{
							string categoryName;
							// This is break, not continue: a result without a readable
							// objectCategory ends the loop and drops every result after it.
							if (!SearchResultReader.TryGetString(sr, "objectCategory", out categoryName)) break;
							// The length check keeps Compare's Substring in range; only the first
							// 11 characters, "CN=Server,C", are compared.
							if (categoryName.Length >= 11 && Compare(categoryName, 0, 11, "CN=Server,CN=", 0, 11) == 0)
							{
								string name;
								if (!SearchResultReader.TryGetString(sr, "nCName", out name)) break;
								sites.Add(name);
							}
							else
							{
								string name;
								if (!SearchResultReader.TryGetString(sr, "nCName", out name)) break;
								// Dictionary.Add throws if two non-server results share the same
								// nCName.
								names.Add(name, sr);
							}
						}
					}
				}
			}

			foreach (var site in sites)
			{
				SearchResult sr;
				// A site entry produces a controller only when some other result's nCName equals
				// it; the match is case-sensitive because the dictionary
				// uses the default comparer.
				if (names.TryGetValue(site, out sr))
				{
					var dcEntry = new DomainControllerEntry();
					string propertyValue;
					SearchResultReader.TryGetString(sr, "nCName", out propertyValue);
					dcEntry.DistinguishedName = propertyValue;
					SearchResultReader.TryGetString(sr, "dnsRoot", out propertyValue);
					dcEntry.DnsHostName = propertyValue;
					SearchResultReader.TryGetString(sr, "objectCategory", out propertyValue);
					dcEntry.ObjectCategory = propertyValue;
					bool isReadOnly;

					// instanceType is read as a bool; when it cannot be read, the controller is
					// treated as writable.
					if (SearchResultReader.TryGetBool(sr, "instanceType", out isReadOnly))
					{
						dcEntry.ReadOnlyDC = isReadOnly;
					}
					else
					{
						dcEntry.ReadOnlyDC = false;
					}

					result.Add(dcEntry);
				}
				else
				{
					Trace.TraceInformation("No matching domain in search result for: " + site);
				}
			}

			return result;
		}

		/// <summary>
		/// Compares the given lengths taken from each string at their offsets, ordinally and
		/// ignoring case, and returns the sign of string.Compare. Substring throws
		/// ArgumentOutOfRangeException when offset plus length passes the string's end, for example
		/// offset 0 and length 11 on a 10-character string.
		/// </summary>
		public static int Compare(string string1, int offset1, int length1, string string2, int offset2, int length2)
		{
			if (string1 == null)
			{
				throw new ArgumentNullException("string1");
			}

			if (string2 == null)
			{
				throw new ArgumentNullException("string2");
			}

			var x = string1.Substring(offset1, length1);
			var y = string2.Substring(offset2, length2);
			return string.Compare(x, y, StringComparison.OrdinalIgnoreCase);
		}
		#endregion Implementation
	}
}
