/*
 * Walks an NsGroup tree depth-first. Each parent-child group edge is reported to actionOnGroup,
 * with a null parent for the root, and each direct member is reported to actionOnMember, members
 * before child groups. A set of ancestor GUIDs, copied per level, stops descent into loops.
 */
using System;
using System.Collections.Generic;
using Ellavan.Common.Services;
using Ellavan.O365.AzureAd.Snapshot;

namespace Ellavan.O365.AzureAd.StateInTime
{
    public class NestedSetsGroupVisitor
    {
        public void Visit(NsGroup group, Action<NsGroup, NsGroup> actionOnGroup, Action<NsGroup, BasicMember> actionOnMember)
        {
            HashSet<Guid> processed = new HashSet<Guid>();

            actionOnGroup(null, group);

            VisitGroup(group, actionOnGroup, actionOnMember, processed);
        }

        private static void VisitGroup(NsGroup group, Action<NsGroup, NsGroup> actionOnGroup, Action<NsGroup, BasicMember> actionOnMember, ICollection<Guid> processed)
        {
            foreach (var m in group.ChildMembers)
            {
                actionOnMember(group, m);
            }

            HashSet<Guid> set = new HashSet<Guid>(processed);
            set.Add(group.ObjectGuid);

            foreach (var childGroup in group.ChildGroups)
            {
                // The edge is reported even when the child closes a loop; only the descent is
                // skipped and traced.
                actionOnGroup(group, childGroup);
                if (!set.Contains(childGroup.ObjectGuid))
                {
                    VisitGroup(childGroup, actionOnGroup, actionOnMember, set);
                }
                else
                {
                    TraceHelper.TraceDebug($"Parent group loop detected: {childGroup.ObjectGuid}");
                }
            }
        }
    }
}
