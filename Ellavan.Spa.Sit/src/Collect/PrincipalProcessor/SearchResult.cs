/*
 * Pairs a pending asynchronous call's IAsyncResult with the RequestInfo that started it, so that
 * when the call completes, the originating request, its principal and its attempt count can be
 * recovered.
 */
using System;

using Ellavan.SharePoint.Audit.Services.Interfaces;

namespace Ellavan.Spa.Sit.Collect.PrincipalProcessor
{
    internal class SearchResult
    {
        private RequestInfo _requestInfo;
        private IAsyncResult _async;

        /// <summary>
        /// Both values are stored as given, with no null check.
        /// </summary>
        public SearchResult(IAsyncResult asyncResult, RequestInfo requestInfo)
        {
            _async = asyncResult;
            RequestInfo = requestInfo;
        }

        public RequestInfo RequestInfo
        {
            get
            {
                return _requestInfo;
            }
            set
            {
                _requestInfo = value;
            }
        }
        public IAsyncResult AsyncResult
        {
            get
            {
                return _async;
            }
            set
            {
                _async = value;
            }
        }
    }
}
