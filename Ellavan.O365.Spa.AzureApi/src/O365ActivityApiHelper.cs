/*
 * Declares two contracts. ICloudConnection is a tenant-bound HTTP client with a blocking Get and
 * Begin/End pairs for GET, POST, PATCH and DELETE. IErrorHandler decides, after a failure, whether
 * to retry and how long to wait.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Net;
using Ellavan.Utils;
using Microsoft.Win32;

namespace Ellavan.O365.Spa.AzureApi
{
    public interface ICloudConnection
    {
        /// <summary>
        /// HTTP Header "Content-Type"
        /// </summary>
        string ContentType { get; set; }

        /// <summary>
        /// Tenant name
        /// </summary>
        string Tenant { get; }

        /// <summary>
        /// Client Id issued by Azure AD
        /// </summary>
        string ClientId { get; }

        /// <summary>
        /// Request resource metadata by URL
        /// </summary>        
        WebResponse Get(string url, IDictionary<string, string> addHeaders, CancellationToken ct);
       
        IAsyncResult BeginGet(string url, IDictionary<string, string> addHeaders, AsyncCallback callback, object state);
       
        IAsyncResult BeginPost(string url, IDictionary<string, string> addHeaders, byte[] body, AsyncCallback callback, object state);
       
        IAsyncResult BeginPatch(string url, IDictionary<string, string> addHeaders, byte[] body, AsyncCallback callback, object state);
           
        IAsyncResult BeginDelete(string url, IDictionary<string, string> addHeaders, AsyncCallback callback, object state);    
       
        /// <summary>
        /// One End completes a call from any Begin method, whatever its verb; pass it the
        /// IAsyncResult that the Begin call returned.
        /// </summary>
        WebResponse End(IAsyncResult iar);
        /// <summary>
        /// Abort takes the same IAsyncResult, so it can only cancel a call that has already begun.
        /// </summary>
        void Abort(IAsyncResult iar);
    }

    public interface IErrorHandler
    {
        /// <summary>
        /// The bool result and the out delay come back together, and C# requires every return path
        /// to assign delay, even when no retry follows.
        /// </summary>
        bool CheckError(Exception ex, out TimeSpan delay);

        void Reset();
    }
}
