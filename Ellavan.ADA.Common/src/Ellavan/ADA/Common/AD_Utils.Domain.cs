using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Text;
using Ellavan.Common.ActiveDirectory.AdConnectionFactory;

namespace Ellavan.ADA.Common
{
    /// <summary>
    /// Domain, name and path helpers of AD_Utils, written from their callers (TombstoneObjBuilder, Policy,
    /// DomainConfiguration, AD_Audit_Functions, the event handlers and list parsers).
    /// </summary>
    public static partial class AD_Utils
    {
        /// <summary>The domain's DNS name and the distinguished name of its naming context, read from its RootDSE.</summary>
        public static void GetDomainParameters(string domainName, ref string dnsDomainName, ref string dnDomainName)
        {
            using (DirectoryEntry rootDse = AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectoryEntry("LDAP://" + domainName + "/RootDSE"))
            {
                dnDomainName = (string)rootDse.Properties["defaultNamingContext"].Value;
            }
            dnsDomainName = DnToDnsName(dnDomainName);
        }

        /// <summary>"DOMAIN\user" with the domain part in capitals; a name without a domain part is returned as it is.</summary>
        public static string GetEllaVanCapitalizedUserName(string userName)
        {
            if (string.IsNullOrEmpty(userName))
                return userName;
            int slash = userName.IndexOf('\\');
            return slash < 0 ? userName : userName.Substring(0, slash).ToUpperInvariant() + userName.Substring(slash);
        }

        /// <summary>The object path of a DN: the domain's DNS name, then the other RDN values from the root down, '/'-separated.</summary>
        public static string DNToObjectPath(string dn, string domainName)
        {
            return DNToObjectPath(dn, domainName, true);
        }

        /// <summary>As DNToObjectPath; without <paramref name="withDomain"/> the path starts below the domain.</summary>
        public static string DNToObjectPath(string dn, string domainName, bool withDomain)
        {
            if (string.IsNullOrEmpty(dn))
                return dn;
            List<string> rdns = SplitDn(dn);
            List<string> names = rdns.Where(r => !r.StartsWith("DC=", StringComparison.OrdinalIgnoreCase)).Select(RdnValue).Reverse().ToList();
            string domain = string.IsNullOrEmpty(domainName) ? DnToDnsName(dn) : domainName;
            if (withDomain)
                names.Insert(0, domain);
            return string.Join("/", names);
        }

        /// <summary>The canonical form DsCrackNames gives a DN: "dns.name/ou/name".</summary>
        public static string DNToObjectPathLikeCrackNames(string dn)
        {
            return DNToObjectPath(dn, DnToDnsName(dn), true);
        }

        /// <summary>Matches the property name against a list key, where '*' stands for any run of characters.</summary>
        public static bool PropsIsInWildcardSimple(string propertyName, string wildcard)
        {
            return IsInWildcards(propertyName, wildcard);
        }

        private static string DnToDnsName(string dn)
        {
            if (string.IsNullOrEmpty(dn))
                return string.Empty;
            return string.Join(".", SplitDn(dn).Where(r => r.StartsWith("DC=", StringComparison.OrdinalIgnoreCase)).Select(RdnValue));
        }

        private static string RdnValue(string rdn)
        {
            int index = rdn.IndexOf('=');
            return index < 0 ? rdn : rdn.Substring(index + 1);
        }

        /// <summary>Splits a DN on the commas that are not escaped.</summary>
        private static List<string> SplitDn(string dn)
        {
            List<string> result = new List<string>();
            StringBuilder current = new StringBuilder();
            for (int i = 0; i < dn.Length; i++)
            {
                if (dn[i] == '\\' && i + 1 < dn.Length)
                {
                    current.Append(dn[i]).Append(dn[i + 1]);
                    i++;
                }
                else if (dn[i] == ',')
                {
                    result.Add(current.ToString().Trim());
                    current.Clear();
                }
                else
                {
                    current.Append(dn[i]);
                }
            }
            if (current.Length > 0)
                result.Add(current.ToString().Trim());
            return result;
        }
    }
}
