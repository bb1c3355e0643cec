/*
 * Sends one synchronous HTTP request through HttpWebRequest and returns the whole response body as
 * a string. SendRequest sets the timeout, headers, credentials and optional body, then hands off
 * to GetHttpWebResponse, which wraps ReadHttpWebResponse. The success path and the WebException
 * path both store the status code and content type on the instance. Callers can therefore read
 * StatusCode and ResponseContentType after the call, even after catching a failure.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Text;
using Ellavan.CommonAPI.Interfaces;

namespace Ellavan.DDC.API
{
    public class HttpWebRequestor
    {
        private TimeSpan? _requestTimeout;

        public HttpWebRequestor(ICredentials credentials, ILogWriter logWriter, bool includeBasicAuthenticationHeader = false)
        {
            Credentials = credentials;
            LogWriter = logWriter;
            IncludeBasicAuthenticationHeader = includeBasicAuthenticationHeader;
        }

        /// <summary>
        /// Null leaves the request at its default timeout; a value is applied to each request in
        /// milliseconds.
        /// </summary>
        public TimeSpan? RequestTimeout
        {
            get { return _requestTimeout; }
            set { _requestTimeout = value; }
        }

        public ILogWriter LogWriter { get; }

        private ICredentials Credentials { get; set; }

        private bool IncludeBasicAuthenticationHeader { get; set; }

        public string ResponseContentType { get; private set; }

        public HttpStatusCode StatusCode { get; private set; }

        public string SendRequest(string url, string method, string contentType, byte[] bytes = null)
        {
            LogWriter.TraceInformation("SendRequest  url - {0}", url);

            // Replaces the process-wide certificate validation callback on every call, so a server
            // certificate is accepted only when there are no SSL policy errors.
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => errors == SslPolicyErrors.None;

            HttpWebRequest request = (HttpWebRequest) WebRequest.Create(url);

            if (RequestTimeout.HasValue)
            {
                // The cast keeps whole milliseconds only, so 30 seconds becomes 30000 and any
                // fractional milliseconds are dropped.
                request.Timeout = (int) RequestTimeout.Value.TotalMilliseconds;
            }

            // The same value is used for Accept and Content-Type, so the request and the expected
            // response share one format.
            request.Accept = contentType;
            request.ContentType = contentType;
            request.Method = method;
            request.Credentials = Credentials;

            if (IncludeBasicAuthenticationHeader)
            {
                request.Headers["Authorization"] = GetBasicAuthenticationHeaderValue();
            }

            // A null or empty body sends no content and leaves ContentLength unset; when there is
            // a body, the length must be set before the request stream is opened.
            if ((bytes != null) && (bytes.Length > 0))
            {
                request.ContentLength = bytes.Length;

                using (Stream requestStream = request.GetRequestStream())
                {
                    requestStream.Write(bytes, 0, bytes.Length);
                }
            }

            return GetHttpWebResponse(url, request);
        }

        private string GetHttpWebResponse(string url, HttpWebRequest request)
        {
            try
            {
                return ReadHttpWebResponse(url, request);
            }
            catch (WebException exc)
            {
                // Only HTTP-level errors carry a response; after a timeout or connection failure,
                // StatusCode and ResponseContentType keep their earlier values.
                HttpWebResponse response = exc.Response as HttpWebResponse;

                if (response != null)
                {
                    StatusCode = response.StatusCode;
                    ResponseContentType = response.ContentType;
                }

                // Rethrows with the original stack, so callers still receive the WebException.
                throw;
            }
        }

        private string ReadHttpWebResponse(string url, HttpWebRequest request)
        {
            using (HttpWebResponse response = (HttpWebResponse) request.GetResponse())
            {
                StatusCode = response.StatusCode;
                ResponseContentType = response.ContentType;

                LogWriter.TraceInformation("SendRequest : Status Code - {0}", response.StatusCode);

                using (Stream stream = response.GetResponseStream())
                using (StreamReader sr = new StreamReader(stream))
                {
                    LogWriter.TraceInformation("SendRequest : Response - {0} returned.", url);

                    return sr.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Builds the value as "Basic " plus the Base64 of the UTF-8 user name, a colon and the
        /// password; any credential other than a NetworkCredential throws NotSupportedException.
        /// </summary>
        private string GetBasicAuthenticationHeaderValue()
        {
            NetworkCredential credential = Credentials as NetworkCredential;

            if (credential == null)
            {
                throw new NotSupportedException();
            }

            return "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(credential.UserName + ":" + credential.Password));
        }
    }
}
