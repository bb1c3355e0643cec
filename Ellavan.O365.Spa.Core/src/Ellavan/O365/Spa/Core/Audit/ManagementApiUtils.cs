/*
 * Sends authenticated HTTP requests to a management API and converts JSON bodies to and from typed
 * objects. Each request method builds its request through CreateRequest, which sets the timeout,
 * content type, verb and a bearer Authorization header. The POST path writes the serialized body
 * before reading the response, while the GET paths either deserialize the response or return it as
 * raw text.
 */
namespace Ellavan.O365.Spa.Core.Audit
{
    using System;
    using System.IO;
    using System.Net;
    using System.Text;

    using Ellavan.Spa.Common;
    using Ellavan.O365.SharePoint.Interfaces.ManagementApi;

    public static class ManagementApiUtils
    {
        /// <summary>
        /// 30 * 60 * 1000 = 1,800,000 milliseconds, the unit WebRequest.Timeout expects.
        /// </summary>
        public static readonly int DefaultTimeout = 30 * 60 * 1000; // 30 min
        private static readonly string AuthorizationHeaderName = "Authorization";
        private static readonly string AuthorizationHeaderValue = "Bearer ";

        public static TResult MakePostRequest<T, TResult>(string url, T obj, string accessToken)
            where T : class
            where TResult : class
        {
            var request = CreateRequest(url, accessToken, "POST", DefaultTimeout);
            // The body must be fully written and the stream closed before GetResponse is called.
            using (var stream = request.GetRequestStream())
            {
                // Writes no byte order mark, and throws on invalid characters instead of replacing
                // them.
                var encoding = new UTF8Encoding(false, true);
                var helper = new DataContractHelper<T>(encoding);
                helper.SerializeToJson(stream, obj);
            }

            using (var stream = request.GetResponse().GetResponseStream())
            {
                var helper = new DataContractHelper<TResult>(Encoding.UTF8);
                return helper.DeserializeFromJson(stream);
            }
        }

        public static TResult MakeGetRequest<TResult>(string url, string accessToken)
            where TResult : class
        {
            using (var stream = CreateRequest(url, accessToken, "GET", DefaultTimeout).GetResponse().GetResponseStream())
            {
                var helper = new DataContractHelper<TResult>(Encoding.UTF8);
                return helper.DeserializeFromJson(stream);
            }
        }

        public static string ReadAsString(string url, string accessToken)
        {
            using (var stream = CreateRequest(url, accessToken, "GET", DefaultTimeout).GetResponse().GetResponseStream())
            {
                // A null response stream yields null rather than an empty string.
                if (stream == null)
                    return null;

                using (var rdr = new StreamReader(stream))
                    return rdr.ReadToEnd();
            }
        }

        public static WebRequest CreateRequest(string url, string accessToken, string method, int timeout)
        {
            var request = WebRequest.Create(url);
            request.Timeout = timeout;
            request.ContentType = StringTable.ThirdKey;
            request.Method = method;
            // The header value is the prefix followed by the token, so an empty token sends only
            // "Bearer ".
            request.Headers.Add(AuthorizationHeaderName, AuthorizationHeaderValue + accessToken);
            return request;
        }

        public static string GetContentType(ContentType contentType)
        {
            switch (contentType)
            {
                case ContentType.Audit:
                    return ResourceStrings.GetString(977379448);

                // Any enum value without a mapping throws.
                default:
                    throw new ArgumentOutOfRangeException("contentType");
            }
        }
    }
}
