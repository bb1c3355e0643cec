/*
 * Turns directory rights into display labels, reads forest and RootDSE values, and holds and
 * formats lists of directory change records. The ADChangeSecure constructor fills lookup tables
 * that map file-system and Active Directory rights to labels. Its static helpers resolve the
 * forest root domain through the DomainConfiguration singleton, or read one RootDSE attribute
 * through the connection factory. ADChanges wraps one PaginatedList and exposes it both as a list
 * of ADChangeElem and as a list of IChange. Both views read and change the same items. Its static
 * helpers build the "who changed" and "where changed" strings used for display, in HTML or plain
 * form.
 */
using System;
using System.Collections;
using System.DirectoryServices;
using System.Diagnostics;
using System.Collections.Generic;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using Ellavan.Common.ActiveDirectory;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.ActiveDirectory.Services;
using Microsoft.Win32;
using Ellavan.ADA.Common.Data;

namespace Ellavan.ADA.Common {
    /// <summary>
    /// Each new instance also reassigns the static mailbox tables and connector_ids, so building an
    /// instance clears what earlier instances put in those shared tables.
    /// </summary>
    public class ADChangeSecure {
        #region Field Declarations
        private static ADChangeSecure instance;
        
        private bool bIdentityPropertySet;
        private bool bRootDSE;
        private string strDNS;
        private string strNetBIOSDomainName;
        private string strRootDomain;
        private string strSiteName;
        private string strGPResourcesPreffix;
        private string strGPSchemaPreffix;
        private string strGPADPreffix;
        private string strGPBasePreffix;
        private string strGPConfigPreffix;
        private string strGPDomainPreffix;
        private string strUnknownRecipient;
        private Hashtable hWMIPreffixes;
        private Hashtable hLookupTable1;
        private Hashtable hLookupTable2;
        private Hashtable hLookupTable3;
        private Hashtable hLookupTable4;
        private Hashtable hLookupTable5;
        private Hashtable hLookupTable6;
        private Hashtable hADRights;
        private Hashtable hNTRights;
        private System.Collections.ArrayList arrControlFlags;
        private static Dictionary<string, List<string>> connector_ids;
        private List<string> aKeys;
        private Dictionary<string, string> htIntersiteTransportNames;
        private Dictionary<string, string> htSchemaObjectNames;
        private Dictionary<string, string> htUserAccountControlFlags;
        private Dictionary<string, string> htAdditionalNames;
        private static Dictionary<string, Dictionary<string, string>> dictMsExchServer;
        private Dictionary<Guid, string> htPropertyGuids;
        private Dictionary<string, int> dictTicks;
        /// <summary>
        /// These are static yet set in initialize, so every instance shares them, and the latest
        /// construction decides their contents.
        /// </summary>
        private static Hashtable htMailBoxDisplayByEmailAddress;
        private static Hashtable htMailBoxDisplayByDisplayName;
        private DirectorySearcher searcher;
        private DirectorySearcher secondarySearcher;
        #endregion

        /// <summary>
        /// Each construction rebuilds every table from scratch through initialize, so nothing
        /// carries over from an earlier instance's own fields.
        /// </summary>
        public ADChangeSecure() {
            initialize();
        }

        /// <summary>
        /// The tables must be created before the two fill methods run, because those methods call
        /// Add, and Hashtable.Add throws on a duplicate key. Filling a table that already holds
        /// entries would fail.
        /// </summary>
        private void initialize() {
            // Flags / Status
            bIdentityPropertySet = false;
            bRootDSE = false;


            // Strings
            strDNS = string.Empty;
            strNetBIOSDomainName = string.Empty;
            strRootDomain = string.Empty;
            strSiteName = string.Empty;
            strGPResourcesPreffix = string.Empty;
            strGPSchemaPreffix = string.Empty;
            strGPDomainPreffix = string.Empty;

            strGPADPreffix = @"LDAP://CN=System,";
            strGPBasePreffix = @"LDAP://";
            strGPConfigPreffix = @"LDAP://CN=Configuration,";


            // HashTables
            hWMIPreffixes = new Hashtable();
            hLookupTable1 = new Hashtable();
            hLookupTable2 = new Hashtable();
            hLookupTable3 = new Hashtable();

            hNTRights = new Hashtable();
            htMailBoxDisplayByEmailAddress = new Hashtable();
            hLookupTable4 = new Hashtable();
            hLookupTable5 = new Hashtable();
            hLookupTable6 = new Hashtable();
            htMailBoxDisplayByDisplayName = new Hashtable();
            hADRights = new Hashtable();

            // Arrays
            arrControlFlags = new System.Collections.ArrayList();

            dictTicks = new Dictionary<string, int>();

            connector_ids = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            strUnknownRecipient = string.Empty;
            htIntersiteTransportNames = new Dictionary<string, string>();
            htSchemaObjectNames = new Dictionary<string, string>();
            htUserAccountControlFlags = new Dictionary<string, string>();
            htAdditionalNames = new Dictionary<string, string>();
            aKeys = new List<string>();

            Add_DC_SPNs_For_Schema();
            Add_DC_SPNs();
        }

        /// <summary>
        /// Maps single FileSystemRights flag values to display labels. The keys are individual enum
        /// values, so a combined mask is not found directly and must be looked up one flag at a
        /// time.
        /// </summary>
        private void Add_DC_SPNs() {
            if(hNTRights == null) {
                hNTRights = new Hashtable();
            }

            hNTRights.Add(FileSystemRights.FullControl, "Full Control");
            hNTRights.Add(FileSystemRights.ExecuteFile, "ExecuteFile");
            hNTRights.Add(FileSystemRights.ReadData, "ReadData");
            hNTRights.Add(FileSystemRights.ReadAttributes, "Read Attributes");
            hNTRights.Add(FileSystemRights.ReadExtendedAttributes, "Read Ext Attributes");
            hNTRights.Add(FileSystemRights.WriteData, "WriteData");
            hNTRights.Add(FileSystemRights.AppendData, "AppendData");
            hNTRights.Add(FileSystemRights.WriteAttributes, "Write Attributes");
            hNTRights.Add(FileSystemRights.WriteExtendedAttributes, "Write Ext Attributes");
            hNTRights.Add(FileSystemRights.DeleteSubdirectoriesAndFiles, "Remove Delete Sub-Folders and Files");
            hNTRights.Add(FileSystemRights.Delete, "Remove Delete");
            hNTRights.Add(FileSystemRights.ReadPermissions, "Remove Permissions");
            hNTRights.Add(FileSystemRights.ChangePermissions, "Change Permissions");
            hNTRights.Add(FileSystemRights.TakeOwnership, "Take Ownership");
        }

        /// <summary>
        /// Maps ActiveDirectoryRights values to labels. Every entry holds a string except
        /// ExtendedRight, which holds an ArrayList of right names, so readers must check the value
        /// type before casting.
        /// </summary>
        private void Add_DC_SPNs_For_Schema() {
            if(hADRights == null) {
                hADRights = new Hashtable();
            }

            hADRights.Add(ActiveDirectoryRights.Delete, "Remove Delete");
            hADRights.Add(ActiveDirectoryRights.ReadControl, "Remove Permissions");
            hADRights.Add(ActiveDirectoryRights.WriteDacl, "Change Permissions");
            hADRights.Add(ActiveDirectoryRights.WriteOwner, "Take Ownership");
            hADRights.Add(ActiveDirectoryRights.CreateChild, "Create Child");
            hADRights.Add(ActiveDirectoryRights.DeleteChild, "Delete Child");
            hADRights.Add(ActiveDirectoryRights.ListChildren, "List Childrens");
            hADRights.Add(ActiveDirectoryRights.Self, "Self");
            hADRights.Add(ActiveDirectoryRights.ReadProperty, "Read Property");
            hADRights.Add(ActiveDirectoryRights.WriteProperty, "Write Property");
            hADRights.Add(ActiveDirectoryRights.DeleteTree, "Delete Tree");
            hADRights.Add(ActiveDirectoryRights.ListObject, "List Object");
            System.Collections.ArrayList arrNTSid = new System.Collections.ArrayList();
            arrNTSid.Add("Send-As");
            arrNTSid.Add("Abandon-Replication");
            arrNTSid.Add("Allocate-Rids");
            arrNTSid.Add("Add-GUID");
            arrNTSid.Add("Change-Domain-Master");
            arrNTSid.Add("Change-Infrastructure-Master");
            hADRights.Add(ActiveDirectoryRights.ExtendedRight, arrNTSid);
        }


        /// <summary>
        /// Reads canonicalName from the forest root domain's entry, and returns an empty string
        /// instead of throwing on any failure. RefreshCache asks the server for canonicalName by
        /// name, so it is loaded into the property cache before it is read.
        /// </summary>
        public static string GetRootDomainCName(string domain_name) {
            try
            {
                var root_domain = Singleton<DomainConfiguration>.Instance.GetForest(domain_name).RootDomain;
                var dse = root_domain.GetDirectoryEntry();
                dse.RefreshCache(new string[] { "canonicalName" });
                string dn = dse.Properties["canonicalName"][0].ToString();
                // A domain's canonicalName ends in "/", e.g. "corp.example.com/"; it is stripped so
                // callers get the DNS name. An empty value throws and falls to the catch.
                return dn.Remove(dn.Length - 1);
            }
            catch (System.Exception) { }
            return string.Empty;
        }

        /// <summary>
        /// Unlike GetRootDomainCName, any exception from the forest lookup reaches the caller; an
        /// empty string is never returned on failure.
        /// </summary>
        public static string GetRootDomainName(string domain_name) {
            string strName = string.Empty;
            try
            {
                string name = Singleton<DomainConfiguration>.Instance.GetForest(domain_name).RootDomain.Name;
                strName = name;
            }
            catch(System.Exception) {
                throw;
            }
            return strName;    
        }

        public static string GetRootDomainDNameFromProperty(string domainName) {
            return GetRootDSEPropertyStringValue(domainName, "rootDomainNamingContext");
        }

        public static string GetRootDSEPropertyStringValue(string domainName, string propertyName) {
            return GetRootDSEPropertyStringValue(domainName, propertyName, AuthenticationInfo.Default);
        }

        public static string GetRootDSEPropertyStringValue(string domainName, string propertyName, AuthenticationInfo authInfo) {
            string _val = string.Empty;
            string objPath = @"LDAP://" + domainName + @"/RootDSE";
            DirectoryEntry objRootDSE = Ellavan.Common.ActiveDirectory.AdConnectionFactory.AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectoryEntry(objPath, authInfo);
            try {
                if (objRootDSE.Properties.Contains(propertyName)) {
                    var propertyCollection = objRootDSE.Properties[propertyName];
                    string property_value = propertyCollection.Value.ToString();
                    _val = property_value;
                }
            }
            catch {
            }
            return _val;
        }
    }


    #region class ADChanges

    /// <summary>
    /// A serializable list of change records that implements IList for two element types over one
    /// backing PaginatedList. Items added through either view appear in both.
    /// </summary>
    [Serializable]
    public class ADChanges : IList<ADChangeElem>, IList<IChange> {
        /// <summary>Directory attributes every object record carries (ObjPropsFilter).</summary>
        public static class ADParameter {
            public const string objectGUID = "objectGUID";
            public const string replUpToDateVector = "replUpToDateVector";
            public const string WhenCreated = "whenCreated";
        }

        /// <summary>
        /// Public backing store shared by every member below. The typed indexer and
        /// GetChangesSummary cast its items to ADChangeElem.
        /// </summary>
        public PaginatedList changes;

        /// <summary>Runs the action on each change in order (EventBasedChangesFilter).</summary>
        public void ForEach(Action<ADChangeElem> action) {
            foreach (ADChangeElem change in this.changes)
                action(change);
        }

        public ADChanges() {
            this.changes = new PaginatedList();
        }

        public ADChanges(int pageSize) {
            this.changes = new PaginatedList(pageSize);
        }

        /// <summary>
        /// A null table gives "N/A" and an empty table gives an empty string. Each value must be a
        /// List&lt;string&gt; with at least one item, and only item 0 is used. For example, {a:
        /// ["Name","x"], b: ["Phone"]} gives "Name; Phone" or "Phone; Name", since Hashtable order
        /// is not fixed.
        /// </summary>
        public static String GetWhereChangedString(Hashtable hWhereChange) {
            // Build a semi-colon seperated list of WHERE changed attribute
            if(hWhereChange == null) {
                return "N/A";
            }

            string strLogWhereChanged = string.Empty;

            foreach(DictionaryEntry dictEntry in hWhereChange) {
                string strEntry = ((List<string>)dictEntry.Value)[0].ToString();
                if(!string.IsNullOrEmpty(strLogWhereChanged)) {
                    strLogWhereChanged += "; ";
                }

                strLogWhereChanged += strEntry;
            }

            return strLogWhereChanged;
        }

        /// <summary>
        /// With duplicates merged, alice at 10:00 and ALICE at 11:00 become one entry with
        /// timestamp 11:00 whose key is the first spelling passed through
        /// GetEllaVanCapitalizedUserName. If the later duplicate is not newer, the first entry
        /// stays as it was and its key is not capitalized.
        /// </summary>
        public static String GetWhoChangedString(Hashtable hWhoChanged, Hashtable hWhereChanged, bool bOmitHtmlTags, bool bADCR) {
            // Use a temporary list to fix the case when the user was specified several times.
            List<DictionaryEntry> temp = new List<DictionaryEntry>();

            foreach (DictionaryEntry dictEntry in hWhoChanged)
            {
                try
                {
                    // if there is an entry in the temp list with the same user name
                    // check which one has most recent timestamp and keep it
                    int index = temp.FindIndex(de => ((string)de.Key).Equals((string)dictEntry.Key, StringComparison.OrdinalIgnoreCase));
                    if (index == -1)
                    {
                        // no entry found, add new one
                        temp.Add(dictEntry);
                    }
                    else
                    {
                        // entry found, check if the timestamp is greater
                        if ((DateTime)dictEntry.Value > (DateTime)temp[index].Value)
                        {
                            // replace the timestamp for the entry in the array
                            DictionaryEntry copy = temp[index];
                            copy.Key = AD_Utils.GetEllaVanCapitalizedUserName(copy.Key.ToString());
                            copy.Value = dictEntry.Value;
                            temp[index] = copy;
                        }
                    }
                }
                catch (Exception e)
                {
                    System.Diagnostics.Trace.TraceError("An Exception occured in GetWhoChangedString: " + e.ToString());
                    // if anything goes wrong just keep all data as it was
                    temp.Add(dictEntry);
                }
            }

            // sort by timestamps
            temp.Sort((a, b) => ((DateTime) a.Value).CompareTo((DateTime) b.Value));

            StringBuilder strbld = new StringBuilder();

            for(int i = 0; i < temp.Count; i++) {
                DictionaryEntry dictEntry = temp[i];
                strbld.Append(dictEntry.Key.ToString());
                // Timestamps and locations are added only in ADCR mode when more than one user
                // remains. The lookup in hWhereChanged uses the kept key text exactly, so a key
                // changed by capitalization must match that spelling to find its location list.
                if(bADCR && temp.Count > 1) {
                    if(hWhereChanged.ContainsKey(dictEntry.Key.ToString())) {
                        strbld.AppendFormat(" , {0} - Changed {1}",
                            ((DateTime)dictEntry.Value).ToLocalTime().ToString(),
                            ActiveDirectoryChangesServices.ActiveDirectoryChangesService.GetWhere((List<string>)hWhereChanged[dictEntry.Key.ToString()]));
                    } else {
                        strbld.AppendFormat(" , {0}", ((DateTime)dictEntry.Value).ToLocalTime().ToString());
                    }
                }
                if(i < temp.Count - 1) {
                    strbld.Append(bOmitHtmlTags ? "; " : " <BR> ");
                }
            }

            // In plain mode the "; " separators are already in place, and DeleteHtmlTags also
            // decodes escaped angle brackets and blanks any BR tags that came in inside user names
            // or location text.
            if(bOmitHtmlTags) {
                return DeleteHtmlTags(strbld.ToString());
            }

            return strbld.ToString();
        }

        /// <summary>
        /// Calls the full overload with an empty location table and ADCR off, so the result is only
        /// the merged, time-sorted names.
        /// </summary>
        public static String GetWhoChangedString(Hashtable hWhoChanged, bool bOmitHtmlTags) {
            Hashtable empty = new Hashtable();
            return GetWhoChangedString(hWhoChanged,  empty, bOmitHtmlTags, false);
        }

        /// <summary>
        /// The entities are decoded before BR tags are replaced, so "&amp;lt;BR&amp;gt;" first
        /// becomes "&lt;BR&gt;" and then a space. Null or empty input returns an empty string.
        /// </summary>
        private static String DeleteHtmlTags(string strInput) {
            string strOut = strInput;

            if(string.IsNullOrEmpty(strInput)) {
                return string.Empty;
            }

            strOut = strOut.Replace("&lt;", "<");
            strOut = strOut.Replace("&gt;", ">");
            strOut = strOut.Replace("<BR>", " ");
            strOut = strOut.Replace("<BR >", " ");
            strOut = strOut.Replace("<BR />", " ");

            return strOut;
        }


        /// <summary>
        /// Counts only Created, Removed and Modified records. Records of any other change type are
        /// not counted in any total.
        /// </summary>
        public ChangesSummary GetChangesSummary() {
            ChangesSummary cs = new ChangesSummary();
            foreach (ADChangeElem adce in changes)
            {
                if (adce.ctChangeType == ChangeType.Created)
                    ++cs.Added;
                else if (adce.ctChangeType == ChangeType.Removed)
                    ++cs.Removed;
                else if (adce.ctChangeType == ChangeType.Modified)
                    ++cs.Modified;
            }

            return cs;
        }

        /// <summary>
        /// The clone uses the parameterless PaginatedList constructor, and each element is copied
        /// through the ADChangeElem copy constructor. Edits to the cloned elements do not reach
        /// these records through the list.
        /// </summary>
        public ADChanges CloneChanges()
        {
            ADChanges clone = new ADChanges();
            clone.changes.AddRange(CloneElements());
            return clone;
        }

        /// <summary>
        /// Every item must be an ADChangeElem, because the cast before the copy constructor throws
        /// on any other type.
        /// </summary>
        public System.Collections.ArrayList CloneElements()
        {
            System.Collections.ArrayList innerArray = new System.Collections.ArrayList();
            if (this != null)
            {
                if (this.changes != null)
                {
                    foreach (object o in this.changes)
                    {
                        ADChangeElem item = new ADChangeElem((ADChangeElem)o);
                        innerArray.Add((object)item);
                    }
                }
            }
            return innerArray;
        }

        #region IEnumerable<IChange> Members

        IEnumerator<IChange> IEnumerable<IChange>.GetEnumerator() {
            return new Ellavan.ADA.Common.Data.CollectionEnumerator<IChange>(this.changes.GetEnumerator());
        }

        #endregion

        #region IList<ADChangeElem> Members

        public int IndexOf(ADChangeElem item) {
            return this.changes.IndexOf(item);
        }

        public void Insert(int index, ADChangeElem item) {
            this.changes.Insert(index, item);
        }

        public void RemoveAt(int index) {
            this.changes.RemoveAt(index);
        }

        /// <summary>
        /// The getter casts, so an item stored through the IChange view that is not an ADChangeElem
        /// makes this indexer throw.
        /// </summary>
        public ADChangeElem this[int index] {
            get {
                return (ADChangeElem)this.changes[index];
            }
            set {
                this.changes[index] = value;
            }
        }

        #endregion

        #region ICollection<ADChangeElem> Members

        public void Add(ADChangeElem item) {
            this.changes.Add(item);
        }

        public void Clear() {
            this.changes.Clear();
        }

        public bool Contains(ADChangeElem item) {
            return this.changes.Contains(item);
        }

        public void CopyTo(ADChangeElem[] array, int arrayIndex) {
            this.changes.CopyTo(array, arrayIndex);
        }

        public int Count {
            get { return this.changes.Count; }
        }

        public bool IsReadOnly {
            get { return this.changes.IsReadOnly; }
        }

        /// <summary>
        /// Removes only the first matching item, found by IndexOf, and returns false when the item
        /// is absent, with the list left as it was.
        /// </summary>
        public bool Remove(ADChangeElem item) {
            int index = this.changes.IndexOf(item);
            if(index < 0)
                return false;

            this.changes.RemoveAt(index);
            return true;
        }

        #endregion

        #region IEnumerable<ADChangeElem> Members

        public IEnumerator<ADChangeElem> GetEnumerator() {
            return new Ellavan.ADA.Common.Data.CollectionEnumerator<ADChangeElem>(this.changes.GetEnumerator());
        }

        #endregion

        #region IEnumerable Members

        /// <summary>
        /// The non-generic enumerator is the PaginatedList's own enumerator, with no wrapping,
        /// unlike the two generic versions.
        /// </summary>
        IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return this.changes.GetEnumerator();
        }

        #endregion

        #region IList<IChange> Members

        public int IndexOf(IChange item) {
            return this.changes.IndexOf(item);
        }

        public void Insert(int index, IChange item) {
            this.changes.Insert(index, item);
        }

        /// <summary>
        /// Explicit so it does not clash with the ADChangeElem indexer. The setter accepts any
        /// IChange, and later reads through the typed view then depend on that item's real type.
        /// </summary>
        IChange IList<IChange>.this[int index] {
            get {
                return (IChange)this.changes[index];
            }
            set {
                this.changes[index] = value;
            }
        }

        #endregion

        #region ICollection<IChange> Members

        public void Add(IChange item) {
            this.changes.Add(item);
        }

        public bool Contains(IChange item) {
            return this.changes.Contains(item);
        }

        public void CopyTo(IChange[] array, int arrayIndex) {
            this.changes.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Works like the ADChangeElem overload: the first match is removed, and false means
        /// nothing was changed.
        /// </summary>
        public bool Remove(IChange item) {
            int index = this.changes.IndexOf(item);
            if(index < 0)
                return false;

            this.changes.RemoveAt(index);
            return true;
        }

        #endregion
    }

    #endregion

}
