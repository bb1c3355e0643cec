using System;
using System.Net;
using System.Collections.Generic;

namespace Ellavan.O365.Spa.AzureApi.GraphApi
{
    /// <summary>
    /// See https://developer.microsoft.com/en-us/graph
    ///2018-Nov - MS Graph Azure AD Auth Endpoint - https://login.microsoftonline.com
    /// </summary>
    public interface IGraphApiConnection
    {
        /// <summary>
        /// Gets data from Graph Api
        /// </summary>         
        WebResponse Get(string resourcePath, CancellationToken ct);
     
        /// <summary>
        /// addHeaders carries extra request headers for this call only.
        /// </summary>
        WebResponse Get(string resourcePath, IDictionary<string, string> addHeaders, CancellationToken ct);
      
        IAsyncResult BeginGet(string resourcePath, AsyncCallback cb, object state);

        /// <summary>
        /// Gets data from Graph Api using query parameters
        /// </summary>
        /// <param name="resourcePath">Resource path together with version</param>
        /// <param name="queryParameters">String with query parameters</param>        
        WebResponse Get(string resourcePath, string queryParameters, IDictionary<string, string> addHeaders, CancellationToken ct);
  
        /// <summary>
        /// The first argument is named uri here but resourcePath in the matching synchronous
        /// overload.
        /// </summary>
        IAsyncResult BeginGet(string uri, string queryParameters, IDictionary<string, string> addHeaders, AsyncCallback cb, object state);

        /// <summary>
        /// Ends both BeginGet overloads; calls started by BeginGetByUri end with EndGetByUri
        /// instead.
        /// </summary>
        WebResponse EndGet(IAsyncResult iar);
       


        /// <summary>
        /// Gets data from Graph Api using Uri provided by its response ('next link' or 'delta link')
        /// </summary>
        /// <param name="uri">Uri may be just a relative path with query parameter</param> 
        WebResponse GetByUri(string uri, CancellationToken ct);
     
        /// <summary>
        /// next and delta links come back from the service already carrying their query, so no
        /// separate queryParameters argument is taken.
        /// </summary>
        IAsyncResult BeginGetByUri(string uri, AsyncCallback cb, object state);
     
        WebResponse GetByUri(string uri, IDictionary<string, string> addHeaders, CancellationToken ct);
     
        IAsyncResult BeginGetByUri(string uri, IDictionary<string, string> addHeaders, AsyncCallback cb, object state);
     
        WebResponse EndGetByUri(IAsyncResult iar);        
        
        /// <summary>
        /// Takes an IAsyncResult returned by any Begin method on this interface.
        /// </summary>
        void Abort(IAsyncResult iar);
    }

    /// <summary>
    /// Explicit values keep the numbers stable if members are reordered or added.
    /// </summary>
    public enum MsGraphApiVersion
    {
        Version1dot0 = 0,
        VersionBeta = 1
    }
}
