using System;
using System.Collections;
using System.Diagnostics;
using System.Text;
using System.Collections.Generic;
using System.DirectoryServices;
using Ellavan.Common.ActiveDirectory;
using Ellavan.Common.ActiveDirectory.AdConnectionFactory;
using Ellavan.ADA.Common.Properties;

namespace Ellavan.ADA.Common.ActiveDirectoryServices.LDAPOperations
    {
    /// <summary>
    /// Class used to communicate to Active Directory using LDAP queries
    /// LDAPMaster constructor determines all LDAP search roots.
    /// LDAP search roots: Domain/Configuration/Schema.
    /// </summary>
    public class LDAPMaster
        {

        //fields
        private string _domain;
        /// <summary>
        /// Resolved once from the domain string, so a domain given with an ADAM partition path
        /// yields that partition's DN rather than one built from the name.
        /// </summary>
        private string _domainDN;
        public Dictionary<LdapSearchRoots, string> AdvancedSearchRoots;

        //constructor
        /// <summary>
        /// LDAPMaster constructor, initializes domain fields and AdvancedSearchRoots dictionary.
        /// domain can be specified in one of following formats: "full.domain.name" or "aaa.bbb.domain.name/CN=PartitionName,CN=Partitions,CN=Configuration,...".
        /// In later case use exactly that string as domain parameter. Full LDAP path to the domain object will be used to query only specific domain's AD tree from ADAM partition model.
        /// </summary>
        /// <param name="domain"> Name of the domain directory service communication </param>
        public LDAPMaster(string domain)
            {
            this._domain = domain;
            // Must run before InitRoots, which copies _domainDN into the Domain root.
            _domainDN = Singleton<DomainConfiguration>.Instance.GetDomainDN(domain);

            AdvancedSearchRoots = new Dictionary<LdapSearchRoots, string>();
            // Fills the dictionary at construction, so GetLdapSearchRoot can index it without
            // checks; a missing key there would throw KeyNotFoundException.
            InitRoots();
            }

        /// <summary>
        /// Queries Active Directory for object properties
        /// </summary>
        /// <param name="tombstoneSearch"> flag if deleted objects should be searched </param>
        /// <param name="searchParameters"> search parameter </param>
        /// <param name="loadProperties"> properties to query </param>
        /// <param name="searchRoots"> search root </param>
        /// <param name="searchScope"> search scope </param>
        /// <returns> true if succeeds, false otherwise </returns>
        public bool GetObjectProperties(bool tombstoneSearch, Dictionary<string, string> searchParameters,
            Dictionary<string, LDAPAttribute> loadProperties, LdapSearchRoots searchRoots, SearchScope searchScope)
            {
            // Every failure, including a bad root, an empty filter or a server error, is logged
            // and reported as false, so callers cannot tell "not found" from "query failed".
            try
                {
                string root = GetLdapSearchRoot(searchRoots);
                DirectoryEntry directorySearchParameters = AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectoryEntry(root);
                DirectorySearcher directorySearcher = AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectorySearcher(directorySearchParameters);
                // Values are joined into the filter as given; callers must escape them with
                // EscapeLDAPFilter first.
                directorySearcher.Filter = GenerateLDAPFilter(searchParameters);
                AddLDAPProperties(loadProperties, directorySearcher);
                directorySearcher.SearchScope = searchScope;
                directorySearcher.Tombstone = tombstoneSearch;
                // Only the first match is read; with SearchScope.Subtree several objects may match
                // and the rest are ignored.
                SearchResult result = directorySearcher.FindOne();
                if (result == null)
                    {
                    return false;
                    }
                // Only attributes that come back are marked Queried; ones absent on the object
                // keep their previous Value and Queried state.
                FetchResultProperties(loadProperties, result);
                return true;
                }
            catch (Exception ex)
                {
                Trace.TraceError(Properties.Resources.STR_ERROR_GETTING_VALUES, ex.ToString());
                return false;
                }
            }

        /// <summary>
        /// With no requested attributes, aDsPath alone is loaded so the search does not return
        /// every attribute of the object.
        /// </summary>
        private void AddLDAPProperties(Dictionary<string, LDAPAttribute> ldapAttributes, DirectorySearcher searcher)
            {
            if (ldapAttributes.Count == 0)
                {
                searcher.PropertiesToLoad.Add(AttributeNames.AdspathAttribute);
                return;
                }
            foreach (string name in ldapAttributes.Keys)
                {
                searcher.PropertiesToLoad.Add(name);
                }
            }

        /// <summary>
        /// Result property names may differ in case from the requested names, so matching is
        /// case-insensitive.
        /// </summary>
        private void FetchResultProperties(Dictionary<string, LDAPAttribute> loadProperties, SearchResult result)
            {
            foreach (DictionaryEntry item in result.Properties)
                {
                string name = (string)item.Key;
                ResultPropertyValueCollection values = result.Properties[name];
                foreach (LDAPAttribute attribute in loadProperties.Values)
                    {
                    if (String.Compare(name, attribute.Name, true) == 0)
                        {
                        // Attributes of type None are only marked as present; their Value is left
                        // untouched.
                        if (attribute.Type != LDAPPropertyTypes.None)
                            {
                            attribute.Value = LdapValueFormatter.FormatPropertyValues(values, attribute.Name, attribute.Type);
                            }
                        attribute.Queried = true;
                        break;
                        }
                    }                
                }
            }

        /// <summary>
        /// Builds an equality filter. With one pair it gives "(name=x)"; with two it gives
        /// "(&amp;(name=x)(objectClass=user))". An empty dictionary throws, because an empty filter
        /// would not be a valid query.
        /// </summary>
        private string GenerateLDAPFilter(Dictionary<string, string> searchParameters)
            {
            if (searchParameters.Count == 0)
                {
                throw new Exception(Properties.Resources.STR_LDAP_FILTER_IS_EMPTY);
                }
            string filter = string.Empty;
            if (searchParameters.Count > 1)
                {
                //we need more than one property in filter
                filter = @"(&";
                }
            foreach (KeyValuePair<string, string> pair in searchParameters)
                {
                // Pair order follows the dictionary's enumeration order, which does not change the
                // AND result.
                filter += "(" + pair.Key + "=" + pair.Value + ")";
                }
            if (searchParameters.Count > 1)
                {
                //we need more than one property in filter
                filter += ")";
                }
            return filter;
            }

        private void AddLDAPProperties(List<LDAPAttribute> ldapAttributes, DirectorySearcher searcher)
            {
            if (ldapAttributes.Count == 0)
                {
                searcher.PropertiesToLoad.Add(AttributeNames.AdspathAttribute);
                return;
                }
            foreach (LDAPAttribute attribute in ldapAttributes)
                {
                searcher.PropertiesToLoad.Add(attribute.Name);
                }
            }

        /// <summary>
        /// Returns search root by given enum
        /// </summary>
        public string GetLdapSearchRoot(LdapSearchRoots roots)
            {
            string filter = "LDAP://{0}";
            return String.Format(filter, AdvancedSearchRoots[roots]);
            }


        /// <summary>
        /// Initializes search roots according to the search domain
        /// </summary>
        private void InitRoots()
            {
            // The configuration naming context is appended after the domain prefix and container
            // name, so Configuration and Schema roots depend on how those constants are formatted.
            string rootDSE = ADChangeSecure.GetRootDSEPropertyStringValue(_domain, AttributeNames.ConfigurationNamingContextAttribute);
            // Add throws on a duplicate key, so this must run only once per instance.
            AdvancedSearchRoots.Add(LdapSearchRoots.Domain, _domainDN);
            AdvancedSearchRoots.Add(LdapSearchRoots.Configuration, _domain + ContainerNames.ConfigurationContainer + rootDSE);
            AdvancedSearchRoots.Add(LdapSearchRoots.Schema, _domain + ContainerNames.SchemaContainer + rootDSE);
            }


        /// <summary>
        /// Escapes special symbols in distinguished names according to RFC2253
        /// </summary>
        /// <param name="s"> string to escape </param>
        /// <returns> escaped string </returns>
        public static string EscapeDNString(string s)
            {
            // Null or empty input returns an empty string, never null.
            var escapedString = new StringBuilder(); //we need StringBuilder for added speed
            if (!String.IsNullOrEmpty(s))
                {
                try
                    {
                    string stringToEscape = s;
                    int i = 0;
                    while (i < stringToEscape.Length)
                        {
                        // Each character is replaced by a backslash and its two hex digits, so
                        // "a,b" becomes "a\2Cb". A backslash is escaped too, so the output cannot
                        // be fed through this again without double escaping.
                        switch (stringToEscape[i])
                            {
                            case '#':
                                escapedString.Append(@"\23");
                                break;
                            case ';':
                                escapedString.Append(@"\3B");
                                break;
                            case '+':
                                escapedString.Append(@"\2B");
                                break;
                            case '=':
                                escapedString.Append(@"\3D");
                                break;
                            case '"':
                                escapedString.Append(@"\22");
                                break;
                            case '\\':
                                escapedString.Append(@"\5C");
                                break;
                            case ',':
                                escapedString.Append(@"\2C");
                                break;
                            case '<':
                                escapedString.Append(@"\3C");
                                break;
                            case '>':
                                escapedString.Append(@"\3E");
                                break;
                            default:
                                //other characters are not specifically encoded
                                escapedString.Append(stringToEscape[i]);
                                break;
                            }
                        i++;
                        }
                    }
                catch (Exception ex)
                    {
                    Trace.TraceWarning(Properties.Resources.STR_ERROR_ESCAPING_DN_VALUE, s, ex.ToString());
                    // On failure the unescaped input is returned, so the result is not always
                    // escaped.
                    escapedString = new StringBuilder(s);
                    }
                }
            return escapedString.ToString();
            }


        /// <summary>
        /// Escapes special symbols in ldap filter
        /// </summary>
        /// <param name="s"> string to escape </param>
        /// <returns> escaped string </returns>
        public static string EscapeLDAPFilter(string s)
            {
            // Null or empty input returns an empty string, never null.
            var escapedString = new StringBuilder(); //we need StringBuilder for added speed
            if (!String.IsNullOrEmpty(s))
                {
                try
                    {
                    string stringToEscape = s;
                    int i = 0;
                    while (i < stringToEscape.Length)
                        {
                        // Characters that change filter structure become backslash-hex, so "a*(b)"
                        // becomes "a\2a\28b\29". Other characters, including NUL, pass through
                        // unchanged.
                        switch (stringToEscape[i])
                            {
                            case '(':
                                escapedString.Append(@"\28");
                                break;
                            case ')':
                                escapedString.Append(@"\29");
                                break;
                            case '*':
                                escapedString.Append(@"\2a");
                                break;
                            case '\\':
                                escapedString.Append(@"\5c");
                                break;
                            default:
                                //other characters are not specifically encoded
                                escapedString.Append(stringToEscape[i]);
                                break;
                            }
                        i++;
                        }
                    }
                catch (Exception ex)
                    {
                    Trace.TraceWarning(Properties.Resources.STR_ERROR_ESCAPING_LDAP_FILTER, s, ex.ToString());
                    // On failure the raw input is returned unescaped.
                    escapedString = new StringBuilder(s);
                    }
                }
            return escapedString.ToString();
            }
        }
    }
