/*
 * Implements the lookup contract by forwarding every call unchanged to an
 * IGroupMembersPagedAsyncLookupService supplied by the caller, with no conversion of requests or
 * results. This object takes ownership of that service and disposes it when it implements
 * IDisposable.
 */
using System;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using GroupMember = Ellavan.SharePoint.Audit.Services.Interfaces.PrincipalInfo;
using MemberSearchRequest = Ellavan.SharePoint.Audit.Services.Interfaces.MemberSearchRequest;
using MemberSearchResult = Ellavan.SharePoint.Audit.Services.Interfaces.MemberSearchResult;

namespace Ellavan.Spa.Sit.GroupMembers
{
    public class GroupMembersPagedAsyncLookupSpSide : IGroupMembersPagedAsyncLookup
    {
        private IGroupMembersPagedAsyncLookupService service;

        /// <summary>
        /// The service is kept for the lifetime of this object and is disposed by it, so the caller
        /// should not dispose it separately.
        /// </summary>
        public GroupMembersPagedAsyncLookupSpSide(IGroupMembersPagedAsyncLookupService service)
        {
            this.service = service;
        }

        #region IGroupMembersPagedAsyncLookup Members

        public IAsyncResult BeginSearch(MemberSearchRequest searchRequest, AsyncCallback callback, object state)
        {
            return service.BeginSearch(searchRequest, callback, state);
        }

        public MemberSearchResult EndSearch(IAsyncResult asyncResult)
        {
            return service.EndSearch(asyncResult);
        }

        public void Abort(IAsyncResult asyncResult)
        {
            service.Abort(asyncResult);
        }
        #endregion

        #region IDisposable Support

        private bool disposedValue;

        protected virtual void Dispose(bool disposing)
        {
            if (disposedValue) return;
            
            if (disposing)
            {
                // A service that does not implement IDisposable is left alone, but this object is
                // still marked disposed.
                if (service is IDisposable)
                {
                    (service as IDisposable).Dispose();
                }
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
