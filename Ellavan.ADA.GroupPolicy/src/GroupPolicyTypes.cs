// Classes of this part that its files use and the tree does not hold, written from their callers:
// the group policy snapshot helpers, the GPMC check, the version read from the domain controller,
// the parse error, and the small subclasses the workflow factories create.
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.IO;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.EventCollector;
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Workflow;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Common.Services.IO;
using Ellavan.Common.Services.Security;

namespace Ellavan.ADA.GroupPolicy
{
    /// <summary>
    /// The group policy snapshot beside each AD snapshot: a folder of the same name with the group
    /// policy extension, holding the GPO backups (GrPolBkp) that GPChangeBuilder compares.
    /// </summary>
    internal static class GPSnapshot
    {
        private const int CollectEvery = 10;

        public static string GetGPSnapshotFromADSnapshot(string adSnapshotName)
        {
            return Path.ChangeExtension(adSnapshotName, ADSnaps_Shared_functions.GPSnapshot_GetSnapshotDirExt());
        }

        public static string ConstructFileName(DateTime timeOfSnapshot)
        {
            return ADSnaps_Shared_functions.SNAPSHOT_PREFIX + AD_Utils.ConstructFileName(timeOfSnapshot) + "." + ADSnaps_Shared_functions.GPSnapshot_GetSnapshotDirExt();
        }

        /// <summary>Counts the policies compared; collects garbage every few of them, or at once when forced.</summary>
        public static void RunGCCollector(ref int counter, bool force)
        {
            counter++;
            if (force || counter % CollectEvery == 0)
                AD_Utils.Perform_GC();
        }

        /// <summary>
        /// Backs up the domain's policies through the Group Policy Management Console. Without GPMC
        /// (any machine but a Windows one with the console) the snapshot fails with GPMC's error text.
        /// </summary>
        public static void SaveSnapshotAndHandleErrors(CTaskInfo taskInfo, DateTime timeOfSnapshot, out string name, out string errorLogName,
            out IEnumerable<GroupPolicyResult> policyResults, DataCollectionType dataCollectionType, bool includePolicies, IEnumerable<Guid> policyIds)
        {
            if (!GPMCInstallChecker.IsGPMCInstalled())
                throw new InvalidOperationException(GPMCInstallChecker.Get_NO_GPMC_ErrorText(false));
            throw new PlatformNotSupportedException("The backup of group policy objects through GPMC is not part of this build (domain " + taskInfo.DomainName + ").");
        }
    }

    /// <summary>Whether the Group Policy Management Console's COM server is registered here.</summary>
    internal static class GPMCInstallChecker
    {
        private const string GpmcProgId = "GPMgmt.GPM";

        public static bool IsGPMCInstalled()
        {
            try
            {
                return Type.GetTypeFromProgID(GpmcProgId) != null;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static string Get_NO_GPMC_ErrorText(bool validate_timeout)
        {
            return validate_timeout
                ? "The Group Policy Management Console did not answer in time."
                : "The Group Policy Management Console is not installed: install it to collect group policy data.";
        }
    }

    internal static class DirectoryCopier
    {
        /// <summary>Copies the folder's files (and its subfolders when recursive); files already there are overwritten.</summary>
        public static void Copy(string source, string destination, bool overwrite, bool recursive)
        {
            FileHelper.CopyDirectory(source, destination, recursive);
        }
    }

    /// <summary>A policy's report that could not be read.</summary>
    [Serializable]
    public class GpReportParseException : Exception
    {
        public GpReportParseException(string policyGuid, string backupDirectory)
            : base(string.Format("The report of the policy {0} (backup {1}) could not be parsed.", policyGuid, backupDirectory))
        {
            PolicyGuid = policyGuid;
            BackupDirectory = backupDirectory;
        }

        public string PolicyGuid { get; private set; }

        public string BackupDirectory { get; private set; }
    }

    /// <summary>Reads a policy's version number from its group policy container on a domain controller.</summary>
    internal class GpoVersionProvider
    {
        private readonly string domainController;
        private readonly string domainName;
        private readonly AccountInfo account;

        public GpoVersionProvider(string domainController, string domainName, AccountInfo account)
        {
            this.domainController = domainController;
            this.domainName = domainName;
            this.account = account;
        }

        public GroupPolicyVersion GetPolicyVersion(Guid policyId)
        {
            string userName = account == null ? null : account.UserName;
            string password = account == null || account.Password == null ? null : account.Password.SecureStringToString();
            using (var root = new DirectoryEntry("LDAP://" + domainController, userName, password))
            using (var searcher = new DirectorySearcher(root, "(&(objectClass=" + GpObjectClasses.GroupPolicyContainer + ")(name=" + policyId.ToString("B") + "))", new[] { AttributeNames.VERSIONNUMBER }))
            {
                SearchResult result = searcher.FindOne();
                if (result == null || result.Properties[AttributeNames.VERSIONNUMBER].Count == 0)
                    return null;
                return GroupPolicyVersion.Parse(Convert.ToInt32(result.Properties[AttributeNames.VERSIONNUMBER][0]));
            }
        }
    }

    /// <summary>The conveyor steps every group policy workflow shares, tagged as group policy.</summary>
    internal class GroupPolicyConveyorCreator : ConveyorCreator
    {
        public GroupPolicyConveyorCreator(AuditSystemCommonSettings auditSystemSettings, ILogger logger)
            : base(auditSystemSettings, ChangeProviderType.GroupPolicy, logger)
        {
        }
    }

    internal class GpDcOptionsContainer : DcOptionsContainer
    {
        public GpDcOptionsContainer(DcCollectOptions collectOptions, DcReportingOptions reportingOptions)
            : base(collectOptions, reportingOptions)
        {
        }
    }

    /// <summary>Keeps the items in memory, in the order saved, until cleared.</summary>
    internal class QueueStorage<T> : ICollectionStorage<T>
    {
        private readonly Queue<T> items = new Queue<T>();

        public IEnumerable<T> Load()
        {
            return items.ToArray();
        }

        public void Save(IEnumerable<T> newItems)
        {
            foreach (T item in newItems)
                items.Enqueue(item);
        }

        public void Clear()
        {
            items.Clear();
        }
    }
}
