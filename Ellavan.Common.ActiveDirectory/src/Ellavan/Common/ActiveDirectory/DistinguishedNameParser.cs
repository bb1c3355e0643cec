using System;
using System.Linq;

namespace Ellavan.Common.ActiveDirectory
{
    public class DistinguishedNameParser
    {
        public const string DomainContainerPattern = "DC=";

        /// <summary>
        /// Extracts the domain distinguished name from the distinguished name string of an object in Active Directory.
        /// </summary>
        /// <param name="fullDistinguishedName">Full distinguished name of an object, which is belonged to any child domain.</param>
        /// <param name="domainDistinguishedName">Returns domain distinguished name extracted from the distinguished name of the object.</param>
        public static bool TryGetDomainDistinguishedName(string fullDistinguishedName, out string domainDistinguishedName)
        {
            if (string.IsNullOrEmpty(fullDistinguishedName))
            {
                domainDistinguishedName = string.Empty;
                return false;
            }

            var dn = new DistinguishedName(fullDistinguishedName);

            // The walk goes from the object toward the root and returns the first ancestor, or the
            // object itself, whose name starts with DC=.
            while (dn != null)
            {
                if (IsDomainObject(dn))
                {
                    domainDistinguishedName = dn.FullName;
                    return true;
                }
                dn = dn.Parent;
            }
            domainDistinguishedName = string.Empty;
            return false;
        }

        /// <summary>
        /// Indicates whether the object is a configuration object in Active Directory.
        /// </summary>
        /// <param name="fullDistinguishedName">Full distinguished name of an object.</param>
        /// <returns>If checked object is a configuration one, returns true; otherwise, returns false.</returns>
        public static bool IsConfigurationObject(string fullDistinguishedName)
        {
            if (string.IsNullOrEmpty(fullDistinguishedName))
            {
                return false;
            }

            var dn = new DistinguishedName(fullDistinguishedName);
            var parent = dn.Parent;

            // The walk stops at the first ancestor that starts with DC=; only the element just
            // below the domain decides the answer.
            while (true)
            {
                if (parent == null)
                {
                    return false;
                }

                if (IsDomainObject(parent))
                {
                    // The prefix includes the comma, so a name like CN=ConfigurationX does not
                    // match.
                    if (dn.FullName.StartsWith("CN=Configuration,", StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }

                    return false;
                }

                dn = parent;
                parent = dn.Parent;
            }
        }

        private static bool IsDomainObject(DistinguishedName dn)
        {
            // Only the leading element is tested, so a name such as DC=x,OU=y also counts as a
            // domain object.
            return dn.FullName.StartsWith("DC=", StringComparison.OrdinalIgnoreCase);
        }
    }
}
