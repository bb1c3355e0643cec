/*
 * Base class for clients of the integration API. It builds request URIs under a fixed versioned
 * path and sends each one through a new HttpWebRequestor per call. It logs the response text and
 * can deserialize JSON results into a requested type.
 */
using System;
using System.Net;
using Ellavan.CommonAPI.Interfaces;

namespace Ellavan.DDC.API
{
    public abstract class IntegrationApiAccessor
    {
        private readonly string _host;
        private readonly string _userName;
        private readonly string _password;
        private readonly Uri _baseRequestUri;

        protected IntegrationApiAccessor(string host, string userName, string password, ILogWriter logWriter)
        {
            _host = host;
            _userName = userName;
            _password = password;
            _baseRequestUri = new Uri(new Uri(_host + "/"), "integration-api/v1/");
            LogWriter = logWriter;
        }

        protected TimeSpan? RequestTimeout { get; set; }

        public ILogWriter LogWriter { get; set; }

        protected string Get(string url, string method, string contentType, byte[] bytes = null)
        {
            // A null url requests the base path itself; under standard URI resolution, a url that
            // starts with a slash replaces the versioned path.
            Uri requestUri = new Uri(_baseRequestUri, url ?? string.Empty);

            HttpWebRequestor requestor = new HttpWebRequestor(GetCredentials(), LogWriter) { RequestTimeout = RequestTimeout };
            string result = requestor.SendRequest(requestUri.AbsoluteUri, method, contentType, bytes);

            LogWriter.TraceVerbose("Response: " + result);

            return result;
        }

        protected T GetJson<T>(string url) where T : class, new()
        {
            return Ellavan.Addons.Common.JsonSerializeHelper.Deserialize<T>(Get(url, HttpVerb.GetMethod, HttpContentType.Json));
        }

        private ICredentials GetCredentials()
        {
            // A null or empty user name falls back to the process's default credentials instead of
            // an explicit user and password.
            if (string.IsNullOrEmpty(_userName))
            {
                return CredentialCache.DefaultCredentials;
            }

            return new NetworkCredential(_userName, _password);
        }
    }
}
