using System;
using System.Runtime.CompilerServices;
using Ellavan.Common.SitLib.AsyncUtil.Paging;
using Ellavan.Common.SitLib.GroupMembers;
using Ellavan.Common.SitLib.Utils;

#nullable disable
namespace Ellavan.SQLA.Sit.Membership;

public class GroupMembersPagedAsyncLookup : IGroupMembersPagedAsyncLookup, IDisposable
{
  private GroupMembersPagedAsyncLookupImpl _lookupImpl;
  private bool _disposed;

  public GroupMembersPagedAsyncLookup(
    string serverName,
    Action<Action> impersonationContextRunner,
    ILog logger)
  {
    this._lookupImpl = new GroupMembersPagedAsyncLookupImpl(serverName, impersonationContextRunner, true, logger);
  }

  public IAsyncResult BeginSearch(
    MemberSearchRequest searchRequest,
    AsyncCallback callback,
    object state)
  {
    return ((PagedAsyncLookupBase<MemberSearchRequest, MemberSearchResult>) this._lookupImpl).BeginSearch(searchRequest, callback, state);
  }

  public MemberSearchResult EndSearch(IAsyncResult asyncResult)
  {
    return ((PagedAsyncLookupBase<MemberSearchRequest, MemberSearchResult>) this._lookupImpl).EndSearch(asyncResult);
  }

  public void Abort(IAsyncResult asyncResult)
  {
    ((PagedAsyncLookupBase<MemberSearchRequest, MemberSearchResult>) this._lookupImpl).Abort(asyncResult);
  }

  protected virtual void Dispose(bool disposing)
  {
    if (this._disposed)
      return;
    if (disposing)
      this._lookupImpl.Dispose();
    this._disposed = true;
  }

  public void Dispose()
  {
    this.Dispose(true);
  }
}
