/*
 * Builds Microsoft Graph request URLs from a resource root, a version segment and the tenant of a
 * shared cloud connection. It also forwards GET, POST, DELETE and PATCH calls for whole URIs to
 * that connection. CreateUrl turns a relative resource path into root/version/tenant/path, leaves
 * an absolute http or https path as given, then appends any query string. The version is read from
 * mutable state on each CreateUrl call, so changing GraphApiVersion affects only URLs built after
 * the change. Every by-URI call goes through CheckUri first, which rejects null or empty text.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Ellavan.O365.Spa.AzureApi;
using Ellavan.O365.Spa.AzureApi.Helpers;
using Ellavan.Spa.Common;

namespace Ellavan.O365.Spa.AzureApi.GraphApi
{
    public class MsGraphApiConnection : GraphApiConnectionBase
    {
        public const MsGraphApiVersion DefaultMsGraphApiVersion = MsGraphApiVersion.Version1dot0;

        /// <summary>
        /// Kept exactly as given. A trailing slash is removed only when the URL format is built.
        /// </summary>
        private readonly string msGraphApiResource;
        private MsGraphApiVersion graphApiVersion;

        public MsGraphApiConnection(ICloudConnection cloudConnection, string msGraphUrl, MsGraphApiVersion gApiVersion)
            : base(cloudConnection)
        {
            msGraphApiResource = msGraphUrl;
            graphApiVersion = gApiVersion;
        }

        /// <summary>
        /// Connection on the default Graph version (its callers in 125 and 126 set GraphApiVersion
        /// afterwards where they need another).
        /// </summary>
        public MsGraphApiConnection(ICloudConnection cloudConnection, string msGraphUrl)
            : this(cloudConnection, msGraphUrl, DefaultMsGraphApiVersion)
        {
        }

        public string MsGraphApiResource => msGraphApiResource;

        private string GetUrlFormat() => MsGraphApiResource.TrimEnd('/') + "/{0}/{1}/{2}";

        public MsGraphApiVersion GraphApiVersion { get { return graphApiVersion; } set { graphApiVersion = value; } }

        private string GetVersionSegment(MsGraphApiVersion uriVersion)
        {
            switch (uriVersion)
            {
                case MsGraphApiVersion.Version1dot0:
                    return "v1.0";
                case MsGraphApiVersion.VersionBeta:
                    return "beta";
                default:
                    // Only the two known values map to a segment. Any other value, such as one
                    // cast from an unlisted integer, throws here and stops URL building.
                    throw new ArgumentOutOfRangeException("uriVersion", uriVersion, null);
            }
        }

        public string Tenant => CloudConnection.Tenant;

        public override WebResponse GetByUri(string uri, IDictionary<string, string> addHeaders, CancellationToken ct)
        {
            return CloudConnection.Get(CheckUri(uri), addHeaders, ct);
        }

        public override IAsyncResult BeginGetByUri(string uri, IDictionary<string, string> addHeaders, AsyncCallback cb, object state)
        {
#pragma warning disable CS0618
            return CloudConnection.BeginGet(CheckUri(uri), addHeaders, cb, state);
#pragma warning restore CS0618
        }

        public override IAsyncResult BeginPostByUri(string uri, IDictionary<string, string> addHeaders, byte[] body, AsyncCallback cb, object state)
        {
#pragma warning disable CS0618
            return CloudConnection.BeginPost(CheckUri(uri), addHeaders, body, cb, state);
#pragma warning restore CS0618
        }

        public override IAsyncResult BeginDeleteByUri(string uri, IDictionary<string, string> addHeaders, AsyncCallback cb, object state)
        {
#pragma warning disable CS0618
            return CloudConnection.BeginDelete(CheckUri(uri), addHeaders, cb, state);
#pragma warning restore CS0618
        }

        public override IAsyncResult BeginPatchByUri(string uri, IDictionary<string, string> addHeaders, byte[] body, AsyncCallback cb, object state)
        {
#pragma warning disable CS0618
            return CloudConnection.BeginPatch(CheckUri(uri), addHeaders, body, cb, state);
#pragma warning restore CS0618
        }

        /// <summary>
        /// Whitespace-only text passes. The URI is returned unchanged and is never joined to the
        /// root, version or tenant.
        /// </summary>
        private string CheckUri(string uri)
        {
            if (string.IsNullOrEmpty(uri))
                throw new ArgumentException("uri should not be empty or null", nameof(uri));
            return uri;
        }

        private static bool IsRelativePath(string resourcePath) => !resourcePath.StartsWith("http://") && !resourcePath.StartsWith("https://");

        protected override string CreateUrl(string resourcePath, string queryParameters)
        {
            string text = IsRelativePath(resourcePath)
                ? string.Format(GetUrlFormat(), GetVersionSegment(graphApiVersion), CloudConnection.Tenant, resourcePath)
                : resourcePath;
            if (!string.IsNullOrEmpty(queryParameters))
                text += "?" + queryParameters;
            return text;
        }
    }
}
