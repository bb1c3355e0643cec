/*
 * Maps each Group Policy container property the change engine processes to the directory attribute
 * name that holds it.
 */
using System.Collections.Generic;

namespace Ellavan.ADA.GroupPolicy.ChangeProviderEngine
{
    internal static class GpProcessedProperties
    {
        /// <summary>
        /// Each of the six values has an entry in PropertyNames. Indexing the dictionary with any
        /// other value throws KeyNotFoundException. The attribute names keep directory casing, such
        /// as nTSecurityDescriptor and gPCWQLFilter.
        /// </summary>
        public enum PropertyNameType
        {
            DisplayName,
            StatusFlags,
            SecurityDescriptor,
            WmiFilter,
            VersionNumber,
            GroupPolicyLink
        }

        /// <summary>
        /// StatusFlags maps to flags and GroupPolicyLink to gPCFileSysPath; the
        /// key names do not match the attribute names.
        /// </summary>
        public static readonly Dictionary<PropertyNameType, string> PropertyNames = new Dictionary<PropertyNameType, string>
                                                                                    {
                                                                                        { PropertyNameType.DisplayName, "displayName" },
                                                                                        { PropertyNameType.StatusFlags, "flags" },
                                                                                        { PropertyNameType.SecurityDescriptor, "nTSecurityDescriptor" },
                                                                                        { PropertyNameType.WmiFilter, "gPCWQLFilter" },
                                                                                        { PropertyNameType.VersionNumber, "versionNumber" },
                                                                                        { PropertyNameType.GroupPolicyLink, "gPCFileSysPath" }
                                                                                    };
    }
}
