using System;
using Ellavan.Common.SitLib.GroupMembers;

namespace Ellavan.SQLA.Sit.Membership
{
    /// <summary>
    /// Paged member lookup in the Begin/End pattern, with Abort to cancel a pending search
    /// (GroupMembersPagedAsyncLookup over the SitLib lookup).
    /// </summary>
    public interface IGroupMembersPagedAsyncLookup : IDisposable
    {
        IAsyncResult BeginSearch(MemberSearchRequest searchRequest, AsyncCallback callback, object state);

        MemberSearchResult EndSearch(IAsyncResult asyncResult);

        void Abort(IAsyncResult asyncResult);
    }
}
