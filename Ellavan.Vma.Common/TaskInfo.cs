// Part of Ellavan.Vma.Common, missing from the tree and written from its callers (176): what one
// scope item collector run works on, read by ConfigurationManager.GetConfiguration, and the errors
// that end a run early.
using System;
using System.Collections.Generic;
using Ellavan.Vma.Common.Configurations;

namespace Ellavan.Vma.Common
{
    public sealed class TaskInfo
    {
        public Guid ManagedObjectGuid { get; set; }
        public string ManagedObjectName { get; set; }
        public Guid ScopeItemId { get; set; }
        public string ScopeItemName { get; set; }
        /// <summary>The audited server (vCenter or host) the health records name.</summary>
        public string ServerName { get; set; }
        /// <summary>The item's current snapshot folder under SavePath.</summary>
        public string FolderName { get; set; }
        /// <summary>The folder the item's snapshots were kept in before; its latest snapshot is the base when the current folder has none.</summary>
        public string OutdatedFolderName { get; set; }
        /// <summary>The installation's folder under the collector's own data path.</summary>
        public string SavePath { get; set; }
        /// <summary>The item's state-in-time folder; null when state in time is off.</summary>
        public string SitSavePath { get; set; }
        public bool IsSit { get; set; }
        public List<AuditConfiguration.OmitRecord> OmitRecords { get; } = new List<AuditConfiguration.OmitRecord>();
        public List<AuditConfiguration.OmitRecord> DontOmitRecords { get; } = new List<AuditConfiguration.OmitRecord>();
    }

    public class ManagedObjectNotFoundException : Exception
    {
        public ManagedObjectNotFoundException(string message) : base(message) { }
    }

    public class AuditedSystemNotFoundException : Exception
    {
        public AuditedSystemNotFoundException(string message) : base(message) { }
    }

    public class ScopeItemNotFoundException : Exception
    {
        public ScopeItemNotFoundException(string message) : base(message) { }
    }

    /// <summary>The VMware API of the API folder the run was started with does not serve the audited system.</summary>
    public class ApiNotMatchingException : Exception
    {
        public ApiNotMatchingException(string message) : base(message) { }
    }

    /// <summary>An error already described for the health log.</summary>
    public class CommonErrorException : Exception
    {
        public CommonErrorException(string message, Exception innerException = null) : base(message, innerException) { }
    }

    public class CommonWarningException : Exception
    {
        public CommonWarningException(string message, Exception innerException = null) : base(message, innerException) { }
    }

    /// <summary>
    /// The change processor's resource texts. Their resource file is not in the tree and the texts
    /// are not recreated: each is its key's name followed by its argument ({0}: the error message or folder).
    /// </summary>
    public static class AppStrings
    {
        public const string CriticalError = "CriticalError: {0}";
        public const string CriticalErrorGetManagedObject = "CriticalErrorGetManagedObject: {0}";
        public const string CriticalErrorMessagePartDetails = "CriticalErrorMessagePartDetails: {0}";
        public const string CriticalErrorCollectChanges = "CriticalErrorCollectChanges: {0}";
    }

    /// <summary>The configuration store names of the AD collector's scope items (read for their root nodes).</summary>
    public static class CommonConfigStorePaths
    {
        public static readonly string ConfigurationRootName = AuditCoreHelpers.ConfigServerHelpers.ConfigServerNames.ConfigurationRootName;
        public static readonly string ManagedObjectsRootName = AuditCoreHelpers.ConfigServerHelpers.ConfigServerNames.ManagedObjectsRootName;
        public static readonly string AuditedSystemsRootName = AuditCoreHelpers.ConfigServerHelpers.ConfigServerNames.AuditedSystemsRootName;
        public static readonly string ScopeItemsRootName = AuditCoreHelpers.ConfigServerHelpers.ConfigServerNames.ScopeItemsNodeName;
        /// <summary>The Active Directory audited system (006's ActiveDirectoryAuditedSystemGuid).</summary>
        public static readonly string ADACollectorGuid = "8c63e732-b569-4357-91a6-3f29bb5e35d2";
        public static readonly string AuditedSystemStateInTimeNodeName = "StateInTime";
        /// <summary>The item's audited root (a domain or an OU).</summary>
        public static readonly string ScopeItemAuditItemAttribute = "AuditItem";
    }
}
