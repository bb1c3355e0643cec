/*
 * Builds exactly one GroupPolicyObjectChange from an AD change. The policy id is parsed from the
 * change's Name and a fresh ChangeId is generated. The object id, the object name (the policy id
 * as text) and the GP container object type are set along with the change type.
 */
using System;
using System.Collections.Generic;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common;
using Ellavan.ADA.GroupPolicy.Workflow;

namespace Ellavan.ADA.GroupPolicy.PolicyConverters
{
    internal class PolicyConverter : IPolicyConverter
    {
        public virtual IEnumerable<GroupPolicyObjectChange> Convert(ADChangeElem change)
        {
            // new Guid throws FormatException when Name or strObjectGuid is not a GUID string.
            GroupPolicyObjectChange change2b = new GroupPolicyObjectChange { PolicyId = new Guid(change.Name) };
            GroupPolicyObjectChange change2 = change2b;
            change2.ChangeId = Guid.NewGuid();
            var objectGuid = new Guid(change.strObjectGuid);
            change2.ActiveDirectoryChange.ObjectId = objectGuid;
            change2.ActiveDirectoryChange.ObjectName = change2.PolicyId.ToString();
            change2.ActiveDirectoryChange.ObjectType = ResourceStrings.GpContainerObjectClass;
            change2.ChangeType = change.ctChangeType;
            return new List<GroupPolicyObjectChange> {change2};
        }
    }
}
