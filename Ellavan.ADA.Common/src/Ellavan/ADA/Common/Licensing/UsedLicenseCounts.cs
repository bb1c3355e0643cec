/*
 * Counts licensed Active Directory users and stores the results in the configuration server.
 * Counters take ADObject instances one at a time through Process and raise an ObjectsCount.
 * LicenseUsageManager writes a count under a node path built from the audited system, the managed
 * object and a counter name, creating missing nodes on the way. MspLicencedUserCounter also
 * tallies users per MSP folder; MspLicenseStorage reads folder paths of the kind its constructor
 * takes and sums such tallies into the excluded count.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using com.ellavan.ada.licensing.core;
using com.ellavan.ada.licensing.core.manager;
using com.ellavan.common.licensing.types;
using Ellavan.Auditing.Services.ChangedObject;

using Ellavan.AuditCoreHelpers;
using Ellavan.Common.ActiveDirectory;

using Ellavan.ADA.ActiveDirectory.Services;
using Ellavan.ADA.Common.ActiveDirectoryServices;
using Ellavan.ADA.Common.ActiveDirectoryServices.LDAPOperations;
using Ellavan.ADA.Common.ActiveDirectoryServices.Management.Model;
using Ellavan.ADA.Common.ConfigServerHelpers;
using Ellavan.ADA.Common.Discovery;
using Ellavan.ADA.Common.Licensing.ObjectCounters;
using Ellavan.ADA.Common.EllavanLists;
using Ellavan.ADA.Common.Resources;
using Ellavan.AuditCore;
using Ellavan.Common.ActiveDirectory.Connection;
using Ellavan.Common.ActiveDirectory.Connectors;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;
using LicenseHelper = Ellavan.AuditCoreHelpers.LicenseHelper;

namespace Ellavan.ADA.Common.Licensing
{
    /// <summary>
    /// Counts objects that ADChangeBuilder.IsUserAccountEnabled accepts, that have an object path,
    /// and whose path is not in the domain's omit container. Objects with a null path are skipped,
    /// not counted.
    /// </summary>
    public class LicencedUserCounter : IAdObjectCounter
    {
        private IOmitContainer m_omitContainer;
        private readonly string m_domainName;
        public LicencedUserCounter(string domainName)
        {
            m_domainName = domainName;
            ObjectsCount = new UserCount();
        }
        public void Process(ADObject adObject)
        {
            if (adObject == null)
                return;
            if (ADChangeBuilder.IsUserAccountEnabled(adObject) && adObject.m_strObjectPath != null)
            {
                // The omit container is loaded on the first object that needs it and then reused,
                // so later changes to the omit list are not seen by this counter.
                if (m_omitContainer == null)
                    m_omitContainer = new ListContainersLoader(m_domainName).UiOmitPathContainer();
                if (!m_omitContainer.Contains(adObject.m_strObjectPath))
                    ObjectsCount.Count = ObjectsCount.Count + 1;
            }
        }

        public ObjectsCount ObjectsCount { get; private set; }
    }

    public class LicenseCountingSettings
    {
        public AdMspCountingMode AdMspCountingMode { get; set; }
    }

    public class LicenseCountingSettingsManager
    {
        /// <summary>
        /// Returns fixed settings with OmitInMspAndInLicenseCount; nothing is read from storage, so
        /// every caller gets the same mode.
        /// </summary>
        public static LicenseCountingSettings GetSettings()
        {
            return new LicenseCountingSettings { AdMspCountingMode = AdMspCountingMode.OmitInMspAndInLicenseCount };
        }
    }
    /// <summary>
    /// Reads and writes license usage counters in the configuration server, under root, then
    /// audited system, then managed object, then counter name; GUID keys use Guid.ToString("N"), 32
    /// hex digits without hyphens.
    /// </summary>
    public class LicenseUsageManager
    {
        /// <summary>
        /// Returns null after tracing an error when the root is absent. A missing system node is
        /// created and stored, while a missing managed-object node is only created and returned,
        /// with no Store call here.
        /// </summary>
        private static IACNode GetLicenseUsageNode(IConfigServer configServer, Guid auditedSystemGuid, Guid managedObjectGuid)
        {
            IACNode rootNode = configServer.RetrieveByPathIfExists(
                String.Format(ConfigServerNames.LicenseUsageRootName));
            IACNode systemNode = null;
            IACNode mgmtObjNode = null;
            if (rootNode == null)
            {
                Trace.TraceError("(LicenseUsageManager.GetLicenseUsage) License usage root node is absent.");
                return null;
            }
            if (!rootNode.ChildrenDict.ContainsKey(auditedSystemGuid.ToString("N")))
            {
                systemNode = ACNodeFactory.CreateNode(
                    string.Format(ConfigServerNames.LicenseUsageNodePathFormat, auditedSystemGuid.ToString("N")));
                configServer.Store(systemNode, EnumStoreMode.Default);
            }
            else
            {
                systemNode = rootNode.ChildrenDict[auditedSystemGuid.ToString("N")];
            }

            if (!systemNode.ChildrenDict.ContainsKey(managedObjectGuid.ToString("N")))
            {
                mgmtObjNode = ACNodeFactory.CreateNode(string.Format(
                    ConfigServerNames.LicenseUsageMoNodePathFormat, auditedSystemGuid.ToString("N"), managedObjectGuid.ToString("N")));
            }
            else
            {
                mgmtObjNode = systemNode.ChildrenDict[managedObjectGuid.ToString("N")];
            }
            return mgmtObjNode;
        }
        /// <summary>
        /// Creates, tags with the counter name and stores the counter child when absent; returns
        /// null only when the root node is missing.
        /// </summary>
        private static IACNode GetLicenseUsageCounterNode(IConfigServer configServer, Guid auditedSystemGuid, Guid managedObjectGuid, string counterName)
        {
            IACNode moNode = GetLicenseUsageNode(configServer, auditedSystemGuid, managedObjectGuid);
            if (moNode == null)
                return null;
            IACNode counterNode;
            if (!moNode.ChildrenDict.ContainsKey(counterName))
            {
                counterNode = ACNodeFactory.CreateNode(string.Format(
                    ConfigServerNames.LicenseUsageCounterNodePathFormat, auditedSystemGuid.ToString("N"), managedObjectGuid.ToString("N"), counterName), ConfigServerNames.LicenseCounterType);

                counterNode.SetAttribute(ConfigServerNames.CounterNameAttr, counterName);
                configServer.Store(counterNode, EnumStoreMode.Default);
            }
            else
            {
                counterNode = moNode.ChildrenDict[counterName];
            }
            return counterNode;
        }
        /// <summary>
        /// Sets the used-license attribute on the counter chosen by the object type and stores the
        /// node. With no root node nothing is written and no error is raised; an object type
        /// without a counter name throws before any node is touched.
        /// </summary>
        public static void WriteUsedLicensesCount(Guid auditedSystemGuid, Guid managedObjectGuid, IObjectsCount objectsCount)
        {
            IConfigServer configServer = ConfigServerFactory.GetInstance();

            IACNode counterNode = GetLicenseUsageCounterNode(configServer, auditedSystemGuid, managedObjectGuid,
                GetCounterName(objectsCount.ObjectType));

            if (counterNode != null)
            {
                counterNode.SetAttribute(ConfigServerNames.UsedLicenseCountAttr, objectsCount.Count);
                configServer.Store(counterNode, EnumStoreMode.Default);
            }
        }

        /// <summary>
        /// Only User and LicensedMailbox have counters; any other type throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private static string GetCounterName(ObjectType type)
        {
            switch (type)
            {
                case ObjectType.User:
                    return UntranslatableRes.LicenseUsageCounterActiveDirectoryUsers;
                case ObjectType.LicensedMailbox:
                    return UntranslatableRes.LicenseUsageCounterLicensedMailboxes;
                default: throw new ArgumentOutOfRangeException("type", type, null);
            }
        }

        /// <summary>
        /// Always targets the Active Directory users counter, with the same silent skip when the
        /// root node is absent.
        /// </summary>
        public static void WriteExcludedLicensesCount(Guid auditedSystemGuid, Guid managedObjectGuid, int exludeCounter)
        {
            IConfigServer configServer = ConfigServerFactory.GetInstance();

            IACNode counterNode = GetLicenseUsageCounterNode(configServer, auditedSystemGuid, managedObjectGuid,
                UntranslatableRes.LicenseUsageCounterActiveDirectoryUsers);

            if (counterNode != null)
            {
                counterNode.SetAttribute(ConfigServerNames.ExcludedLicenseCountAttr, exludeCounter);
                configServer.Store(counterNode, EnumStoreMode.Default);
            }
        }

        /// <summary>
        /// Picks the trial or enterprise expiry text from the Trial flag of the license manager for
        /// the audited system and formats it with moduleName.
        /// </summary>
        public static string GetLicenseExpiredMessage( Guid auditedSystemGuid, string moduleName)
        {
            string errorMessage = new LicenseHelper.LicenseManager(auditedSystemGuid).Trial ? EllavanLoggingRecords.TrialLicenseExpiredError : EllavanLoggingRecords.EnterpriseLicenseExpiredError;

            return string.Format(errorMessage, moduleName);
        }
    }
    /// <summary>
    /// Counts enabled user accounts that pass IsSubsidiary. It applies the omit list according to
    /// the counting mode and adds each user to every configured folder whose path prefixes the
    /// user's converted name.
    /// </summary>
    public class MspLicencedUserCounter : IAdObjectCounter
    {
        /// <summary>
        /// Shared by all instances; turns a distinguished name into the form that folder paths are
        /// compared against.
        /// </summary>
        private static readonly INameTranslator s_nanmeTranslator = new DnToCnNameTranslator();
        private readonly string m_domainName;
        private IOmitContainer m_omitContainer;
        private readonly AdMspCountingMode m_mspCountingMode;
        private UserCount m_objectsCount;
        
        /// <summary>
        /// Distinct uses case-sensitive string equality, so "Corp/Sales" and "corp/sales" both
        /// become keys, each starting at 0. A null list leaves the dictionary empty, which turns
        /// folder matching off.
        /// </summary>
        public MspLicencedUserCounter(string domainName, List<string> organisationalUnits, AdMspCountingMode mspCountingMode)
        {
            m_domainName = domainName;

            m_mspCountingMode = mspCountingMode;
            m_objectsCount = new UserCount
            {
                FoldersUsersCount = new Dictionary<string, int>()
            };

            if (organisationalUnits != null)
            {
                m_objectsCount.FoldersUsersCount = organisationalUnits.Distinct().ToDictionary(a => a, x => 0);
            }
        }

        public ObjectsCount ObjectsCount
        {
            get { return m_objectsCount; }
        }

        /// <summary>
        /// True only when groupType parses to exactly 805306368 and userAccountControl describes a
        /// user account that is not disabled. A missing object, missing properties or either
        /// attribute missing gives false; int.Parse throws on a non-integer value.
        /// </summary>
        private bool IsSubsidiary(ADObject adObject)
        {
            if (adObject == null || adObject.m_arrProps == null)
                return false;

            if (!adObject.m_arrProps.ContainsKey(ADAttributes.Name_groupType) )
                return false;
            if (int.Parse(((ADProp)adObject.m_arrProps[ADAttributes.Name_groupType]).m_value) != 805306368)
                return false;

            if (!adObject.m_arrProps.ContainsKey(ADAttributes.Name_userAccountControl) )
                return false;
            int userAccountControlAttr = int.Parse(((ADProp)adObject.m_arrProps[ADAttributes.Name_userAccountControl]).m_value);
            if (!nwUserAccountControl.IsUserAccount(userAccountControlAttr))
                return false;

            if (nwUserAccountControl.IsAccountDisabled(userAccountControlAttr))
                return false;

            return true;
        }

        /// <summary>
        /// Order matters. In OmitInMspAndInLicenseCount mode, the early return keeps omitted users
        /// out of the folder tallies as well. The other modes tally folders first and then decide
        /// the license count. An object with a null path is never treated as omitted.
        /// </summary>
        public void Process(ADObject adObject)
        {
            if (!IsSubsidiary(adObject))
                return;

            bool isOmitObject = false;
            if (adObject.m_strObjectPath != null)
            {
                if(m_omitContainer == null)
                    m_omitContainer = new ListContainersLoader(m_domainName).UiOmitPathContainer();
                isOmitObject = m_omitContainer.Contains(adObject.m_strObjectPath);
            }

            if (m_mspCountingMode == AdMspCountingMode.OmitInMspAndInLicenseCount)
            {
                if (isOmitObject)
                    return;
                ObjectsCount.Count++;
            }
                
            bool isFolderUser = false;
            // The distinguished name is decoded by CaretHexNameTranslator, then converted, and
            // compared ignoring case against each folder with trailing slashes trimmed and one
            // slash added. Folder "corp.local/Sales/" matches "corp.local/sales/Bob" and
            // "corp.local/Sales/East/Ann" but not "corp.local/SalesTeam/Eve"; a user under nested
            // listed folders is tallied in each.
            if (m_objectsCount.FoldersUsersCount.Count > 0 && adObject.m_arrProps.ContainsKey(ADAttributes.Name_distinguishedName))
            {
                ADProp distinguishedNameADProp = (ADProp)adObject.m_arrProps[ADAttributes.Name_distinguishedName];
                string realDistinguishedNameAttrValue = (new CaretHexNameTranslator()).ConvertName(
                    distinguishedNameADProp.m_value);

                string ouName = s_nanmeTranslator.ConvertName(realDistinguishedNameAttrValue);
                // The keys are copied with ToList because incrementing through the indexer while
                // enumerating the live key collection can invalidate the enumerator.
                foreach (var folder in m_objectsCount.FoldersUsersCount.Keys.ToList())
                {
                     if (ouName.StartsWith(folder.TrimEnd('/') + "/", StringComparison.OrdinalIgnoreCase))
                     {
                        m_objectsCount.FoldersUsersCount[folder]++;
                        isFolderUser = true;
                     }
                }
            }

            // OmitInLicenseCount counts only users that are not omitted, though omitted ones were
            // already tallied into folders. NotOmitMspUsersInLicenseCount counts every user that
            // is not omitted, plus omitted users that matched at least one folder.
            if (m_mspCountingMode == AdMspCountingMode.OmitInLicenseCount)
            {
                if (isOmitObject)
                    return;

                ObjectsCount.Count++;
                
            }
            else if (m_mspCountingMode == AdMspCountingMode.NotOmitMspUsersInLicenseCount)
            {
                //including MSP users which are in folders
                if (!isOmitObject || (isOmitObject & isFolderUser))
                    ObjectsCount.Count++;
            } 
        }
    }

    /// <summary>
    /// Loads and sums MSP folder data kept as child nodes of the UI MSP folders container.
    /// </summary>
    public class MspLicenseStorage
    {
        /// <summary>
        /// Keeps stored paths whose first slash-separated segment equals domaiName, ignoring case;
        /// "Corp.Local/Sales" is kept for "corp.local". Empty paths are skipped, and a missing
        /// container gives an empty list.
        /// </summary>
        public static List<string> ReadFolders(string domaiName)
        {
            List<string> folders = new List<string>();

            IConfigServer configServer = ConfigServerFactory.GetInstance();
            IACNode container = configServer.RetrieveByPathIfExists(ConfigServerNames.UiMspFoldersContainerPath);
            if (container == null)
                return folders;

            foreach (IACNode node in container.ChildrenDict.Values)
            {
                string storedName = node.GetAttributeString(ConfigServerNames.MspFolderContainerPathAttr, string.Empty);
                if (!string.IsNullOrEmpty(storedName) && string.Equals(storedName.Split('/')[0], domaiName, StringComparison.OrdinalIgnoreCase))
                    folders.Add(storedName);
            }
          

            return folders;
        }

        /// <summary>
        /// Sums the tallies of every stored folder, from any domain, whose path is an exact,
        /// case-sensitive key in foldersUsersCount, and writes the sum as the excluded count. With
        /// Sales 3 and Sales/East 2, both stored, 5 is written, and a user in both folders adds to
        /// each. A missing container writes nothing.
        /// </summary>
        public static void Write(Dictionary<string, int> foldersUsersCount, Guid auditSystemId, Guid managedObjectId)
        {
            IConfigServer configServer = ConfigServerFactory.GetInstance();
            IACNode container = configServer.RetrieveByPathIfExists(ConfigServerNames.UiMspFoldersContainerPath);
            if (container == null)
                return;

            int excludedCounter = 0;
            foreach (IACNode node in container.ChildrenDict.Values)
            {
                string storedName = node.GetAttributeString(ConfigServerNames.MspFolderContainerPathAttr, string.Empty);
                if (String.IsNullOrEmpty(storedName))
                    continue;

                int counter;
                if (foldersUsersCount.TryGetValue(storedName, out counter))
                    excludedCounter += counter;
            }
    
            LicenseUsageManager.WriteExcludedLicensesCount(auditSystemId, managedObjectId, excludedCounter);
        }

    }
}
