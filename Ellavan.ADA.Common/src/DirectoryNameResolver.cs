/*
 * Resolves directory objects to names over LDAP, by object GUID or by account name, through one
 * shared singleton. Each lookup first maps the domain to its forest root's distinguished name,
 * which is cached per lower-cased domain. It then checks a per-root cache before running a FindOne
 * search built from resource strings and the key. Both hits and misses are cached, a miss or any
 * exception as an empty string, so a failed key is not queried again while the instance lives. The
 * caches are plain dictionaries guarded by locks on the dictionary objects themselves.
 */
using Ellavan.ADA.Common;
using Ellavan.Common.ActiveDirectory.AdConnectionFactory;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices;
using System.Text;


sealed class DirectoryNameResolver : Singleton<DirectoryNameResolver>
{
    /// <summary>
    /// Maps a lower-cased domain name to the distinguished name of its forest's root domain.
    /// </summary>
    private Dictionary<string, string> _domainRootdsCache = new Dictionary<string, string>();
    /// <summary>
    /// Forest root DN, then account name, mapped to the resolved name; an empty value records a
    /// failed lookup.
    /// </summary>
    private Dictionary<string, Dictionary<string, string>> _ntAdSupportResolveNameCacheTable =
        new Dictionary<string, Dictionary<string, string>>();
    /// <summary>
    /// Forest root DN, then GUID string, mapped to the resolved name, with the same empty-value
    /// rule.
    /// </summary>
    private Dictionary<string, Dictionary<string, string>> _ntAdSupportResolveGuidCacheTable =
        new Dictionary<string, Dictionary<string, string>>();
    private DirectoryNameResolver()
    {
        
    }
    /// <summary>
    /// Gets domain root full path name
    /// </summary>
    private string GetDomainRootDse(string domainName)
    {
        // Lower-casing makes domain names that differ only in case share one entry. A null name
        // throws here, and the Try methods catch it.
        domainName = domainName.ToLower();
        //fast map in lock
        lock (_domainRootdsCache)
        {
            if (_domainRootdsCache.ContainsKey(domainName))
                return _domainRootdsCache[domainName];
        }
        // Reads distinguishedName of the forest root domain outside the lock, so two threads that
        // miss on the same domain may both query; the check before Add keeps the first stored
        // value.
        string sDomainRootDse = DomainConfiguration.Instance.GetForest(domainName).RootDomain.GetDirectoryEntry().Properties["distinguishedName"][0].ToString();
        lock (_domainRootdsCache)
        {
            if (!_domainRootdsCache.ContainsKey(domainName))
                _domainRootdsCache.Add(domainName, sDomainRootDse);
        }
        return sDomainRootDse;
    }

    /// <summary>
    /// Creates the inner dictionary for a new domain key, then inserts or overwrites the value, all
    /// under one lock on the outer dictionary.
    /// </summary>
    private static void AddToCacheDictionaryDictionary(Dictionary<string, Dictionary<string, string>> domainCacheHolder,
        string domainName, string key, string value)
    {
        lock (domainCacheHolder)
        {
            Dictionary<string, string> keyValueHolder;
            if (domainCacheHolder.ContainsKey(domainName))
            {
                keyValueHolder = domainCacheHolder[domainName];
            }
            else
            {
                keyValueHolder = new Dictionary<string, string>();
                domainCacheHolder.Add(domainName, keyValueHolder);
            }
            if (keyValueHolder.ContainsKey(key))
            {
                keyValueHolder[key] = value;
            }
            else
            {
                keyValueHolder.Add(key, value);
            }
        }
    }

    /// <summary>
    /// Sets value only on a hit, so on a miss the caller's value stays as it was.
    /// </summary>
    private static bool TryToFindInCacheDictionaryDictionary(Dictionary<string, Dictionary<string, string>> domainCacheHolder,
        string domainName, string key, ref string value)
    {
        lock (domainCacheHolder)
        {
            if (domainCacheHolder.ContainsKey(domainName))
            {
                Dictionary<string, string> keyValueHolder = domainCacheHolder[domainName];
                if (keyValueHolder.ContainsKey(key))
                {
                    value = keyValueHolder[key];
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Returns true only when a name was found now or earlier; otherwise resolvedName is
    /// String.Empty.
    /// </summary>
    public bool TryGetNameByGuid(string objectGuid, string domainName, out string resolvedName)
    {
        resolvedName = String.Empty;
        string domainRootDse;
        bool retVal = false;
        domainRootDse = String.Empty;

        try
        {
            domainRootDse = GetDomainRootDse(domainName);
            // A cached empty string, left by an earlier miss or error, returns false without
            // querying the directory.
            if (TryToFindInCacheDictionaryDictionary(_ntAdSupportResolveGuidCacheTable, domainRootDse, objectGuid, ref resolvedName))
                return !String.IsNullOrEmpty(resolvedName);

            string path = ResourceStrings.GetString(-1403023049) + domainName + ResourceStrings.GetString(-1403002204) + domainRootDse;
            DirectoryEntry rootEntry = AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectoryEntry(path);
            using (DirectorySearcher searcher = AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectorySearcher(rootEntry))
            {
                // AD_Utils converts the GUID string to octet form before it goes into the filter.
                string filter = ResourceStrings.GetString(-1403002301) + AD_Utils.Guid2OctetString(objectGuid) + ResourceStrings.GetString(-1403019095);
                Trace.TraceInformation(ResourceStrings.GetString(-1403002260) + path + ResourceStrings.GetString(-1403002250) + filter);
                searcher.Filter = filter;
                SearchResult searchResult = searcher.FindOne();

                if (searchResult != null)
                {
                    // Reads the first value of the attribute named by this resource string.
                    resolvedName = searchResult.Properties[ResourceStrings.GetString(-1403023964)][0].ToString();
                    Trace.TraceInformation(ResourceStrings.GetString(-1403002366) + resolvedName);
                    AddToCacheDictionaryDictionary(_ntAdSupportResolveGuidCacheTable, domainRootDse, objectGuid, resolvedName);
                    retVal = true;
                }
                else
                {
                    // Caching the miss as an empty string stops repeated searches for the same
                    // GUID.
                    AddToCacheDictionaryDictionary(_ntAdSupportResolveGuidCacheTable, domainRootDse, objectGuid, String.Empty);
                    Trace.TraceInformation(ResourceStrings.GetString(-1403002308));
                    retVal = false;
                }
            }
        }
        catch (Exception)
        {
            // If GetDomainRootDse threw, domainRootDse is still String.Empty, so the failure is
            // cached under that key rather than under a forest root.
            AddToCacheDictionaryDictionary(_ntAdSupportResolveGuidCacheTable, domainRootDse, objectGuid, String.Empty);
            retVal = false;
        }
        return retVal;
    }

    /// <summary>
    /// Follows the same flow as TryGetNameByGuid, but is keyed by account name, escapes the name
    /// for the filter and reads a different result attribute.
    /// </summary>
    public bool TryGetNameByAccountName(string accountName, string domainName, out string resolvedName)
    {
        resolvedName = String.Empty;
        string domainRootDse;
        bool retVal = false;
        domainRootDse = String.Empty;

        try
        {
            domainRootDse = GetDomainRootDse(domainName);
            if (TryToFindInCacheDictionaryDictionary(_ntAdSupportResolveNameCacheTable, domainRootDse, accountName, ref resolvedName))
                return !String.IsNullOrEmpty(resolvedName);

            string path = ResourceStrings.GetString(-1403023049) + domainName + ResourceStrings.GetString(-1403001915) + domainRootDse;
            DirectoryEntry rootEntry = AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectoryEntry(path);
            using (DirectorySearcher searcher = AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectorySearcher(rootEntry))
            {
                // Escaping stops characters in the account name from changing the structure of the
                // filter.
                string filter = ResourceStrings.GetString(-1403001863) + EscapeLdapFilterValue(accountName) + ResourceStrings.GetString(-1403019095);
                Trace.TraceInformation(ResourceStrings.GetString(-1403002260) + path + ResourceStrings.GetString(-1403002250) + filter);
                searcher.Filter = filter;
                SearchResult searchResult = searcher.FindOne();

                if (searchResult != null)
                {
                    resolvedName = searchResult.Properties[ResourceStrings.GetString(-1403001980)][0].ToString();
                    Trace.TraceInformation(ResourceStrings.GetString(-1403001966) + resolvedName);
                    AddToCacheDictionaryDictionary(_ntAdSupportResolveNameCacheTable, domainRootDse, accountName, resolvedName);
                    retVal = true;
                }
                else
                {
                    AddToCacheDictionaryDictionary(_ntAdSupportResolveNameCacheTable, domainRootDse, accountName, String.Empty);
                    Trace.TraceInformation(ResourceStrings.GetString(-1403002308));
                    retVal = false;
                }
            }
        }
        catch (Exception)
        {
            AddToCacheDictionaryDictionary(_ntAdSupportResolveNameCacheTable, domainRootDse, accountName, String.Empty);
            retVal = false;
        }
        return retVal;
    }

    /// <summary>
    /// Escapes the characters that RFC 4515 reserves in filter values as a backslash followed by
    /// two hex digits, so a*b(c) becomes a\2ab\28c\29. Null and empty input are returned unchanged.
    /// </summary>
    private static string EscapeLdapFilterValue(string value)
    {
        if (String.IsNullOrEmpty(value))
            return value;

        StringBuilder builder = new StringBuilder(value.Length);
        foreach (char c in value)
        {
            switch (c)
            {
                case '\\': builder.Append("\\5c"); break;
                case '*': builder.Append("\\2a"); break;
                case '(': builder.Append("\\28"); break;
                case ')': builder.Append("\\29"); break;
                case '\0': builder.Append("\\00"); break;
                default: builder.Append(c); break;
            }
        }
        return builder.ToString();
    }
}
