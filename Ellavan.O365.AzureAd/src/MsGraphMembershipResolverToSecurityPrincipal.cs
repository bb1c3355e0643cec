/*
 * Expands a group's membership into SecurityPrincipal objects. MembershipTraversal gets GetMembers
 * as the callback that fetches one group's direct members. That callback sends the group's Guid
 * string to the injected resolver and turns the returned JSON into principals with the injected
 * parser. Dispose releases the traversal.
 */
using System;
using Ellavan.ADA.ActiveDirectory.Services;
using Ellavan.Common.AzureApi.JSON;
using Ellavan.Common.MicrosoftGraph;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.O365.AzureAd
{
    public class MsGraphMembershipResolverToSecurityPrincipal : IDisposable
    {
        private readonly MembershipTraversal _membershipTraversal;
        private readonly Func<string, JsonNode> _directMembershipResolver;
        private readonly ICollectionParser<SecurityPrincipal> _collectionParser;

        public MsGraphMembershipResolverToSecurityPrincipal(
            Func<string, JsonNode> directMembershipResolver,
            ICollectionParser<SecurityPrincipal> collectionParser)
        {
            _directMembershipResolver = directMembershipResolver;
            _collectionParser = collectionParser;
            _membershipTraversal = new MembershipTraversal();
        }

        public void Resolve(Group group)
        {
            _membershipTraversal.Traverse(group, GetMembers);
        }

        private ICollection<SecurityPrincipal> GetMembers(Group g)
        {
            // The group's Guid in the default Guid.ToString format is the key passed to the
            // resolver.
            var resultNode = _directMembershipResolver(g.Guid.ToString());
            // ToList parses the whole node now, so the traversal gets a filled collection and not
            // a deferred sequence.
            return _collectionParser.Parse(resultNode).ToList();
        }

        public void Dispose()
        {
            _membershipTraversal?.Dispose();
        }
    }
}
