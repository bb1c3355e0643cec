// Written from its subclasses (GraphApiConnection, MsGraphApiConnection) and the interface it
// serves: the requests of a Graph connection over an ICloudConnection, addressed by CreateUrl.
using System;
using System.Collections.Generic;
using System.Net;

namespace Ellavan.O365.Spa.AzureApi.GraphApi
{
    public abstract class GraphApiConnectionBase : IGraphApiConnection
    {
        /// <summary>Azure AD Graph address of a tenant's resource: {0} the tenant, {1} the path.</summary>
        protected const string QpAPIBase = "https://graph.windows.net/{0}/{1}";
        /// <summary>An absolute address carries no tenant of its own.</summary>
        protected const string QsTenantlessUriPrefix = "https://";
        protected const string QsAPIVersion = "api-version=";
        protected const string QpAPIVersion = "&api-version=";
        protected const string QpAPIVersionFormat = "api-version={0}";
        protected const string QsSomeParameter = "?";
        protected const string QpParameterSeparator = "&";

        private readonly ICloudConnection cloudConnection;

        protected GraphApiConnectionBase(ICloudConnection cloudConnection)
        {
            this.cloudConnection = cloudConnection ?? throw new ArgumentNullException(nameof(cloudConnection));
        }

        public ICloudConnection CloudConnection => cloudConnection;

        protected abstract string CreateUrl(string resourcePath, string queryParameters);

        public abstract WebResponse GetByUri(string uri, IDictionary<string, string> addHeaders, CancellationToken ct);

        public abstract IAsyncResult BeginGetByUri(string uri, IDictionary<string, string> addHeaders, AsyncCallback cb, object state);

        public abstract IAsyncResult BeginPostByUri(string uri, IDictionary<string, string> addHeaders, byte[] body, AsyncCallback cb, object state);

        public abstract IAsyncResult BeginDeleteByUri(string uri, IDictionary<string, string> addHeaders, AsyncCallback cb, object state);

        public abstract IAsyncResult BeginPatchByUri(string uri, IDictionary<string, string> addHeaders, byte[] body, AsyncCallback cb, object state);

        public WebResponse Get(string resourcePath, CancellationToken ct)
        {
            return Get(resourcePath, null, null, ct);
        }

        public WebResponse Get(string resourcePath, IDictionary<string, string> addHeaders, CancellationToken ct)
        {
            return Get(resourcePath, null, addHeaders, ct);
        }

        public WebResponse Get(string resourcePath, string queryParameters, IDictionary<string, string> addHeaders, CancellationToken ct)
        {
            return GetByUri(CreateUrl(resourcePath, queryParameters), addHeaders, ct);
        }

        public IAsyncResult BeginGet(string resourcePath, AsyncCallback cb, object state)
        {
            return BeginGet(resourcePath, null, null, cb, state);
        }

        public IAsyncResult BeginGet(string uri, string queryParameters, IDictionary<string, string> addHeaders, AsyncCallback cb, object state)
        {
            return BeginGetByUri(CreateUrl(uri, queryParameters), addHeaders, cb, state);
        }

        public WebResponse EndGet(IAsyncResult iar)
        {
            return cloudConnection.End(iar);
        }

        public WebResponse GetByUri(string uri, CancellationToken ct)
        {
            return GetByUri(uri, null, ct);
        }

        public IAsyncResult BeginGetByUri(string uri, AsyncCallback cb, object state)
        {
            return BeginGetByUri(uri, null, cb, state);
        }

        public WebResponse EndGetByUri(IAsyncResult iar)
        {
            return cloudConnection.End(iar);
        }

        public void Abort(IAsyncResult iar)
        {
            cloudConnection.Abort(iar);
        }
    }
}
