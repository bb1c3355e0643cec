// Members the group policy collector (Ellavan.ADA.GroupPolicy, 017) calls on these classes, written
// from its callers: sorting a cell's values before comparing them, wildcard matching of a multi-line
// value, a collection between large comparisons, the extension of a group policy snapshot, and the
// filter containers GpPropertyNamesProcessor hands the builder.
using System;
using System.Collections;
using System.Text.RegularExpressions;
using Ellavan.ADA.Common.EllavanLists;

namespace Ellavan.ADA.Common
{
    public static partial class AD_Utils
    {
        /// <summary>Sorts the array in place, ordinal ignoring case; descending unless ascending.</summary>
        public static void SortStringArray(string[] values, bool ascending)
        {
            Array.Sort(values, StringComparer.OrdinalIgnoreCase);
            if (!ascending)
                Array.Reverse(values);
        }

        /// <summary>True when any line of the value matches the wildcard.</summary>
        public static bool IsInWildcardsWithMultiline(string value, string wildcard)
        {
            if (value == null)
                return false;
            foreach (string line in Regex.Split(value, "\r\n|\n|\r"))
            {
                if (IsInWildcards(line, wildcard))
                    return true;
            }
            return false;
        }

        public static void Perform_GC()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
    }

    public static partial class ADSnaps_Shared_functions
    {
        /// <summary>The extension of a group policy snapshot beside the AD snapshot of the same time.</summary>
        public static string GPSnapshot_GetSnapshotDirExt()
        {
            return "gps";
        }
    }

    public partial class ADChangeBuilder
    {
        public IOmitContainer omitPropertyContainer;
        public IOmitContainer omitOnRenamePropertyContainer;
        public IOmitContainer omitPathContainer;
        public IOmitContainer omitObjectContainer;
        public IOmitContainer addedPropertiesContainer;
        public IOmitContainer deletedPropertiesContainer;
        public IOmitContainer modifiedPropertiesContainer;
        public Hashtable m_PropsType;
        public Hashtable m_PropsMap;
    }
}

namespace Ellavan.ADA.Common.SttResources
{
    /// <summary>
    /// The object types of the group policy objects in the state-in-time data, which
    /// IncludeOnlyGpChangeProcessor (017) keeps; hidden in the product, each holds its own name.
    /// </summary>
    public static class UntranslatableRes
    {
        public const string GpoSTTType = "GpoSTTType";
        public const string GpoSTTDesc = "GpoSTTDesc";
    }
}
