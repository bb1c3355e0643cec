// Small members of Ellavan.ADA.Common missing from the tree, written from their callers.
using System.Linq;
using Ellavan.ADA.Common.Snapshot;

namespace Ellavan.ADA.Common.Utils
{
    /// <summary>Tolerances, in seconds, for DateTimeUtils.CompareTimes (ExcessChangesRemover).</summary>
    public static class CompareLevel
    {
        /// <summary>Equal to the second.</summary>
        public const int ToTheSecond = 0;
    }
}

namespace Ellavan.ADA.Common.MembershipTracking
{
    /// <summary>Object type values of membership snapshots.</summary>
    public static class ObjectType
    {
        public const string Group = "group";
    }

    /// <summary>Which stored objects the membership providers read (DirectMembershipProvider).</summary>
    public static class ObjectFilter
    {
        /// <summary>An object is collected when its record names its object type.</summary>
        public static bool IsCollectible(IObjectPropertiesContext properties)
        {
            return !string.IsNullOrEmpty(properties.GetPropertyValue(PropertyNames.ObjectType));
        }
    }
}

namespace Ellavan.ADA.Common
{
    public partial class DBServices
    {
        /// <summary>Prefix of the per-database upgrade mutex (global to the machine).</summary>
        private const string MUTEX_NAME_PREFIX = "Global\\MUTEX_NAME_PREFIX_";
    }
}

namespace Ellavan.ADA.Common.Repository
{
    /// <summary>
    /// Folder names of the audit archive (ActiveDirectoryAuditArchive; the first commit named them through a
    /// global Resources.Strings class that is not in the tree). Hidden in the product, each holds its own name.
    /// </summary>
    internal static class ArchiveFolderNames
    {
        public const string MEMBERSHIPFOLDER = "MEMBERSHIPFOLDER";
    }
}
