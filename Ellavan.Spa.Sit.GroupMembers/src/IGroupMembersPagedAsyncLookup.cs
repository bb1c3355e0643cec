/*
 * Defines the Begin/End member-search contract with Abort for cancellation, and IDisposable so
 * implementations can release their lookup.
 */
using System;
using Ellavan.SharePoint.Audit.Services.Interfaces;

namespace Ellavan.Spa.Sit.GroupMembers
{
    public interface IGroupMembersPagedAsyncLookup : IDisposable
    {
        IAsyncResult BeginSearch(MemberSearchRequest searchRequest, AsyncCallback callback, object state);
        MemberSearchResult EndSearch(IAsyncResult asyncResult);

        void Abort(IAsyncResult asyncResult);
    }
}
