/*
 * Passes an AD change on to the base PolicyConverter only when its object type is a group policy
 * type and it is an Added change; otherwise returns an empty list.
 */
using System.Collections.Generic;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common;
using Ellavan.ADA.GroupPolicy.Workflow;

namespace Ellavan.ADA.GroupPolicy.PolicyConverters
{
    internal class AddedPolicyConverter : PolicyConverter
    {
        public override IEnumerable<GroupPolicyObjectChange> Convert(ADChangeElem adChange)
        {
            if (GroupPolicyChangeMatcher.IsGroupPolicyChange(adChange.strObjectType) && adChange.ctChangeType == ChangeType.Added)
            {
                return base.Convert(adChange);
            }
            return new List<GroupPolicyObjectChange>();
        }
    }
}
