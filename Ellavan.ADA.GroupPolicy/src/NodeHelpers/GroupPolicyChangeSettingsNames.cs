/*
 * Holds string constants for three node type names and for a set of setting names.
 */
namespace Ellavan.ADA.GroupPolicy.NodeHelpers
{
    internal class GroupPolicyChangeSettingsNames
    {
        internal const string GroupPolicyChangeNodeType = "GroupPolicyChange";
        /// <summary>
        /// From ChangeType through ObjectType, and for Path, Header, DetailName and Value, each
        /// string spells its constant's own identifier.
        /// </summary>
        internal const string ChangeType = "ChangeType";
        internal const string Who = "Who";
        internal const string Where = "Where";
        internal const string When = "When";
        internal const string Workstation = "Workstation";
        internal const string GPODisplayName = "GPODisplayName";
        internal const string ProductId = "ProductId";
        internal const string ObjectType = "ObjectType";
        /// <summary>
        /// Unlike the setting names, the container and detail type strings carry a GP prefix that
        /// their identifiers lack.
        /// </summary>
        internal const string ChangeContainerType = "GPChangeContainer";
        internal const string Path = "Path";
        internal const string Header = "Header";
        internal const string ChangeDetailType = "GPChangeDetail";
        internal const string DetailName = "DetailName";
        internal const string Value = "Value";
        internal const string ReservedValueA = "6";
        internal const string ReservedValueB = "6";
        internal const string ReservedValueC = "6";
    }
}
