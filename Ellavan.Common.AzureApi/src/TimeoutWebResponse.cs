/*
 * Wraps an existing WebResponse and forwards headers, content properties, URI, closing and object
 * members to it. The response stream, by contrast, is fetched through a DefaultWebExecutor and
 * returned wrapped in a TimeoutStream that shares that executor. The timing values given to the
 * constructor are exposed as read-only properties and also configure the executor.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.Remoting;
using System.Security.Permissions;
using Ellavan.Common.Services;

// ReSharper disable once CheckNamespace
namespace Ellavan.Common.AzureApi
{
    public class TimeoutWebResponse : WebResponse
    {
        #region Private fileds
        private WebResponse _webResponse;

        private readonly Executor _webExecutor;
        /// <summary>
        /// These initial values are always overwritten by the constructor.
        /// </summary>
        private TimeSpan _operationTimeout = TimeSpan.FromMinutes(30);
        private TimeSpan _retryTimeout = TimeSpan.FromSeconds(10);
        private int _retryCount = 3;
        #endregion
        public TimeoutWebResponse(WebResponse response, TimeSpan retryTimeout, TimeSpan operationTimeout, int retryCount)
        {
            _webResponse = response;
            RetryTimeout = retryTimeout;
            OperationTimeout = operationTimeout;
            RetryCount = retryCount;
            // The argument order differs from this constructor's: the executor takes the operation
            // timeout first, then the retry timeout and the retry count.
            _webExecutor = new DefaultWebExecutor(operationTimeout, retryTimeout, retryCount);

        }

        public TimeSpan OperationTimeout
        {
            get { return _operationTimeout; }
            private set { _operationTimeout = value; }
        }

        public TimeSpan RetryTimeout
        {
            get { return _retryTimeout; }
            private set { _retryTimeout = value; }
        }

        public int RetryCount
        {
            get { return _retryCount; }
            private set { _retryCount = value; }
        }

        #region Overriden methods
        
        public override WebHeaderCollection Headers => _webResponse.Headers;

        /// <summary>
        /// Setting ContentType or ContentLength here changes the wrapped response, since these
        /// members forward to it.
        /// </summary>
        public override string ContentType
        {
            get => _webResponse.ContentType; 
            set => _webResponse.ContentType = value;
        }

        public override long ContentLength
        {
            get => _webResponse.ContentLength; 
            set => _webResponse.ContentLength = value;
        }

        public override object InitializeLifetimeService()
        {
            return _webResponse.InitializeLifetimeService();
        }

        public override ObjRef CreateObjRef(Type requestedType)
        {
            return _webResponse.CreateObjRef(requestedType);
        }

        public override string ToString()
        {
            return _webResponse.ToString();
        }

        public override bool Equals(object obj)
        {
            return _webResponse.Equals(obj);
        }

        public override int GetHashCode()
        {
            return _webResponse.GetHashCode();
        }

        public override void Close()
        {
            _webResponse.Close();
        }

        public override Stream GetResponseStream()
        {
            // Obtaining the stream runs under the executor, so a TimeoutException can surface
            // here, and the returned TimeoutStream is given the same executor with the same
            // limits.
            Stream response = _webExecutor.Execute(_webResponse.GetResponseStream);
            return new TimeoutStream(response, _webExecutor);
        }

        public override bool IsFromCache => _webResponse.IsFromCache;

        public override bool IsMutuallyAuthenticated => _webResponse.IsMutuallyAuthenticated;

        public override Uri ResponseUri => _webResponse.ResponseUri;
        #endregion

    }
}
