/*
 * Looks up one group policy object in Active Directory and keeps its cn, display name and
 * objectGUID. One constructor binds directly to the object by GUID under the domain's default
 * naming context. The other searches the objects one level below the location resolved by AD_Utils
 * for a groupPolicyContainer whose displayName matches the given name. Both paths catch every
 * exception, set the error flag and message, and trace it, so construction does not fail and
 * callers must check CreatedWithError before using the other properties.
 */
using System.DirectoryServices;
using System.Diagnostics;
using System;
using Ellavan.ADA.Common.ActiveDirectoryServices;
using Ellavan.Common.ActiveDirectory.AdConnectionFactory;

namespace Ellavan.ADA.Common
{
    /// <summary>
    /// Contains information about a group policy
    /// </summary>
    public class Policy
    {
        string _error;
        bool _errStatus = false;

        public Policy(string domainOrServerName, Guid policyId)
        {
            createPolicy(domainOrServerName, policyId);
        }

        public Policy(string domainName, string name)
        {
            createPolicy(domainName, name);
        }

        /// <summary>
        /// Returns false if policy is valid
        /// </summary>
        public bool CreatedWithError
        {
            get {return _errStatus;}
        }

        /// <summary>
        /// Sets the error flag of the policy
        /// </summary>
        private void setCreatedWithError(bool isCreatedWithError)
        {
            _errStatus = isCreatedWithError;
        }

        /// <summary>
        /// Error message if policy is not valid
        /// </summary>
        public string Error
        {
            get {return _error;}
        }

        /// <summary>
        /// Filled by initPolicy; they stay empty when the lookup fails or the property is absent.
        /// </summary>
        string _policyID = string.Empty;
        string _policyName = string.Empty;
        string _distinguishedName = string.Empty;

        /// <summary>
        /// Policy id (cn)
        /// </summary>
        public string Policy_ID
        {
            // Returns the cn value, which is stored in the _distinguishedName field.
            get {return _distinguishedName;}
        }

        /// <summary>
        /// Name of the policy
        /// </summary>
        public string Policy_Name
        {
            get {return _policyName;}
        }

        /// <summary>
        /// Remains Guid.Empty when the lookup fails or the entry has no objectGUID.
        /// </summary>
        Guid _adObjectId = default(Guid);

        /// <summary>
        /// Guid of the AD object
        /// </summary>
        public Guid ActiveDirectoryObjectId
        {
            get { return _adObjectId; }
        }

        /// <summary>
        /// Sets object id of the policy
        /// </summary>
        private void setActiveDirectoryObjectId(Guid adObjectId)
        {
            _adObjectId = adObjectId;
        }

        /// <summary>
        /// The first argument is used only as input to AD_Utils.GetDomainParameters and in the
        /// error text; the resolved domain name and distinguished name form the LDAP search root.
        /// </summary>
        private void createPolicy(string sidsType, string policyName)
        {
            try 
            {
                string domainName = null, distName = null;                

                AD_Utils.GetDomainParameters(sidsType, ref domainName, ref distName);

                using (DirectoryEntry defaultPolicy = AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectoryEntry("LDAP://" + domainName + "/" + distName))
                {
                    // The null property list requests all attributes, and the OneLevel scope looks
                    // only at direct children of the search root.
                    using (var searcher = AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectorySearcher(defaultPolicy, "(&(objectCategory=groupPolicyContainer))", (string[])null, SearchScope.OneLevel))
                    using (var resSearch = searcher.FindAll())
                    {
                    bool wasEntryFound = false;
                    foreach (SearchResult result in resSearch)
                    {
                        ResultPropertyCollection resultCol = result.Properties;
                        // The match is case-insensitive and the first matching result wins;
                        // entries without a displayName are skipped.
                        if (resultCol.Contains("displayName") &&
                            string.Compare(resultCol["displayName"][0].ToString(), policyName, true) == 0 )
                        {
                            initPolicy(result);                            
                            wasEntryFound = true;                              
                            break;
                        }
                    }
                    if (!wasEntryFound)
                    {
                        // This throw is caught by the catch below, so a missing policy shows up as
                        // the Error text instead of an exception reaching the caller.
                        throw new Exception(String.Format("Policy with such name doesn't exist. (Name: {0}; Domain: {1})",
                              policyName, sidsType));
                    }
                    }
                }

            }
            catch(Exception ex)
            {
                // The flag is only ever set to true here and in the other createPolicy; nothing
                // clears it.
                setCreatedWithError(true);
                _error = ex.Message;
                Trace.TraceError(ex.ToString());
            }
        }               

        private void createPolicy(string domainOrServerName, Guid policyId)
        {
            try
            {
                // RootDSE supplies the default naming context that follows the GUID in the binding
                // path.
                RootDSE rootDSE = new RootDSE(domainOrServerName);

                using (DirectoryEntry defaultPolicy = AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectoryEntry(String.Format("LDAP://{0}/<GUID={1}>;{2}",
                                                                             domainOrServerName,
                                                                             policyId.ToString(),
                                                                             rootDSE.DefaultNamingContext)))
                {
                    initPolicy(defaultPolicy);                                                        
                }
            }
            catch (Exception ex)
            {
                setCreatedWithError(true);
                _error = ex.Message;
                Trace.TraceError(ex.ToString());
            }
        }

        /// <summary>
        /// Sets properties of the policy using DirectoryEntry
        /// </summary>
        private void initPolicy(DirectoryEntry entry)
        {
            // RefreshCache loads the entry's attributes from the directory so the Contains checks
            // below see the stored values.
            entry.RefreshCache();
            if (entry.Properties.Contains("cn"))
            {
                _distinguishedName = entry.Properties["cn"].Value.ToString();
            }
            if (entry.Properties.Contains("displayName"))
            {
                _policyName = entry.Properties["displayName"].Value.ToString();
            }
            if (entry.Properties.Contains("objectGUID"))
            {
                // objectGUID is read as its raw byte array and turned into a Guid with the
                // byte-array constructor.
                setActiveDirectoryObjectId(new Guid((byte[])entry.Properties["objectGUID"].Value));
            }
        }

        /// <summary>
        /// Sets properties of the policy using SearchResult
        /// </summary>
        private void initPolicy(SearchResult entry)
        {
            // A SearchResult holds each property as a collection of values, so the first value of
            // each is taken.
            if (entry.Properties.Contains("cn"))
            {
                _distinguishedName = entry.Properties["cn"][0].ToString();
            }
            if (entry.Properties.Contains("displayName"))
            {
                _policyName = entry.Properties["displayName"][0].ToString();
            }            
            if (entry.Properties.Contains("objectGUID"))
            {
                setActiveDirectoryObjectId(new Guid((byte[])entry.Properties["objectGUID"][0]));
            }
        }

        public override string ToString()
        {
            // Formats as the display name followed by the cn in parentheses.
            if (_policyName != null && _distinguishedName != null)
                return string.Format("{0} ({1})", _policyName, _distinguishedName);
            else return base.ToString();
        }
    }
}
