/*
 * Walks a group's membership tree depth first, calling the action on every member in order and
 * recursing into nested groups.
 */
using System;
using System.Collections.Generic;
using Ellavan.ADA.ActiveDirectory.Services;

namespace Ellavan.ADA.Common.MembershipTracking
{
    public class GroupVisitor
    {
        public void Visit(Group group, Action<SecurityPrincipal> action)
        {
            var visited = new HashSet<Guid>();
            Visit(group, action, visited);
        }

        private static void Visit(Group group, Action<SecurityPrincipal> action, ICollection<Guid> visited)
        {
            // Marking before the loop stops recursion back into this group; a group reached twice
            // is recursed once, but the action runs for each occurrence.
            visited.Add(group.Guid);
            foreach (SecurityPrincipal member in group.Members)
            {
                action(member);
                var nestedGroup = member as Group;
                if (nestedGroup != null && !visited.Contains(nestedGroup.Guid))
                {
                    Visit(nestedGroup, action, visited);
                }
            }
        }
    }
}
