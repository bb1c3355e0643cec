// Written from their callers (IGroupMembersPagedAsyncLookup, MemberSearchLookup, 126's
// PrincipalProcessor): one page request of a group's or role's members or owners, and its result.
// The SharePoint on-premises twins stand in 066 (over 066's own PrincipalInfo). Both files that use
// them import Ellavan.O365.Spa.Sit.GroupMembership; the MessageModel namespace one of them also imports
// holds nothing else (declared empty in Namespaces.cs).
using System.Collections.Generic;

namespace Ellavan.O365.Spa.Sit.GroupMembership
{
    public class MemberSearchRequest
    {
        public MemberSearchRequest(PrincipalInfo pi, AssociatedPrincipalType associatedPrincipals, int pageSize, byte[] conMark)
        {
            Principal = pi;
            AssociatedPrincipals = associatedPrincipals;
            PageSize = pageSize;
            ContinuationMark = conMark;
        }

        public PrincipalInfo Principal { get; private set; }

        public AssociatedPrincipalType AssociatedPrincipals { get; private set; }

        public int PageSize { get; set; }

        public byte[] ContinuationMark { get; set; }
    }

    public class MemberSearchResult
    {
        public MemberSearchResult(PrincipalInfo pi, ICollection<PrincipalInfo> members, byte[] serializedContinuationMark)
        {
            RequestedPrincipal = pi;
            Members = members;
            ContinuationMark = serializedContinuationMark;
        }

        public PrincipalInfo RequestedPrincipal { get; private set; }

        public ICollection<PrincipalInfo> Members { get; private set; }

        /// <summary>Null once the last page is returned.</summary>
        public byte[] ContinuationMark { get; private set; }
    }
}
