/*
 * Turns deleted Active Directory objects, found by a tombstone search over a date range or a SID
 * filter, into ADChangeElem records of type Deleted, each with a rebuilt object path. A public
 * call first runs the search, which also fills the domain DN and CN fields, then splits the
 * results into objects outside and inside "CN=Lost And Found". Objects outside are converted
 * first, with paths rebuilt by walking the parent DNs of tombstones, and the result is stored in
 * m_Changes. Lost-and-found objects are converted second and reuse paths from m_Changes or from
 * other lost-and-found entries, so this order of passes must be kept.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices;
using System.Security.Principal;
using System.Text;
using Ellavan.ADA.AuditDataModel;
using Ellavan.Common;
using Ellavan.Common.ActiveDirectory;
using Ellavan.Common.ActiveDirectory.AdConnectionFactory;
using Ellavan.Common.Services;

namespace Ellavan.ADA.Common
{
    public class TombstoneObjBuilder
    {
        /// <summary>
        /// Passed to AD_Utils.GetDomainParameters and used as the LDAP host in every search path.
        /// </summary>
        private string m_domainName;
        /// <summary>
        /// Changes for objects outside Lost And Found from the last public call;
        /// GetObjectPathInLostAndFound reads it, so it must be assigned before the lost-and-found
        /// pass runs.
        /// </summary>
        private ArrayList m_Changes = new ArrayList();
        /// <summary>
        /// Results whose parent is Lost And Found, filled by splitFromLostAndFound and searched by
        /// GetObjectPathInLostAndFound for parent containers.
        /// </summary>
        private List<SearchResult> deletedLostAndFoundObjects=new List<SearchResult> ( );

        /// <summary>
        /// Filled by each search through GetDomainParameters; GetObjectPath converts DNs relative
        /// to it, so it holds a value only after a search has run.
        /// </summary>
        string m_strDomainDN = string.Empty;
        private string m_currentDomainCn = string.Empty;

        /// <summary>
        /// Only stores the domain; no directory access happens until GetChanges or FindBySid is
        /// called.
        /// </summary>
        public TombstoneObjBuilder (string domainName)
        {
            this.m_domainName = domainName;
        }

        private SearchResultCollection GetDeletedObjects (DateTime dateFrom, DateTime dateTo)
        {
            // Both bounds are written in LDAP generalized time and placed into the tombstone date
            // pattern, producing one filter string.
            return GetDeletedObjects(String.Format ( CommonConst.LdapTombstoneDatePattern, dateFrom.ToString (CommonConst.LdapGeneralizedTimeFormat), dateTo.ToString (CommonConst.LdapGeneralizedTimeFormat)));
        }

        private SearchResultCollection GetTombstoneObjects ( string filterToAdd )
        {
            // Wraps the caller's fragment, which is a SID when called from FindBySid, in the
            // tombstone filter pattern.
            return this.GetDeletedObjects(string.Format ( CommonConst.LdapIsTombstoneFilter, filterToAdd));
        }
        
        private SearchResultCollection GetDeletedObjects (string filter)
        {
            // Refreshes m_strDomainDN and m_currentDomainCn on every search; later path building
            // and change headers read these fields.
            AD_Utils.GetDomainParameters(this.m_domainName, ref m_strDomainDN, ref this.m_currentDomainCn);
            
            // The root is the domain host followed by the domain CN, so the search starts at the
            // domain root.
            String strRootADPath = AdConstants.LdapUrlAddress + this.m_domainName + AdConstants.Slash + this.m_currentDomainCn;
            var rootDEntry = AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectoryEntry(strRootADPath);
            var searcher = AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectorySearcher(rootDEntry, filter);

            // A nonzero page size turns on paged results so a large set is not cut off at the
            // server's size limit; Tombstone makes deleted objects visible to the search.
            searcher.PageSize = Int32.MaxValue;
            searcher.Tombstone = true;
            
            return searcher.FindAll();

        }

        /// <summary>
        /// Same setup as GetDeletedObjects, but returns only the first match, or null when nothing
        /// matches.
        /// </summary>
        private SearchResult GetDeletedObjectNonRecursive (string filter)
        {
            AD_Utils.GetDomainParameters(this.m_domainName, ref m_strDomainDN, ref this.m_currentDomainCn);

            String strRootADPath = AdConstants.LdapUrlAddress + this.m_domainName + AdConstants.Slash + this.m_currentDomainCn;
            var rootDEntry = AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectoryEntry(strRootADPath);
            var searcher = AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectorySearcher(rootDEntry, filter);

            searcher.PageSize = Int32.MaxValue;
            searcher.Tombstone =true ;

            return searcher.FindOne();

        }

        private SearchResult GetDeletedObjectBySid (string sid)
        {
            return GetDeletedObjectNonRecursive(String.Format ( CommonConst.LdapSidTombstoneFilter ,sid));
        }

        private SearchResult GetDeletedObjectByGuid (string guid)
        {
            return GetDeletedObjectNonRecursive(String.Format(CommonConst.LdapGuidTombstoneFilter, guid));
        }

        /// <summary>
        /// Builds the chain of DNs from a deleted object up through its deleted parents: each step
        /// records the object's DN value, looks up the next object and recurses. The list ends up
        /// ordered from the object itself to the outermost ancestor, and the recursion stops at an
        /// object without that property. An exception from a lookup propagates to the caller.
        /// </summary>
        void accumulateParentDNs ( ref List<string> list, SearchResult firstObj)
        {
            if (firstObj.Properties[CommonConst.LdapPropertyObjectDN].Count != 0)
            {
                string pathDN = firstObj.Properties[CommonConst.LdapPropertyObjectDN][0].ToString();
                list.Add ( pathDN );

                string delimiter = GetDelimiter(pathDN);
                string[] parts = pathDN.Split ( new string[] { delimiter } , StringSplitOptions.None );
                SearchResult deletedObject;
                // A value with no delimiter yields one part and is looked up as a SID; otherwise
                // the text after the first delimiter is looked up as a GUID.
                if ( parts.Length == 1 )
                {
                    deletedObject = GetDeletedObjectBySid ( pathDN );
                }
                else
                {
                    deletedObject = GetDeletedObjectByGuid ( parts[1] );
                }
              
                accumulateParentDNs ( ref list, deletedObject );
            }
        }

        /// <summary>
        /// Sorts search results by parent DN: entries whose parent equals "CN=Lost And Found," plus
        /// the domain CN go to lostAndFounds, all others to changes. Results without the DN
        /// property are traced and go into neither list.
        /// </summary>
        void splitFromLostAndFound ( SearchResultCollection searchResults, ref List<SearchResult> changes, ref List<SearchResult> lostAndFounds)
        {
            string domainDN = string.Empty;
            string domainCN = string.Empty;
            AD_Utils.GetDomainParameters(this.m_domainName, ref domainDN, ref domainCN);
            DistinguishedName lostAndFoundDN = new DistinguishedName("CN=Lost And Found," + domainCN);

            foreach ( SearchResult sr in searchResults )
            {
                if ( sr.Properties.Contains ( CommonConst.LdapPropertyObjectDN ) )
                {
                    // Only the first value of the property is used, and only the direct parent is
                    // compared, so objects nested deeper inside Lost And Found land in changes.
                    DistinguishedName parentDN = new DistinguishedName ( sr.Properties[CommonConst.LdapPropertyObjectDN][0].ToString ( ) ).Parent;
                    if ( !parentDN.Equals ( lostAndFoundDN ) )
                    {
                        changes.Add ( sr );
                        continue;
                    }

                    lostAndFounds.Add ( sr );
                }
                else
                {
                    Trace.TraceInformation ( "Object '{0}' does not contain property CommonConst.LdapPropertyObjectDN" ,sr.Path );
                }
            }
        }

        /// <summary>
        /// Returns the first of four delimiters found in the text, tried in the listed order and
        /// compared case-insensitively. When none is present the first is returned, so a split
        /// always has a key and text without any delimiter yields a single part.
        /// </summary>
        private string GetDelimiter ( string objectDN )
        {
            string[] delimiters = { CommonConst.LdapUrlDeSpaceWithCRLF , CommonConst.LdapUrlSpaceWithCRLF , CommonConst.LdapUrlWithCRLF , CommonConst.LdapUrlDeWithCRLF };

            foreach ( string delimiter in delimiters )
            {
                if ( objectDN.IndexOf ( delimiter, StringComparison.OrdinalIgnoreCase ) != -1 ) return delimiter;
            }

            return delimiters[0];
        }

        /// <summary>
        /// Builds a backslash-separated path from the outermost ancestor down to the object,
        /// converting each DN with AD_Utils.DNToObjectPath relative to m_strDomainDN.
        /// </summary>
        private string GetObjectPath (SearchResult sr)
        {
            Ellavan.Common.Services.TraceHelper.TraceVerbose("GetObjectPath");

            StringBuilder objectPath = new StringBuilder();

            List<string> dns = new List<string>();
            accumulateParentDNs(ref dns, sr);

            for (int i = dns.Count - 1; i >= 0; i--)
            {
                string pathDN = AD_Utils.EscapeString(dns[i]);

                Ellavan.Common.Services.TraceHelper.TraceVerbose("Tombstone = " + pathDN);

                pathDN = AD_Utils.DNToObjectPath(pathDN, m_strDomainDN);

                string added = objectPath.ToString();
                // When a converted DN already begins with the path built so far, minus its
                // trailing backslash, that shared prefix is dropped. With "Users\" built and
                // "Users\Old" next, the check uses "Users" and only "Old" is appended.
                if (!string.IsNullOrEmpty(added) && pathDN.StartsWith(added.Substring(0, added.Length - 1)))
                    pathDN = pathDN.Substring(added.Length);

                objectPath.Append(pathDN);

                // A separator follows every part except the last, unless the path already ends in
                // a double backslash.
                if (i != 0 && !objectPath.ToString().EndsWith("\\\\"))
                    objectPath.Append('\\');
            }

            Ellavan.Common.Services.TraceHelper.TraceVerbose("Tombstone - end");
            Ellavan.Common.Services.TraceHelper.TraceVerbose("Tombstone path = " + objectPath.ToString());

            return objectPath.ToString();
        }

        /// <summary>
        /// Finds a path for an object inside Lost And Found. A GUID match in m_Changes returns that
        /// change's path directly, so m_Changes must already hold the outside pass's results.
        /// Otherwise a matching lost-and-found entry yields its own path plus the text cut from the
        /// converted DN, and with no match the result is empty.
        /// </summary>
        private string GetObjectPathInLostAndFound (SearchResult sr)
        {
            Ellavan.Common.Services.TraceHelper.TraceVerbose("GetObjectPathInLostAndFound");

            string objDN = sr.Properties[CommonConst.LdapPropertyObjectDN][0].ToString();

            Ellavan.Common.Services.TraceHelper.TraceVerbose("Tombstone = " + objDN);

            // on this step object was handled and is in LAF with different DN
            foreach ( ADChangeElem adChange in m_Changes )
            { 
                // This is a substring test: the first change in list order whose GUID text appears
                // anywhere in the DN value wins.
                if (objDN.Contains(adChange.strObjectGuid))
                {
                    Ellavan.Common.Services.TraceHelper.TraceVerbose("Tombstone - found deleted container " + adChange.strObjectPath);

                    return adChange.strObjectPath;
                }
            }

            string cutterFromLAF = "Lost And Found";
            string containerPath;
            string delimiter;
            int iPosLAF;
            int iLAFStart;
            string servObject;
            foreach (SearchResult parentSR in this.deletedLostAndFoundObjects)
            {
                if (objDN == parentSR.Properties[CommonConst.LdapPropertyObjectDSGuid][0].ToString())
                {
                    containerPath = AD_Utils.DNToObjectPath(objDN, m_strDomainDN);
                    delimiter = GetDelimiter(containerPath);
                    // The cut runs from the end of "Lost And Found" to the first delimiter. If
                    // that text ends at index 20 and the delimiter starts at 25, characters 20 to
                    // 24 become servObject. A delimiter before that point makes Substring throw,
                    // and GetChangesFromSRC catches the exception and skips the entry.
                    iLAFStart = containerPath.IndexOf(delimiter);
                    iPosLAF = containerPath.IndexOf(cutterFromLAF) + cutterFromLAF.Length;
                    servObject = containerPath.Substring(iPosLAF, iLAFStart - iPosLAF);
                    
                    return GetObjectPathInLostAndFound(parentSR) + "\\" + servObject;
                }
            }

            Ellavan.Common.Services.TraceHelper.TraceVerbose("Tombstone path in LAF = ");

            return string.Empty;
        }
        
        /// <summary>
        /// Converts each search result into a Deleted ADChangeElem, using getPathFunction for the
        /// parent path so that both passes share this code. Entries that throw are traced and
        /// skipped, so the returned list can be shorter than the input but keeps its order.
        /// </summary>
        private ArrayList GetChangesFromSRC (SearchResultFormatter getPathFunction ,List<SearchResult> srcDeletedObjects)
        {
            ArrayList changes = new ArrayList();
            foreach (SearchResult currentDSEntry in srcDeletedObjects)
            {
                try
                {
                    Ellavan.Common.Services.TraceHelper.TraceVerbose("Tombstone - start calc change");

                    ADChangeElem change= new ADChangeElem();

                    change.ctChangeType = ChangeType.Deleted;
                    
                    change.m_RepHeader.iVersion = 2;
                    // The configuration and schema DNs come from m_currentDomainCn, which was set
                    // by the search that produced these results.
                    change.m_RepHeader.configurationDN = String.Format(AdConstants.LdapConfigureNamePattern, m_currentDomainCn);
                    change.m_RepHeader.schemaDN = string.Format(AdConstants.LdapSchemaNamePattern, m_currentDomainCn);
                    
                    AD_Utils.EscapeString(currentDSEntry.Properties[CommonConst.LdapPropertyObjectDN][0].ToString());

                    Ellavan.Common.Services.TraceHelper.TraceVerbose("Tombstone - while calc object path");
                    string objectPath = getPathFunction(currentDSEntry);
                    Ellavan.Common.Services.TraceHelper.TraceVerbose("Tombstone - after calc object path");

                    String bigDelObjDN = currentDSEntry.Properties[CommonConst.LdapPropertyObjectDsGuid][0].ToString();
                    Ellavan.Common.Services.TraceHelper.TraceVerbose("Tombstone - object DN = " + bigDelObjDN);
                    // The value splits into a name before the first delimiter and a GUID after it.
                    // The name is escaped and joined to the parent path; a value without a
                    // delimiter throws on parts[1], and the entry is skipped.
                    string[] parts = bigDelObjDN.Split(new string[] { GetDelimiter(bigDelObjDN) }, StringSplitOptions.None);

                    change.strObjectPath =string.Format( HttpConstants.PathFormatter, objectPath ,  AD_Utils.EscapeString(parts[0]));
                    Ellavan.Common.Services.TraceHelper.TraceVerbose("Tombstone - after calc object path 3");

                    change.strObjectGuid = parts[1];
                    // The last objectClass value is taken as the object type.
                    change.strObjectType = currentDSEntry.Properties[CommonConst.LdapPropertyObjectClass][currentDSEntry.Properties[CommonConst.LdapPropertyObjectClass].Count - 1].ToString();
                    try
                    {
                        // Objects with no SID value, or with bytes that do not parse, keep
                        // ObjectSid unset; the error is ignored so the change is still recorded.
                        SecurityIdentifier ownerSid = new SecurityIdentifier((byte[])currentDSEntry.Properties[CommonConst.LdapPropertyObjectSid][0], 0);
                        change.ObjectSid = ownerSid.ToString();
                    }
                    catch (Exception)
                    {
                    }

                    changes.Add(change);
                }
                catch (Exception ex)
                {
                    Trace.TraceError("DeleteObjEnum.GetObjects: Exception = {0}. StackTrace = {1}", ex.Message, ex.StackTrace);
                }
            }

            return changes;
        }

        /// <summary>
        /// Runs the tombstone search for one SID through the same two passes as GetChanges and
        /// returns the first change. Objects outside Lost And Found are preferred because they are
        /// added first. Returns null when nothing matches or any step throws.
        /// </summary>
        public ADChangeElem FindBySid ( string sid)
        {
            ADChangeElem deleteElem = null;

            try
            {
                ArrayList changes = new ArrayList();

                SearchResultCollection deletedObjects = this.GetTombstoneObjects ( sid);

                List<SearchResult> changesFromLostAndFound = new List <SearchResult> ();

                this.deletedLostAndFoundObjects.Clear();

                this.splitFromLostAndFound(deletedObjects, ref changesFromLostAndFound, ref this.deletedLostAndFoundObjects);

                // Must run before the lost-and-found pass, because GetObjectPathInLostAndFound
                // looks up paths in m_Changes.
                m_Changes = this.GetChangesFromSRC(new SearchResultFormatter(this.GetObjectPath), changesFromLostAndFound);                

                changes.AddRange(m_Changes);
                changes.AddRange(this.GetChangesFromSRC(new SearchResultFormatter(this.GetObjectPathInLostAndFound), this.deletedLostAndFoundObjects));

                if (changes.Count > 0)
                {
                    deleteElem = changes[0] as ADChangeElem;
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(string.Format("DeleteObjEnum: Exception := {0}", ex.ToString()));
            }

            return deleteElem;
        }
        
        /// <summary>
        /// Returns the deleted objects found by the date-range tombstone search, with changes
        /// outside Lost And Found first. On an exception the error is traced and whatever was
        /// collected so far is returned, possibly an empty list.
        /// </summary>
        public ArrayList GetChanges (DateTime dateFrom, DateTime dateTo)
        {
            ArrayList changes = new ArrayList();

            try
            {
                SearchResultCollection deletedObjects = this.GetDeletedObjects (dateFrom, dateTo);

                List<SearchResult> changesFromLostAndFound = new List<SearchResult> ( ) ;

                // deletedLostAndFoundObjects is a field, so it is cleared before each call fills it.
                this.deletedLostAndFoundObjects.Clear();
                this.splitFromLostAndFound(deletedObjects, ref changesFromLostAndFound, ref this.deletedLostAndFoundObjects);

                m_Changes = this.GetChangesFromSRC(new SearchResultFormatter(this.GetObjectPath), changesFromLostAndFound);

                changes.AddRange(m_Changes);
                changes.AddRange(this.GetChangesFromSRC ( new SearchResultFormatter(this.GetObjectPathInLostAndFound),this.deletedLostAndFoundObjects));
            }
            catch (Exception ex)
            {
                Trace.TraceError(string.Format("DeleteObjEnum: Exception := {0}", ex.ToString ( )));
            }

            return changes;
        }
    }
}
