/*
 * Maps schema GUIDs to attribute or class names for one domain. GetNameByGUID first asks the
 * default Active Directory schema, loaded lazily, and only when that finds nothing falls back to
 * an LDAP search of the schema container. Fallback hits are kept in one dictionary, and misses or
 * errors in another, so each unresolved GUID is searched at most once per instance. The searcher
 * and the schema DN are also created on first need and then reused.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Diagnostics;
using Ellavan.ADA.Common.ActiveDirectoryServices;
using Ellavan.Auditing.Services;
using Ellavan.Common.ActiveDirectory;
using Ellavan.Common.ActiveDirectory.AdConnectionFactory;
using TraceHelper = Ellavan.Common.Services.TraceHelper;

namespace Ellavan.ADA.Common.EventAnalysis
{
    public class PropNameCache
    {
        private DirectorySearcher ds;
        private readonly string m_domainDNS;
        private string m_schemaDN;
        /// <summary>
        /// Successful fallback lookups, keyed by the GUID string exactly as passed in.
        /// </summary>
        private readonly Dictionary<string, string> hashGUID2Name = new Dictionary<string, string>();
        /// <summary>
        /// Used as a set of GUIDs whose fallback lookup found nothing or threw; the stored value is
        /// always 0.
        /// </summary>
        private readonly Dictionary<string, int> hashErrorGUID2Name = new Dictionary<string, int>();
        private ActiveDirectorySchema m_schema;

        public PropNameCache(string domainDNS)
        {
            m_domainDNS = domainDNS;
        }

        /// <summary>
        /// Returns an empty string for null, empty or Guid.Empty text and for any GUID neither
        /// source can name; text that is not a valid GUID makes the Guid constructor throw.
        /// </summary>
        public string GetNameByGUID(string guid)
        {
            if (string.IsNullOrEmpty(guid) || guid == Guid.Empty.ToString())
            {
                return string.Empty;
            }
            if (m_schema == null)
            {
                TryLoadDefaultSchema();
            }
            var guidValue = new Guid(guid);
            // Properties are checked before classes, so a GUID found as a property never reaches
            // the class lookup.
            SchemaObject propObj = (SchemaObject)m_schema.FindProperty(guidValue) ?? m_schema.FindClass(guidValue);
            if (propObj != null)
            {
                string propName = propObj.Name;
                TraceHelper.TraceVerbose("Name:{0} found for GUID:{1} in ActiveDirectorySchema", propName, guid);
                return propName;
            }
            // Keys are compared as given, so the same GUID written in different letter case is
            // looked up separately.
            if (!hashGUID2Name.ContainsKey(guid) && !hashErrorGUID2Name.ContainsKey(guid))
            {
                try
                {
                    TraceHelper.TraceVerbose(@"Find schemaID-GUID:" + guid);
                    if (ds == null)
                    {
                        if (string.IsNullOrEmpty(m_schemaDN))
                        {
                            TryGetSchemaDN();
                        }
                        var root = AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectoryEntry("LDAP://" + m_domainDNS + AUDIT_CONST.strLDAP_DC + m_schemaDN);
                        ds = AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectorySearcher(root);
                    }
                    // Matches schemaIDGUID through the octet-string form produced by AD_Utils, and
                    // takes lDAPdisplayName from the first hit.
                    ds.Filter = "(schemaIDGUID=" + AD_Utils.Guid2OctetString(guid) + ")";
                    SearchResult rs = ds.FindOne();
                    if (rs == null)
                    {
                        TraceHelper.TraceVerbose(@"PropNameCache didn't found description for {0} in schema", guid);
                        hashErrorGUID2Name[guid] = 0;

                    }
                    else
                    {
                        hashGUID2Name[guid] = rs.Properties["lDAPdisplayName"][0].ToString();
                        TraceHelper.TraceVerbose(@"Found! value-" + rs.Properties["lDAPdisplayName"][0].ToString());
                    }
                }
                catch (Exception ex)
                {

                    // Any exception, including one raised while building the searcher, marks the
                    // GUID as failed, so later calls do not retry it.
                    if (!hashErrorGUID2Name.ContainsKey(guid))
                    {
                        hashErrorGUID2Name[guid] = 0;
                        TraceHelper.TraceVerbose(@"PropNameCache error retrieving property name for guid-{0} error-{1}", guid, ex.ToString());
                    }
                }
            }
            return hashGUID2Name.ContainsKey(guid) ? hashGUID2Name[guid] : string.Empty;
        }

        /// <summary>
        /// Leaves m_schemaDN unchanged when RootDSE reports an empty naming context or throws;
        /// errors are only traced.
        /// </summary>
        private void TryGetSchemaDN()
        {
            RootDSE rootDSE = null;
            try
            {
                Trace.TraceInformation(@"schemaNamingContext is empty. Create a new RootDse connection for " + m_domainDNS);
                rootDSE = new RootDSE(m_domainDNS);
                if (!string.IsNullOrEmpty(rootDSE.SchemaNamingContext))
                {
                    m_schemaDN = rootDSE.SchemaNamingContext;
                }
                Trace.TraceInformation(@"Schema NamingContext " + m_schemaDN);
            }
            catch (Exception ce)
            {
                Trace.TraceError("Attempt to construct RootDSE for domainDNS{0} has been finished with error:{1}", m_domainDNS, ce.ToString());
            }
        }

        /// <summary>
        /// Helper method for AD schema loading
        /// </summary>
        void TryLoadDefaultSchema()
        {
            // Load failures are traced and swallowed, leaving m_schema null; the null check in
            // GetNameByGUID then retries the load on the next call.
            Exception schemaLoadException = null;
            try
            {
                m_schema = DirectorySchema.GetDefaultSchema();
            }
            catch (Exception e)
            {
                schemaLoadException = e;
            }
            finally
            {
                const string errorMessage = @"Attempt to load Active Directory schema has been finished with error:{0}";
                if (schemaLoadException != null)
                {
                    Trace.TraceError(errorMessage, schemaLoadException);

                }
            }
        }
    }
}
