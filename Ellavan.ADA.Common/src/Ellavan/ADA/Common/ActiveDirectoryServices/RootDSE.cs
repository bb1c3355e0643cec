/*
 * Reads the rootDSE entry of a domain over LDAP once, during construction, and keeps five of its
 * naming-context values as read-only strings. Both constructors bind the same path, one without
 * and one with an explicit user name and password. Each then loads the attributes with
 * RefreshCache and passes the property collection to ExtractProperties. Each attribute is copied
 * only if present, so an absent one leaves its property null, and the entry is disposed before the
 * constructor returns.
 */
using System;
using System.DirectoryServices;
using System.Linq;

using Ellavan.Common.ActiveDirectory.AdConnectionFactory;

namespace Ellavan.ADA.Common.ActiveDirectoryServices
{
    public class RootDSE
    {
        /// <summary>
        /// DN of the domain's default naming context; null until ExtractProperties finds the
        /// attribute.
        /// </summary>
        private string m_defaultNamingContext;

        public RootDSE(string domainName)
        {
            using (DirectoryEntry rootEntry = AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectoryEntry("LDAP://" + domainName + "/RootDSE"))
            {
                // Fetches all rootDSE attributes from the server in one request before they are
                // read below.
                rootEntry.RefreshCache();
                ExtractProperties(rootEntry.Properties);
            }
        }
        public RootDSE(string domainName, string userName, string password)
        {
            using (DirectoryEntry rootEntry = AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectoryEntry("LDAP://" + domainName + "/RootDSE", userName, password))
            {
                rootEntry.RefreshCache();
                ExtractProperties(rootEntry.Properties);
            }
        }
        /// <summary>
        /// Keeps only the first value of each attribute; any further values are ignored, and each
        /// setter runs at most once per instance.
        /// </summary>
        private void ExtractProperties(PropertyCollection propettyCollection)
        {
            string strdefaultNamingContext = "defaultNamingContext";

            if (propettyCollection.Contains(strdefaultNamingContext))
            {
                SetDefaultNamingContext(propettyCollection[strdefaultNamingContext][0].ToString());
            }

            string configurationNamingContext = "configurationNamingContext";

            if (propettyCollection.Contains(configurationNamingContext))
            {
                SetConfigurationNamingContext(propettyCollection[configurationNamingContext][0].ToString());
            }

            string schemaNamingContext = "schemaNamingContext";

            if (propettyCollection.Contains(schemaNamingContext))
            {
                SetSchemaNamingContext(propettyCollection[schemaNamingContext][0].ToString());
            }

            string rootDomainNamingContext = "rootDomainNamingContext";

            if (propettyCollection.Contains(rootDomainNamingContext))
            {
                SetRootDomainNamingContext(propettyCollection[rootDomainNamingContext][0].ToString());
            }

            string subschemaSubentry = "subschemaSubentry";

            if (propettyCollection.Contains(subschemaSubentry))
            {
                SetSubschemaSubentry(propettyCollection[subschemaSubentry][0].ToString());
            }
        }

        #region ConfigurationNamingContext property
        /// <summary>
        /// Configuration partition DN, or null when the server did not return
        /// configurationNamingContext.
        /// </summary>
        public string ConfigurationNamingContext
        {
            get { return m_confNamingContext; }
        }
        private void SetConfigurationNamingContext(string NamingContext)
        {
            m_confNamingContext = NamingContext;
        }
        #endregion

        #region DefaultNamingContext property
        public string DefaultNamingContext
        {
            get { return m_defaultNamingContext; }
        }
        private void SetDefaultNamingContext(string NamingContext)
        {
            m_defaultNamingContext = NamingContext;
        }
        #endregion

        #region RootDomainNamingContext property
        public string RootDomainNamingContext
        {
            get { return m_rootNamingContext; }
        }
        private void SetRootDomainNamingContext(string NamingContext)
        {
            m_rootNamingContext = NamingContext;
        }
        #endregion

        #region SchemaNamingContext property
        public string SchemaNamingContext
        {
            get { return m_schemaNamingContext; }
        }
        private void SetSchemaNamingContext(string NamingContext)
        {
            m_schemaNamingContext = NamingContext;
        }
        #endregion

        #region SubschemaSubentry property
        public string SubschemaSubentry
        {
            get { return m_subschemaSubentry; }
        }
        private void SetSubschemaSubentry(string NamingContext)
        {
            m_subschemaSubentry = NamingContext;
        }
        #endregion

        /// <summary>
        /// Backing fields written only by the private setters during construction and never changed
        /// after that.
        /// </summary>
        private string m_confNamingContext;
        private string m_rootNamingContext;
        private string m_schemaNamingContext;
        private string m_subschemaSubentry;
    }
}
