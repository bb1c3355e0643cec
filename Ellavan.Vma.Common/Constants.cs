// Part of Ellavan.Vma.Common, missing from the tree and written from its callers (163's
// SitItemImporter): the names and markers of VMA's state-in-time objects. The product's values are
// not in the tree; these are the plainest that fit the callers (e.g. PrincipalPathPrefix is cut off
// with Substring(8), so it is 8 characters long).
namespace Ellavan.Vma.Common
{
    public static class Constants
    {
        /// <summary>Splits a privilege id ("VirtualMachine.Interact.PowerOn") into group and name.</summary>
        public const string Delimiter = ".";
        public const string RuleBeginMarker = ":";
        public const string MEMBENSHIP = "Membership";
        public const string ACCOUNT_NAME = "Account Name";
        /// <summary>The type whose VAULTROOT child is the VM root (SitObjectsAnalyzer.IsVMRoot).</summary>
        public const string ExchangeObjectType = "ROOTFOLDERS";
        public const string UsersHierarchy = @"PRINCIPALS\Users";
        public const string GroupsHierarchy = @"PRINCIPALS\Groups";
        public const string Computers = @"PRINCIPALS";
        public const string PrincipalPathPrefix = @"Domains\";
        /// <summary>Indexed original names ("3\ENMACE2\...") are replaced by the property's name.</summary>
        public const string IgnoredOriginalNamePattern = @"^\d+\\";
    }

    public static class SitObjectConstants
    {
        /// <summary>The type SitObject.IsDomain checks for.</summary>
        public const string TypeDomain = "Domain";
    }
}

