using System;
using System.IO;

namespace Ellavan.ADA.Common
{
    /// <summary>
    /// File-name helpers 006 calls (AdLongTermArchiveManager, ActiveDirectoryBulkCopyManager), written from
    /// their callers on top of the snapshot names of SnapshotNames.cs.
    /// </summary>
    public static partial class ADSnaps_Shared_functions
    {
        /// <summary>The file name of the snapshot taken at the time, as ADSnapshot names it.</summary>
        public static string ConstructFileName(DateTime time)
        {
            return ADSnapshot.ConstructFileName(time);
        }
    }

    public static partial class AD_Utils
    {
        /// <summary>
        /// The time a repository file is named after: its file name, less the prefix, begins with the time
        /// (see ADSnaps_Shared_functions.TryParseSnapshotDateTime). Throws FormatException for a name
        /// that holds no time.
        /// </summary>
        public static DateTime ParseDateTime(string file, string prefix)
        {
            string name = Path.GetFileName(file) ?? string.Empty;
            if (!string.IsNullOrEmpty(prefix) && name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                name = name.Substring(prefix.Length);
            return ADSnaps_Shared_functions.ParseSnapshotDateTime(name);
        }
    }
}
