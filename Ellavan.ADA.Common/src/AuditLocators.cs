// Audit analysis helpers of Ellavan.ADA.Common missing from the tree, written from their callers
// (AppCommonInfo's domain controller analysis and its list loaders).
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Text.RegularExpressions;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Audit;
using Ellavan.ADA.Common.EllavanLists;

/// <summary>The event-log conflicts of a domain controller: what EventLogAuditor found must be set.</summary>
internal static class ConflictClassifier
{
    public static ConflictCategories DetectConflictCommonConsistency(DomainControllerData data)
    {
        ConflictCategories result = ConflictCategories.None;
        if (data.ResultValues.IfNeedSetMaxSize)
            result |= ConflictCategories.MaximumLogSize;
        if (data.ResultValues.IfNeedSetRetention)
            result |= ConflictCategories.RetentionMethod;
        return result;
    }
}

/// <summary>A property-name list read from a key/value list file: the name for a key, or null.</summary>
internal sealed class PropertyDataContainer : IPropertyContainer
{
    private readonly Dictionary<string, string> data;

    public PropertyDataContainer(Dictionary<string, string> data)
    {
        this.data = data ?? new Dictionary<string, string>();
    }

    public string ItemName(string name)
    {
        string result;
        return name != null && data.TryGetValue(name, out result) ? result : null;
    }
}

/// <summary>The group policies linked to the Domain Controllers container, read through the given controller.</summary>
internal static class GroupPolicyLocator
{
    public static IEnumerable<Policy> GetDomainControllersPolicies(string domainControllerName)
    {
        string domainDn;
        using (DirectoryEntry rootDse = new DirectoryEntry("LDAP://" + domainControllerName + "/RootDSE"))
        {
            domainDn = (string)rootDse.Properties["defaultNamingContext"].Value;
        }
        string links;
        using (DirectoryEntry container = new DirectoryEntry("LDAP://" + domainControllerName + "/OU=Domain Controllers," + domainDn))
        {
            links = container.Properties["gPLink"].Value as string ?? string.Empty;
        }
        List<Policy> result = new List<Policy>();
        // gPLink: [LDAP://cn={GUID},cn=policies,cn=system,DC=...;options]...
        foreach (Match match in Regex.Matches(links, @"cn=(\{[0-9a-fA-F-]{36}\})", RegexOptions.IgnoreCase))
            result.Add(new Policy(domainControllerName, new Guid(match.Groups[1].Value)));
        return result;
    }
}
