namespace Ellavan.ADA.Common.Licensing
{
    /// <summary>
    /// Configuration-store names of the licence usage counters and of the MSP folders that UsedLicenseCounts
    /// reads and writes; 028's Ellavan.AuditCoreHelpers.ConfigServerHelpers.ConfigServerNames holds none of
    /// them. The product's own paths are not in the tree: each name is its own text, and the path formats
    /// keep the parts the callers pass (audited system, managed object, counter).
    /// </summary>
    internal static class ConfigServerNames
    {
        public const string LicenseUsageRootName = "LicenseUsage";
        public const string LicenseUsageNodePathFormat = "LicenseUsage/{0}";
        public const string LicenseUsageMoNodePathFormat = "LicenseUsage/{0}/{1}";
        public const string LicenseUsageCounterNodePathFormat = "LicenseUsage/{0}/{1}/{2}";
        public const string LicenseCounterType = "LicenseCounter";
        public const string CounterNameAttr = "CounterName";
        public const string UsedLicenseCountAttr = "UsedLicenseCount";
        public const string ExcludedLicenseCountAttr = "ExcludedLicenseCount";
        public const string UiMspFoldersContainerPath = "UiMspFoldersContainerPath";
        public const string MspFolderContainerPathAttr = "MspFolderContainerPath";
    }
}
