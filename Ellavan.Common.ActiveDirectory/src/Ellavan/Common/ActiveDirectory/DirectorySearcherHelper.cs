using System;
using System.DirectoryServices;
using System.DirectoryServices.Protocols;
using System.Linq;

namespace Ellavan.Common.ActiveDirectory
{
    public class DirectorySearcherHelper
    {
        public static string CreateGeneralFilter()
        {
            return "(objectClass=*)";
        }

        /// <summary>
        /// Creates LDAP filter query to search by given objectGUID attribute.
        /// </summary>
        /// <param name="guid">Value to search for</param>
        /// <returns>LDAP filter query.</returns>
        public static string CreateGuidFilter(Guid guid)
        {
            byte[] byteGuid = guid.ToByteArray();
            string queryGuid = string.Empty;

            // Each byte becomes a backslash and two hex digits, the form an LDAP filter uses for
            // binary values. For example, bytes 0x01 and 0xAB give \01\ab. Byte order follows
            // Guid.ToByteArray, which is not the textual GUID order.
            return byteGuid.Aggregate(queryGuid, (current, __byte) => current + @"\" + __byte.ToString("x2"));
        }

        /// <summary>
        /// Returns LDAP filter expression that is used to find objects with specified guid-valued attribute. 
        /// </summary>
        /// <param name="propertyName">The attribute name.</param>
        /// <param name="guid">The attribute value.</param>
        /// <returns>Filter expression.</returns>
        public static string CreateGuidFilter(string propertyName, Guid guid)
        {
            byte[] byteGuid = guid.ToByteArray();

            return String.Format("({0}=", propertyName)
                   + byteGuid.Aggregate(String.Empty, (current, __byte) => current + @"\" + __byte.ToString("x2")) +
                   ")";
        }
        
        public static string CreateGuidBinding(Guid guid)
        {
            // The "N" format gives 32 hex digits without dashes, which the GUID binding syntax
            // expects.
            return String.Format("<GUID={0}>", guid.ToString("N"));
        }

        public static string CreateWellKnownContainerBinding(WellKnownContainer container)
        {
            return String.Format("<WKGUID={0}>", WellKnownContainerIdentifier.GetWellKnownIdentifier(container));
        }

        /// <summary>
        /// Retriieves the multivalued attribute using range retrieval if needed.
        /// </summary>
        /// <param name="connection">Connection to query.</param>
        /// <param name="entry">Result entry to handle.</param>
        public static void DoRangeRetrieval(LdapConnection connection, SearchResultEntry entry)
        {
            if(entry.Attributes.AttributeNames != null)
            {
                foreach (string attrName in entry.Attributes.AttributeNames)
                {
                    // Only names that pass LdapHelper.IsValidFilter are refetched; the others are
                    // left as returned.
                    if(LdapHelper.IsValidFilter(attrName))
                    {
                        LdapHelper.FetchRangedAttribute(connection, entry, attrName);
                    }
                }
            }
        }

    }
}
