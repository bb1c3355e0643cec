/*
 * Combines several membership resolvers. A group is supported if any of them supports it, and it
 * is resolved by the first resolver in list order that reports support.
 */
namespace Ellavan.ADA.ActiveDirectory.Services.Membership
{
    using System.Collections.Generic;
    using System.Linq;

    public class CompositeMembershipResolver : IMembershipResolver
    {
        private readonly IEnumerable<IMembershipResolver> _resolvers;

        public CompositeMembershipResolver(IEnumerable<IMembershipResolver> resolvers)
        {
            if (resolvers != null)
            {
                // The sequence is copied, so later changes to the caller's collection have no
                // effect; null gives an empty resolver list.
                _resolvers = new List<IMembershipResolver>(resolvers);
            }
            else
            {
                _resolvers = new List<IMembershipResolver>();
            }
        }

        public bool CheckGroup(Group group)
        {
            return _resolvers.Any(x => x.CheckGroup(group));
        }

        public IEnumerable<SecurityPrincipal> Resolve(Group group)
        {
            foreach (var resolver in _resolvers)
            {
                if (resolver.CheckGroup(group))
                {
                    var response = resolver.Resolve(group);
                    return response;
                }
            }

            // No matching resolver, or no resolvers at all, yields an empty list.
            return new List<SecurityPrincipal>();
        }
    } // end of Ellavan.ADA.ActiveDirectory.Services.Membership
}
