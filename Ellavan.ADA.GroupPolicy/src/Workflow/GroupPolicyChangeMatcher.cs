/*
 * Classifies an AD change as group policy related, using case-insensitive comparisons of the
 * object type and the attribute name.
 */
using Ellavan.ADA.Common;

namespace Ellavan.ADA.GroupPolicy.Workflow {

    /// <summary>
    /// Track changes for GPO while getting ReAdded events
    /// </summary>
    public class GroupPolicyChangeMatcher {

        public static bool IsGroupPolicyChange(string objectType, string attributeName) {
            bool isGroupPolicyChange = IsGroupPolicyChange(objectType);
            // Because && binds tighter than ||, this is true for any GroupPolicy object, or for a
            // container or OU whose changed attribute is GroupPolicyOptions. For example, an OU
            // with GroupPolicyOptions gives true, and an OU with any other attribute gives false.
            return (objectType.EqualsCaseInsensitive(AdObjectType.GroupPolicyContainer) || objectType.EqualsCaseInsensitive(AdObjectType.OrganizationalUnit))
                && attributeName.EqualsCaseInsensitive(AdAttribute.GroupPolicyOptions) || isGroupPolicyChange;
        }

        public static bool IsGroupPolicyChange(string objectType) {
            return objectType.EqualsCaseInsensitive(AdObjectType.GroupPolicy);
        }
    }
}
