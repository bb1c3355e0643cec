/*
 * Wraps a WebRequest so that synchronous request-stream and response retrieval run under a time
 * limit taken from Timeout, inside a retry policy whose exception handler sleeps for RetryTimeout.
 * Most properties and the asynchronous Begin methods forward to the inner request unchanged, while
 * the End methods apply only the time limit. Each response is wrapped in TimeoutWebResponse with
 * the same pause, limit and retry count, so later work on the response uses these settings.
 * RetryTimeout, RetryCount and Timeout are read at call time, so set them before calling
 * GetRequestStream or GetResponse.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Net;
using System.Net.Cache;
using System.Runtime.Remoting;
using System.Security.Cryptography.X509Certificates;
using Ellavan.Common.Services;

namespace Ellavan.Common.AzureApi
{
    public class TimeoutWebRequest : WebRequest
    {
        /// <summary>
        /// The inner request, which holds all of the standard settings exposed by the overrides
        /// below.
        /// </summary>
        private readonly WebRequest _request;
        /// <summary>
        /// Defaults to a 10-second pause, which the throttling handlers sleep for when they are
        /// invoked.
        /// </summary>
        private TimeSpan _retryTimeout = TimeSpan.FromSeconds(10);
        /// <summary>
        /// Defaults to 3. It is passed both to the retry policy and to each TimeoutWebResponse.
        /// </summary>
        private int _retryCount = 3;

        [SuppressMessage("Ellavan.Maintainability", "ConstructorComplexity:ConstructorCodeIsTooLong", Justification = "It is fine.")]
        public TimeoutWebRequest(WebRequest request)
        {
            _request = request;
        }

        public TimeSpan RetryTimeout
        {
            get { return _retryTimeout; }
            set { _retryTimeout = value; }
        }

        public int RetryCount
        {
            get { return _retryCount; }
            set { _retryCount = value; }
        }

        public override string ContentType
        {
            get { return _request.ContentType; }
            set { _request.ContentType = value; }
        }

        public override void Abort()
        {
            _request.Abort();
        }

        public override IAsyncResult BeginGetRequestStream(AsyncCallback callback, object state)
        {
            return _request.BeginGetRequestStream(callback, state);
        }

        public override IAsyncResult BeginGetResponse(AsyncCallback callback, object state)
        {
            return _request.BeginGetResponse(callback, state);
        }

        public override RequestCachePolicy CachePolicy
        {
            get { return _request.CachePolicy; }
            set { _request.CachePolicy = value; }
        }

        public override string ConnectionGroupName
        {
            get { return _request.ConnectionGroupName; }
            set { _request.ConnectionGroupName = value; }
        }

        public override long ContentLength
        {
            get { return _request.ContentLength; }
            set { _request.ContentLength = value; }
        }

        public override ObjRef CreateObjRef(Type requestedType)
        {
            return _request.CreateObjRef(requestedType);
        }

        public override ICredentials Credentials
        {
            get { return _request.Credentials; }
            set { _request.Credentials = value; }
        }

        public override Stream EndGetRequestStream(IAsyncResult asyncResult)
        {
            // Timeout is in milliseconds and is converted here, so a Timeout of 30000 becomes a
            // 30-second limit. This path has no retry step.
            return TimeoutExecutionPolicy.Execute(_request.EndGetRequestStream, asyncResult, TimeSpan.FromMilliseconds(Timeout));
        }

        public override WebResponse EndGetResponse(IAsyncResult asyncResult)
        {
            // The response returned by the inner End call is wrapped so that it carries the same
            // pause, limit and retry count as GetResponse uses.
            return new TimeoutWebResponse(TimeoutExecutionPolicy.Execute(_request.EndGetResponse, asyncResult, TimeSpan.FromMilliseconds(Timeout)), RetryTimeout, TimeSpan.FromMilliseconds(Timeout), RetryCount);
        }

        public override bool Equals(object obj)
        {
            return _request.Equals(obj);
        }

        public override int GetHashCode()
        {
            return _request.GetHashCode();
        }

        public override Stream GetRequestStream()
        {
            // A new handler is created for each call. Its callback ignores the exception and
            // blocks the calling thread for RetryTimeout, which is read when the callback runs.
            var throttlingRetryHandler = new AzureThrottlingRetryHandler(
                exception => { System.Threading.Thread.Sleep(RetryTimeout); });
            // The retry call is nested inside the timeout call, so the single Timeout limit is
            // applied to the whole retry sequence, including any RetryTimeout sleeps, rather than
            // to each attempt. Each exception goes to the throttling handler.
            return TimeoutExecutionPolicy.Execute(() => RetryExecutionPolicy.Execute(() => _request.GetRequestStream(), RetryCount,
                exception => throttlingRetryHandler.HandleException(exception)), TimeSpan.FromMilliseconds(Timeout));
        }

        public override WebResponse GetResponse()
        {
            var throttlingRetryHandler = new AzureThrottlingRetryHandler(
                exception => { System.Threading.Thread.Sleep(RetryTimeout); });
            // Uses the same nesting of retry inside timeout as GetRequestStream, and then wraps
            // the result in TimeoutWebResponse with the current RetryTimeout, Timeout and
            // RetryCount.
            return new TimeoutWebResponse(TimeoutExecutionPolicy.Execute(() => RetryExecutionPolicy.Execute(() => _request.GetResponse(), RetryCount,
                exception => throttlingRetryHandler.HandleException(exception)), TimeSpan.FromMilliseconds(Timeout)), RetryTimeout, TimeSpan.FromMilliseconds(Timeout), RetryCount);
        }

        public override WebHeaderCollection Headers
        {
            get { return _request.Headers; }
            set { _request.Headers = value; }
        }

        public override object InitializeLifetimeService()
        {
            return _request.InitializeLifetimeService();
        }

        public override string Method
        {
            get { return _request.Method; }
            set { _request.Method = value; }
        }

        public override bool PreAuthenticate
        {
            get { return _request.PreAuthenticate; }
            set { _request.PreAuthenticate = value; }
        }

        public override IWebProxy Proxy
        {
            get { return _request.Proxy; }
            set { _request.Proxy = value; }
        }

        public override Uri RequestUri
        {
            get { return _request.RequestUri; }
        }

        /// <summary>
        /// Stored on the inner request in milliseconds. It is read again by each Get and End call
        /// above to build its time limit.
        /// </summary>
        public override int Timeout
        {
            get { return _request.Timeout; }
            set { _request.Timeout = value; }
        }

        public override string ToString()
        {
            return _request.ToString();
        }

        public override bool UseDefaultCredentials
        {
            get { return _request.UseDefaultCredentials; }
            set { _request.UseDefaultCredentials = value; }
        }
    }
}
