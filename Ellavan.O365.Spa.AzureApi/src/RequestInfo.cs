// Written from its callers (CloudConnection, AsyncWebRequest): one HTTP request to send.
using System;
using System.Collections.Generic;

namespace Ellavan.O365.Spa.AzureApi
{
    internal sealed class RequestInfo
    {
        public RequestInfo(string url, string method, string contentType, byte[] body, IDictionary<string, string> headers)
        {
            Url = url;
            Method = method;
            ContentType = contentType;
            Body = body;
            // Callers add the Authorization header to this dictionary, so none given becomes an empty one.
            Headers = headers ?? new Dictionary<string, string>();
        }

        public string Url { get; }

        public string Method { get; }

        public string ContentType { get; }

        public byte[] Body { get; }

        public IDictionary<string, string> Headers { get; }
    }

    /// <summary>
    /// Written from its callers (AsyncWebRequest, 126 CollectHelper): options of a single web
    /// request; an unset option leaves the request's own default.
    /// </summary>
    public class RequestOptions
    {
        public TimeSpan? TimeOut { get; set; }

        public int? ConnectionLimit { get; set; }

        public int? WriteBufferLength { get; set; }

        public int? ReadBufferLength { get; set; }
    }
}
