/*
 * Exposes paged, asynchronous group-member searches through the Begin/End pattern by handing every
 * call to a GroupMembersPagedAsyncLookupServiceImpl built for one server name. Callers start a
 * search with BeginSearch, then pass the returned IAsyncResult to EndSearch to collect the page or
 * to Abort to cancel it. Disposing this object releases the wrapped service.
 */
using System;
using Common.Logging;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using MemberSearchRequest = Ellavan.SharePoint.Audit.Services.Interfaces.MemberSearchRequest;
using MemberSearchResult = Ellavan.SharePoint.Audit.Services.Interfaces.MemberSearchResult;

namespace Ellavan.Spa.Sit.GroupMembers
{
    public class GroupMembersPagedAsyncLookup : IGroupMembersPagedAsyncLookup
    {
        /// <summary>
        /// One logger is shared by all instances and handed to each wrapped service.
        /// </summary>
        private static readonly ILog logger = LogManager.GetCurrentClassLogger();

        private GroupMembersPagedAsyncLookupServiceImpl service;

        /// <summary>
        /// The default runner just invokes the action it is given, so the work runs with no extra
        /// context around it.
        /// </summary>
        public GroupMembersPagedAsyncLookup(string serverName) : this(serverName, a => { a(); })
        {
        }

        public GroupMembersPagedAsyncLookup(string serverName, Action<Action> impersonationContextRunner)
        {
            service = new GroupMembersPagedAsyncLookupServiceImpl(serverName, impersonationContextRunner, logger);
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
            // Repeated Dispose calls return here, so the wrapped service is disposed only once.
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
