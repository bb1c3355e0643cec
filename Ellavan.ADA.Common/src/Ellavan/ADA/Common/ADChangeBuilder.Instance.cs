using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common.EllavanLists;
using Ellavan.Common.Services.IO;

namespace Ellavan.ADA.Common
{
    /// <summary>
    /// The instance half of ADChangeBuilder, written from its callers (ADObject.CompareTo, the attribute and
    /// property-name processors, DirectoryServiceAccessEntryHandler): the domain's property-name list maps
    /// directory names to report names, and the snapshot headers of a comparison are kept here.
    /// </summary>
    public partial class ADChangeBuilder
    {
        /// <summary>Path of each container object by its GUID, read from a snapshot by FillParentGUIDs.</summary>
        public static Hashtable m_ParentsGUIDs;

        /// <summary>Headers of the older and the newer snapshot of a comparison.</summary>
        public RepFileHeader m_RepHeader1 = new RepFileHeader();
        public RepFileHeader m_RepHeader2 = new RepFileHeader();

        private readonly string domainName;
        private readonly IPropertyContainer propertyNames;
        private readonly IOmitContainer omitOnRename;
        private readonly IOmitContainer objectProperties;

        public ADChangeBuilder(string domainName)
        {
            this.domainName = domainName;
            ListContainersLoader loader = new ListContainersLoader(domainName);
            propertyNames = loader.PropNameContainer;
            omitOnRename = loader.OmitOnRenamePropertyContainer();
            objectProperties = loader.ModifiedObjectPropertiesContainer();
        }

        /// <summary>The report name the list gives "objectType.name" or the name alone; false when it gives none.</summary>
        public bool TryGetName(string objectType, string sourceName, out string name)
        {
            name = null;
            if (string.IsNullOrEmpty(sourceName))
                return false;
            if (!string.IsNullOrEmpty(objectType))
                name = propertyNames.ItemName(objectType + "." + sourceName);
            if (string.IsNullOrEmpty(name))
                name = propertyNames.ItemName(sourceName);
            return !string.IsNullOrEmpty(name);
        }

        /// <summary>Replaces the name by its report name where the list has one; the value stays.</summary>
        public void ProcessPropNames(string objectType, ref string name, ref string value)
        {
            string mapped;
            if (TryGetName(objectType, name, out mapped))
                name = mapped;
        }

        /// <summary>
        /// Gives every detail its report name; with processOmitOnRename, details of a renamed object that the
        /// omit-on-rename list names are dropped. A detail already named for the report keeps its name unless
        /// forceRename is set.
        /// </summary>
        public void ProcessPropNames(ADChanges changes, bool processOmitOnRename, bool forceRename)
        {
            if (changes == null)
                return;
            foreach (ADChangeElem change in changes)
            {
                bool renamed = !string.IsNullOrEmpty(change.strObjectPath_New) && change.strObjectPath_New != change.strObjectPath;
                for (int i = change.arrDetails.Count - 1; i >= 0; i--)
                {
                    ADChangeDetails detail = (ADChangeDetails)change.arrDetails[i];
                    string fullName = string.IsNullOrEmpty(detail.strPropName_Full) ? detail.strPropName : detail.strPropName_Full;
                    if (processOmitOnRename && renamed && fullName != null && (omitOnRenamePropertyContainer ?? omitOnRename).Contains(change.strObjectType, fullName))
                    {
                        change.arrDetails.RemoveAt(i);
                        continue;
                    }
                    if (forceRename || string.IsNullOrEmpty(detail.strPropName) || detail.strPropName == fullName)
                    {
                        string mapped;
                        if (TryGetName(change.strObjectType, fullName, out mapped))
                            detail.strPropName = mapped;
                    }
                }
            }
        }

        /// <summary>Adds to the change the object's properties that the domain's object-property list names.</summary>
        public void AddObjProps(ADChangeElem change, ADObject adObject)
        {
            if (adObject.m_arrProps == null)
                return;
            foreach (DictionaryEntry entry in adObject.m_arrProps)
            {
                ADProp property = entry.Value as ADProp;
                if (property != null && objectProperties.Contains(change.strObjectType, property.m_name))
                    change.htObjProps[property.m_name] = property.m_value;
            }
        }

        /// <summary>Reads the snapshot's objects into m_ParentsGUIDs (GUID to object path).</summary>
        public void FillParentGUIDs(string snapshotPath)
        {
            Hashtable parents = new Hashtable();
            if (File.Exists(snapshotPath))
            {
                using (StreamReader reader = new CompressedFile(snapshotPath).BeginUsingStreamReader())
                {
                    for (string line = reader.ReadLine(); line != null; line = reader.ReadLine())
                    {
                        ADObject adObject = new ADObject(line, domainName);
                        adObject.FillFields();
                        Guid guid;
                        if (Guid.TryParse(adObject.m_guid, out guid))
                            parents[guid] = adObject.m_strObjectPath;
                    }
                }
            }
            m_ParentsGUIDs = parents;
        }

        /// <summary>A badPasswordTime detail whose old and new values are the same is flagged deleted.</summary>
        public static void ProcessAdditionalUserAccountControlOptions(ADChangeDetails detail)
        {
            if (string.Equals(detail.strOldVal, detail.strNewVal, StringComparison.Ordinal))
                detail.bDeleted = true;
        }
    }
}
