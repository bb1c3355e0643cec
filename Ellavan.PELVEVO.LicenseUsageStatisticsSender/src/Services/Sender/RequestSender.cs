/*
 * Posts the XML report over HTTP to the URL from the URL resolver. The certificate validation
 * callback is set process-wide before each request. Failures are traced and rethrown to the
 * caller.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;

namespace Ellavan.PELVEVO.LicenseUsageStatisticsSender.Services.Sender
{
    internal sealed class RequestSender : IRequestSender
    {
        private readonly IUrlResolver _urlResolver;

        public RequestSender(IUrlResolver urlResolver)
        {
            _urlResolver = urlResolver;
        }

        public void SendXml(string dataForSend)
        {
            var urlForSend = _urlResolver.GetUrlString();
            Trace.TraceInformation("Sending data to url: {0}", urlForSend);

            try
            {
                // Assigned through ServicePointManager, so it affects every request in the
                // process, not just this one. The callback accepts a certificate only when no SSL
                // policy errors were reported.
                System.Net.ServicePointManager.ServerCertificateValidationCallback =
                    ValidateCertificateCallback;

                // The request body has already been written and its stream closed by
                // CreateWebRequest. The response is disposed right after its status is traced.
                using (var response = (HttpWebResponse)CreateWebRequest(dataForSend, urlForSend).GetResponse())
                {
                    Trace.TraceInformation("Web request has retrieved a response. StatusCode = {0}.", response.StatusCode);
                }

                Trace.TraceInformation("Writing data to url '{0}' was completed.", urlForSend);
            }
            catch (Exception e)
            {
                Trace.TraceError("Error sending license statistics: {0}.", e);
                throw;
            }
        }

        private bool ValidateCertificateCallback(
            object sender,
            System.Security.Cryptography.X509Certificates.X509Certificate certificate,
            System.Security.Cryptography.X509Certificates.X509Chain chain,
            System.Net.Security.SslPolicyErrors sslPolicyErrors) =>
            sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;

        private HttpWebRequest CreateWebRequest(string xmlData, string uri)
        {
            var request = (HttpWebRequest)WebRequest.Create(uri);

            // ContentLength must be the byte count, not the string length. For example, "é" is one
            // char but two UTF-8 bytes.
            var postBytes = Encoding.UTF8.GetBytes(xmlData);

            request.ContentType = "text/xml";
            request.ContentLength = postBytes.Length;
            request.Method = "POST";

            // The body is written here, and disposing the stream before returning completes the
            // upload, so the caller only needs GetResponse.
            using (var stream = request.GetRequestStream())
            {
                stream.Write(postBytes, 0, postBytes.Length);
                Trace.TraceInformation("Writing the web request stream. headers:{0}", request.Headers);

                return request;
            }
        }
    }
}
