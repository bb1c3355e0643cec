/*
 * Walks a group tree depth first, calling the action for the root with an empty path. It then
 * calls the action for each member, in reverse list order, with the groups from the root to that
 * member's parent. The visited set is copied per level, so it holds only the current chain: a
 * group in two branches is expanded in both, but a group containing an ancestor is not re-entered.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.ADA.ActiveDirectory.Services.Principal
{
    public class PrincipalVisitor
    {
        public static void Visit(Group group, Action<SecurityPrincipal, IEnumerable<Group>> action)
        {
            var ret = new HashSet<Guid>();
            var stack = new List<Group>();

            action(group, stack);

            Visit(group, action, ret, stack);
        }

        static void Visit(Group group,Action<SecurityPrincipal,IEnumerable<Group>> action,ICollection<Guid> visited, IEnumerable<Group> path)
        {
            var visitedHere = new HashSet<Guid>(visited)
            {
                group.Guid
            };

            visitedHere.Add(group.Guid);

            var stack1 = new List<Group>(path)
            {
                group
            };

            var stack = stack1;

            for (var i = group.Members.Count - 1; i >= 0; i--)
            {
                var m = group.Members[i];

                action(m, stack);

                if (m is Group && !visitedHere.Contains(m.Guid))
                {
                    Visit(m as Group, action, visitedHere, stack);
                }
            }
        }
    }
}
