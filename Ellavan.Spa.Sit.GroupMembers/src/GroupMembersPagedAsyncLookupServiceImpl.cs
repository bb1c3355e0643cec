/*
 * Bridges the audit service's search contract to the SitLib GroupMembersPagedAsyncLookupImpl.
 * BeginSearch converts each request to the library's MemberSearchRequest through RequestAdaper,
 * and EndSearch converts the library's result back the same way. Abort passes the IAsyncResult
 * through unchanged. The caller's logger is wrapped by AdapterFactory before the library receives
 * it, and disposing this object disposes the library lookup.
 */
using System;
using Common.Logging;
using Ellavan.Common.SitLib.AsyncUtil.Paging;
using Ellavan.Common.SitLib.GroupMembers;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common.Sit.GroupMembers;
using MemberSearchRequest = Ellavan.SharePoint.Audit.Services.Interfaces.MemberSearchRequest;
using MemberSearchResult = Ellavan.SharePoint.Audit.Services.Interfaces.MemberSearchResult;

namespace Ellavan.Spa.Sit.GroupMembers
{
    public class GroupMembersPagedAsyncLookupServiceImpl : IDisposable
    {
        private GroupMembersPagedAsyncLookupImpl service;

        /// <summary>
        /// Builds the library lookup without a server name, unlike the other constructor.
        /// </summary>
        public GroupMembersPagedAsyncLookupServiceImpl(Action<Action> impersonationContextRunner, ILog logger)
        {
            service = new GroupMembersPagedAsyncLookupImpl(impersonationContextRunner, AdapterFactory.Create(logger));
        }

        public GroupMembersPagedAsyncLookupServiceImpl(string serverName, Action<Action> impersonationContextRunner,
            ILog logger)
        {
            service = new GroupMembersPagedAsyncLookupImpl(serverName, impersonationContextRunner,
                AdapterFactory.Create(logger));
        }

        public IAsyncResult BeginSearch(MemberSearchRequest searchRequest, AsyncCallback callback, object asyncState)
        {
            // Only the request is converted; callback and state go through untouched, so the
            // library's IAsyncResult is what EndSearch and Abort must later receive.
            return service.BeginSearch(RequestAdaper.Adapt(searchRequest), callback, asyncState);
        }

        public MemberSearchResult EndSearch(IAsyncResult asyncResult)
        {
            return RequestAdaper.Adapt(service.EndSearch(asyncResult));
        }

        public void Abort(IAsyncResult asyncResult)
        {
            service.Abort(asyncResult);
        }

        #region IDisposable Support

        private bool disposedValue;

        protected virtual void Dispose(bool disposing)
        {
            // Guards against disposing the library lookup twice.
            if (disposedValue) return;

            if (disposing)
            {
                service.Dispose();
            }

            disposedValue = true;
        }

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion
    }
}
