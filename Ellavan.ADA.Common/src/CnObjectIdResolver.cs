/*
 * Looks up the objectVersion of a domain given in canonical form and caches it per name, ignoring
 * case. The name is checked and turned into a distinguished name, and an LDAP search under that
 * domain reads the attribute. Only successful results are cached, so a failed lookup is tried
 * again on the next call.
 */
using Ellavan.Common.Services;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Ellavan.ADA.ActiveDirectory.Services;
using Ellavan.ADA.Common.ActiveDirectoryServices.LDAPOperations;
using System.DirectoryServices;

internal sealed class CnObjectIdResolver
{
    /// <summary>
    /// Keyed by the canonical name exactly as the caller passed it, compared without case.
    /// </summary>
    private readonly Dictionary<string, int> _cachedData = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            
    internal int ResolveCanonicalId(string cnDomain)
    {
        string dnDomain;
        if (!ADsPathDetector.IsCanonicalName(cnDomain, out dnDomain))
            throw new ArgumentException("Invalid value for cnDomain parameter = " + cnDomain + ". Expecting DomainName type CN.");

        int ver;

        if (_cachedData.TryGetValue(cnDomain, out ver))
            return ver;

        LDAPMaster domain = new LDAPMaster(dnDomain);

        // A new translator is created and disposed for each uncached name.
        using (CnToDnNameTranslator cn2dn = NameTranslatorFactory.Instance.CreateCnToDnNameTranslator(dnDomain, false))
        {
            string dnName = cn2dn.ConvertName(cnDomain);
            ver = GetDomainVersion(domain, dnName);

            // Reached only after GetDomainVersion returns, since it throws when nothing is found.
            _cachedData.Add(cnDomain, ver);
        }

        return ver; 
    }

    private static int GetDomainVersion(LDAPMaster domain, string dnDomain)
    {
        Dictionary<string, string> searchFilter = new Dictionary<string, string>
        {
            {"objectCategory", dnDomain}
        };

        Dictionary<string, LDAPAttribute> queryAttr = new Dictionary<string, LDAPAttribute>
        {
            {"objectVersion", new LDAPAttribute("objectVersion",  LDAPPropertyTypes.SimpleString)}
        };

        // Searches the whole domain subtree for an object whose objectCategory equals the
        // translated name.
        if (domain.GetObjectProperties(true, searchFilter, queryAttr, LdapSearchRoots.Domain, SearchScope.Subtree))
        {
            if (queryAttr["objectVersion"].Queried)
                return Convert.ToInt32(queryAttr["objectVersion"].Value);
        }

        throw new Exception("Not found objectVersion for domain = " + dnDomain);
    }
}
