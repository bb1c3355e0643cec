/*
 * Builds up a DomainInfo from serialized snapshot items that are fed one at a time to
 * ApplyObjectAttributes. That method reads each item's type header and copies fields for three
 * recognised types. Order matters: the domain-type item must come first, because an item of the
 * second type is applied only when its distinguished-name attribute matches the one recorded from
 * the domain item. GetDomainInfo returns the same instance that is being filled, so later items
 * still change it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.Common.Services;

internal sealed class DomainInfoBuilder
{
    /// <summary>
    /// ResetForestRoot replaces this instance rather than clearing it, so callers holding the
    /// earlier instance keep the old one.
    /// </summary>
    private DomainInfo domainInfo = new DomainInfo();
    private string snapshotName = string.Empty;
    public DomainInfoBuilder(string snapName)
    {
        this.snapshotName = snapName;
    }

    /// <summary>
    /// Starts a new DomainInfo that counts as forest root and has an empty suffix list until items
    /// say otherwise.
    /// </summary>
    internal void ResetForestRoot()
    {
        domainInfo = new DomainInfo()
        {
            IsForestRootDomain = true,
            UpnSuffixes = new List<string>()
        };
    }

    internal void ApplyObjectAttributes(string serializedIteam)
    {
        var typeHeaderData = ADObject.GetObjectAttribute(serializedIteam, ResourceStrings.GetString(-1403144148));

        // Items without a type header are ignored.
        if (typeHeaderData == null)
        {
            return;
        }

        typeHeaderData = TypeManager.GetObjectType(typeHeaderData);

        if (typeHeaderData.EqualsOrdinalIgnoreCase(ResourceStrings.GetString(-1403022283)))
        {
            var sidBytes = ADObject.GetObjectAttribute(serializedIteam, ResourceStrings.GetString(-1403144133));
            // SidHelper turns the snapshot form of the attribute into bytes, and the SID is read
            // starting at offset 0.
            domainInfo.Sid = new System.Security.Principal.SecurityIdentifier(SidHelper.GetSnapshotSidBytes(sidBytes), 0);

            domainInfo.DistinguishedName = ADObject.GetObjectAttribute(serializedIteam, ResourceStrings.GetString(-1403143736));
        }
        else if (typeHeaderData.EqualsOrdinalIgnoreCase(ResourceStrings.GetString(-1403142396)))
        {
            var dn = ADObject.GetObjectAttribute(serializedIteam, ResourceStrings.GetString(-1403143727));

            // Items that arrive before the domain item, or that name another domain, are skipped.
            if (dn != null && dn.EqualsOrdinalIgnoreCase(domainInfo.DistinguishedName))
            {
                // If the compared attribute is absent, the domain is marked as forest root; if it
                // is present, it is marked as not forest root.
                domainInfo.IsForestRootDomain = ADObject.GetObjectAttribute(serializedIteam, ResourceStrings.GetString(-1403143709)) == null;

                var nname = ADObject.GetObjectAttribute(serializedIteam, ResourceStrings.GetString(-1403143794));

                // A missing name keeps the previous NetBiosName.
                if (nname != null)
                {
                    domainInfo.NetBiosName = nname;
                }
            }
        }
        else if (typeHeaderData.EqualsOrdinalIgnoreCase(ResourceStrings.GetString(-1403143779)))
        {
            var suffixes = ADObject.GetObjectAttribute(serializedIteam, ResourceStrings.GetString(-1403143771));
            if (!String.IsNullOrEmpty(suffixes))
            {
                // Replaces the whole list rather than appending to it. Split keeps empty parts, so
                // "a;b" gives two entries and "a;;b" gives three with an empty middle one.
                domainInfo.UpnSuffixes = suffixes.Split(';').ToList();
            }
        }
    }

    internal DomainInfo GetDomainInfo()
    {
        return domainInfo;
    }
}
