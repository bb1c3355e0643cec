/*
 * Sends Graph API requests through an injected authenticated client, and leaves URL building to
 * derived classes through CreateUrl. Two families of methods share that path. The overloads that
 * take a resource path call the client and hand back its WebResponse, so any exception reaches the
 * caller. The MsGraphRequest overloads turn the request headers into a dictionary, call the
 * client, convert the reply with WebResponseConverter, and return any exception from the call or
 * the conversion inside an MsGraphResponse. Both GetByUri methods skip CreateUrl and use the given
 * string as the whole address. GraphApiVersionHelper sorts GraphApiVersion values into Azure AD
 * Graph and Microsoft Graph groups.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Ellavan.Common.AzureApi.Converters;
using Ellavan.Common.AzureApi.MsGraph;

namespace Ellavan.Common.AzureApi.Common
{
    public abstract class GraphApiConnectionBase : IGraphApiConnection
    {
        /// <summary>
        /// Set once in the constructor and never null after it, so no request method checks it.
        /// </summary>
        private readonly IAuthenticatedClient _cloudConnection;

        public IAuthenticatedClient CloudConnection => _cloudConnection;

        /// <summary>
        /// Builds the full request address from a resource path and query string. The query string
        /// is null when callers leave it out, and the resource path may be null when a request's
        /// path is null.
        /// </summary>
        protected abstract string CreateUrl(string resourcePath, string queryParameters);

        public abstract GraphApiVersion GraphApiVersion { get; set; }

        protected GraphApiConnectionBase(IAuthenticatedClient authenticatedClient)
        {
            // A null client is rejected here rather than failing later on the first request.
            if (authenticatedClient == null)
            {
                throw new NullReferenceException();
            }

            _cloudConnection = authenticatedClient;
        }


        public virtual WebResponse Get(
            string resourcePath, 
            string queryParameters = null, 
            Dictionary<string, string> addHeaders = null)
        {
            // Exceptions thrown by the client are not caught here.
            string uri = CreateUrl(resourcePath, queryParameters);
            return CloudConnection.Get(uri, addHeaders);
        }

        /// <summary>
        /// This method does not make resolvement of uri. It just runs Get against uri
        /// </summary>
        public virtual WebResponse GetByUri(
            string uri, 
            Dictionary<string, string> addHeaders = null)
        {
            // The address is used exactly as given; no base URL or query string is added.
            if (string.IsNullOrEmpty(uri))
            {
                throw new ArgumentException("URI cannot be null or empty.", uri);
            }

            return CloudConnection.Get(uri, addHeaders);
        }

        public virtual WebResponse Post(
            string resourcePath,
            byte[] body,
            string queryParameters = null,
            Dictionary<string, string> addHeaders = null)
        {
            string uri = CreateUrl(resourcePath, queryParameters);
            return CloudConnection.Post(uri, body, addHeaders);
        }

        /// <summary>
        /// This string-body overload is not virtual, so derived classes cannot override it, unlike
        /// the byte-array overload.
        /// </summary>
        public WebResponse Post(
            string resourcePath,
            string body,
            string queryParameters = null,
            Dictionary<string, string> addHeaders = null)
        {
            string uri = CreateUrl(resourcePath, queryParameters);
            return CloudConnection.Post(uri, body, addHeaders);
        }

        public virtual WebResponse Patch(
            string resourcePath, 
            byte[] body, 
            string queryParameters = null, 
            Dictionary<string, string> addHeaders = null)
        {
            string uri = CreateUrl(resourcePath, queryParameters);
            return CloudConnection.Patch(uri, body, addHeaders);
        }

        public virtual WebResponse Patch(
            string resourcePath, 
            string body, 
            string queryParameters = null, 
            Dictionary<string, string> addHeaders = null)
        {
            string uri = CreateUrl(resourcePath, queryParameters);
            return CloudConnection.Patch(uri, body, addHeaders);
        }

        /// <summary>
        /// Same path as the other Patch overloads, with the body read from a stream.
        /// </summary>
        public virtual WebResponse Patch(
            string resourcePath, 
            Stream body, 
            string queryParameters = null,
            Dictionary<string, string> addHeaders = null)
        {
            string uri = CreateUrl(resourcePath, queryParameters);
            return CloudConnection.Patch(uri, body, addHeaders);
        }

        public virtual WebResponse Delete(
            string resourcePath,
            string queryParameters = null,
            Dictionary<string, string> addHeaders = null)
        {
            string uri = CreateUrl(resourcePath, queryParameters);
            return CloudConnection.Delete(uri, addHeaders);
        }



        public virtual MsGraphResponse Get(MsGraphRequest request)
        {
            var uri = CreateUrl(request.ResourcePath, request.QueryParameters);
            // A null Headers collection gives a null dictionary. Two headers with the same Name
            // make ToDictionary throw, and that exception is raised before the try block, so it
            // reaches the caller instead of being wrapped.
            Dictionary<string, string> httpHeaders = request.Headers?.ToDictionary(header => header.Name, header => header.Value);

            try {
                var response = CloudConnection.Get(uri, httpHeaders);
                MsGraphResponse converterResponse = WebResponseConverter.ConvertWebResponseToMsGraphResponse(response);
                return converterResponse;
            }
            catch (Exception ex) {
                return new MsGraphResponse(exception: ex);
            }
        }

        public virtual MsGraphResponse GetByUri(MsGraphRequest request)
        {
            // ResourcePath is treated as the complete address here, so QueryParameters is never
            // read.
            if (string.IsNullOrEmpty(request.ResourcePath))
            {
                throw new ArgumentException("URI in MsGraphRequest cannot be null or empty.", 
                    nameof(request.ResourcePath));
            }

            Dictionary<string, string> httpHeaders = request.Headers?.ToDictionary(header => header.Name, header => header.Value);

            try {
                // Headers go through the same conversion as in Get, including the throw on
                // duplicate names before the try block.
                var response = CloudConnection.Get(request.ResourcePath, httpHeaders);
                MsGraphResponse converterResponse = WebResponseConverter.ConvertWebResponseToMsGraphResponse(response);
                return converterResponse;
            }
            catch (Exception ex) {
                return new MsGraphResponse(exception: ex);
            }
        }

        public virtual MsGraphResponse Post(MsGraphRequest request)
        {
            var uri = CreateUrl(request.ResourcePath, request.QueryParameters);
            Dictionary<string, string> httpHeaders = request.Headers?.ToDictionary(header => header.Name, header => header.Value);

            try {
                // The request body is passed on unchanged; its encoding is left to the client.
                var response = CloudConnection.Post(uri, request.Body, httpHeaders);
                MsGraphResponse converterResponse = WebResponseConverter.ConvertWebResponseToMsGraphResponse(response);
                return converterResponse;
            }
            catch (Exception ex) {
                return new MsGraphResponse(exception: ex);
            }
        }

        public virtual MsGraphResponse Patch(MsGraphRequest request)
        {
            var uri = CreateUrl(request.ResourcePath, request.QueryParameters);
            Dictionary<string, string> httpHeaders = request.Headers?.ToDictionary(header => header.Name, header => header.Value);

            try {
                var response = CloudConnection.Patch(uri, request.Body, httpHeaders);
                MsGraphResponse converterResponse = WebResponseConverter.ConvertWebResponseToMsGraphResponse(response);
                return converterResponse;
            }
            catch (Exception ex) {
                return new MsGraphResponse(exception: ex);
            }
        }

        public virtual MsGraphResponse Delete(MsGraphRequest request)
        {
            var uri = CreateUrl(request.ResourcePath, request.QueryParameters);
            Dictionary<string, string> httpHeaders = request.Headers?.ToDictionary(header => header.Name, header => header.Value);

            try {
                // Delete sends no body, only the resolved address and the headers.
                var response = CloudConnection.Delete(uri, httpHeaders);
                MsGraphResponse converterResponse = WebResponseConverter.ConvertWebResponseToMsGraphResponse(response);
                return converterResponse;
            }
            catch (Exception ex) {
                return new MsGraphResponse(exception: ex);
            }
        }

        protected static bool IsRelativePath(string resourcePath)
        {
            if (resourcePath.StartsWith("https://") ||
                resourcePath.StartsWith("http://"))
            {
                return false;
            }

            return true;
        }
    }

    public static class GraphApiVersionHelper
    {
        public static bool IsAzureAdApi(this GraphApiVersion graphApiVersion)
        {
            // Only the two Azure AD Graph values give true; every other value, including the
            // Microsoft Graph ones, gives false.
            if (graphApiVersion == GraphApiVersion.AzureAdGraphBeta ||
                graphApiVersion == GraphApiVersion.AzureAdGraphV16)
            {
                return true;
            }
            return false;
        }
        public static bool IsMsGraph(this GraphApiVersion graphApiVersion)
        {
            // Only MsGraphBeta and MsGraphV1 give true, so a value can be false for both this and
            // IsAzureAdApi.
            if (graphApiVersion == GraphApiVersion.MsGraphBeta ||
                graphApiVersion == GraphApiVersion.MsGraphV1)
            {
                return true;
            }
            return false;
        }
    }
}
