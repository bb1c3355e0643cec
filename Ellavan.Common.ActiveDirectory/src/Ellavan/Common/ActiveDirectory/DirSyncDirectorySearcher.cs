/*
 * Runs LDAP subtree searches that carry the DirSync control over one LdapConnection, either
 * asynchronously through the Begin/End pair or synchronously in a paging loop. The root, filter,
 * attributes and options are read from the properties each time a request is built, so they must
 * be set before a search starts. The request control takes its cookie from the caller. The
 * response cookie and the MoreData flag are returned in a DirectorySearchResult so the next call
 * can resume from that point. Returned entries can have ranged attributes filled in through
 * DirectorySearcherHelper.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices.ActiveDirectory;
using System.DirectoryServices.Protocols;
using System.Linq;

namespace Ellavan.Common.ActiveDirectory
{
    /// <summary>
    /// Provides an ability to search for Active Directory changes using a Microsoft extension known as DirSync. 
    /// </summary>
    public class DirSyncDirectorySearcher : IDirectorySearcher
    {
        /// <summary>
        /// Every search request and every range retrieval on returned entries goes through this
        /// connection.
        /// </summary>
        private LdapConnection _connection;

        private string _searchRoot;
        private string _filter;
        private string[] _attributes;
        private DirectorySynchronizationOptions _options;
        /// <summary>
        /// Starts as true, so range retrieval runs unless a caller turns it off.
        /// </summary>
        private bool _attributeRangeRetrieval = true; 

        public DirSyncDirectorySearcher(LdapConnection connection)
        {
            _connection = connection;
        }

        public string SearchRoot
        {
            get { return _searchRoot; }
            set { _searchRoot = value; }
        }
        
        public string Filter
        {
            get { return _filter; }
            set { _filter = value; }
        }

        public string[] Attributes
        {
            get { return _attributes; }
            set { _attributes = value; }
        }

        public DirectorySynchronizationOptions Options
        {
            get { return _options; }
            set { _options = value; }
        }

        /// <summary>
        /// Indicates whether to use range retrieval for attributes or not. 
        /// </summary>
        public bool AttributeRangeRetrieval
        {
            get { return _attributeRangeRetrieval; }
            set { _attributeRangeRetrieval = value; }
        }

        public IAsyncResult BeginSearchDirectory(Cookie cookie, Action<IAsyncResult> callback = null)
        {
            // Uses ActiveDirectorySettings.RequestTimeout as the server-side request timeout.
            return BeginSearchDirectory(cookie, ActiveDirectorySettings.RequestTimeout, callback);
        }

        public IAsyncResult BeginSearchDirectory(Cookie cookie, TimeSpan requestTimeout, Action<IAsyncResult> callback = null)
        {
            var request = CreateSearchRequest(SearchRoot, Filter, Attributes);

            // A null cookie sends no cookie value, so the server reports the current state rather
            // than the changes since an earlier point.
            DirSyncRequestControl ctrl = new DirSyncRequestControl((cookie == null) ? null : cookie.Value, this.Options);

            request.Controls.Add(ctrl);

            // The wrapper lets the callback be null. NoPartialResultSupport means the response is
            // only available once the whole request has completed.
            return _connection.BeginSendRequest(request, requestTimeout, PartialResultProcessing.NoPartialResultSupport, delegate(IAsyncResult asyncResult)
            {
                if (callback != null)
                {
                    callback(asyncResult);
                }
            }, null);
        }

        public DirectorySearchResult EndSearchDirectory(IAsyncResult asyncResult)
        {
            List<SearchResultEntry> entriesList = new List<SearchResultEntry>();

            // This wait uses OperationTimeout, which is separate from the request timeout given to
            // BeginSearchDirectory. If the wait expires, a TimeoutException is thrown before
            // EndSendRequest is called.
            if (!asyncResult.AsyncWaitHandle.WaitOne(ActiveDirectorySettings.OperationTimeout))
            {
                throw new TimeoutException();
            }

            SearchResponse result = (SearchResponse)_connection.EndSendRequest(asyncResult);

            if (result.ResultCode != ResultCode.Success)
            {
                // The LDAP result code is passed to the exception as an int, so callers can tell
                // failures apart.
                throw new ActiveDirectoryOperationException(result.ErrorMessage, (int)result.ResultCode);
            }

            foreach (SearchResultEntry entry in result.Entries)
            {
                // Range retrieval updates each entry in place, so the entries handed back already
                // have their ranged values.
                DoRangeRetrieval(entry);
                entriesList.Add(entry);
            }

            DirSyncResponseControl responseControl = result.Controls.OfType<DirSyncResponseControl>().FirstOrDefault();

            // The returned cookie is the one to pass to the next BeginSearchDirectory call.
            if (responseControl != null)
            {
                //There are change objects
                return new DirectorySearchResult(result.Entries, new Cookie(responseControl.Cookie), responseControl.MoreData);
            }

            // With no DirSync response control, the result has no entries, a null cookie and
            // MoreData set to false.
            return DirectorySearchResult.CreateEmpty();
        }

        /// <summary>
        ///  Synchronously requests the current state of the Active Directory objects.
        /// </summary>
        /// <param name="handler">Action to be performed on change result.</param>
        public void SearchDirectory(Action<DirectorySearchResult> handler)
        {
            SearchDirectory(Cookie.Empty, handler);
        }
        
        /// <summary>
        /// Synchronously searches for Active Directory changes since specified cookie point.
        /// </summary>
        /// <param name="cookie">The cookie that defines the point relative to the current time from which to request changes.</param>
        /// <param name="handler">Action to be performed on change result.</param>
        public void SearchDirectory(Cookie cookie, Action<DirectorySearchResult> handler)
        {
            ArgumentValidation.ValidateNotNull(handler, nameof(handler));

            var request = CreateSearchRequest(SearchRoot, Filter, Attributes.ToArray());
            DirSyncRequestControl ctrl = new DirSyncRequestControl((cookie == null) ? null : cookie.Value, this.Options);
            request.Controls.Add(ctrl);

            bool immediate = false;
            do
            {
                var response = (SearchResponse) LdapRequestHelper.SendRequest(_connection, request);

                if (response.ResultCode != ResultCode.Success)
                {
                    throw new ActiveDirectoryOperationException(response.ErrorMessage, (int)response.ResultCode);
                }

                // robustly find the control in the response
                DirSyncResponseControl responseControl =
                    response.Controls.OfType<DirSyncResponseControl>().FirstOrDefault();
                if (responseControl != null)
                {
                    // Remembers whether the server has more data, which decides whether the loop
                    // runs again.
                    immediate = responseControl.MoreData;
                    ctrl.Cookie = responseControl.Cookie;
                }
                foreach (SearchResultEntry searchResultEntry in response.Entries)
                {
                    DoRangeRetrieval(searchResultEntry);
                }

                // Pages without entries are not passed to the handler. For example, a first page
                // with 1000 entries and MoreData true followed by an empty page with MoreData
                // false calls the handler once, with the first page's cookie.
                if (response.Entries.Count > 0)
                {
                    // The handler receives the cookie already advanced to this page, so it can
                    // persist that cookie as a resume point.
                    handler(new DirectorySearchResult(response.Entries, new Cookie(ctrl.Cookie),
                                                      immediate));
                }
            } while (immediate);
        }

        /// <summary>
        /// Gathers every page into a single result. MoreData is false because the loop only stops
        /// when the server reports no more data.
        /// </summary>
        public DirectorySearchResult SearchDirectory(Cookie cookie)
        {
            List<SearchResultEntry> result = new List<SearchResultEntry>();
            SearchDirectory(cookie, x =>
                {
                    result.AddRange(x.Entries);
                    // Keeps the cookie from the latest page. If the handler never runs, the cookie
                    // the caller passed in is returned unchanged.
                    cookie = x.Cookie;
                });
            return new DirectorySearchResult(result, cookie, false);
        }


        #region Auxilary methods

        private static SearchRequest CreateSearchRequest(string root, string filter, string[] attributes)
        {
            // The scope is always the whole subtree under the root.
            return new SearchRequest(root, filter, SearchScope.Subtree, attributes);
        }

        private void DoRangeRetrieval(SearchResultEntry entry)
        {
            // When AttributeRangeRetrieval is false, entries keep only the attribute values
            // returned in the first response.
            if(AttributeRangeRetrieval) 
                DirectorySearcherHelper.DoRangeRetrieval(_connection, entry);
        }

        #endregion
    }
}
