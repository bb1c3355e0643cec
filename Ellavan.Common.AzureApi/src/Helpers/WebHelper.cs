// Added: written from its callers (modelled on 119's WebHelper); traces through System.Diagnostics.Trace.
using System.Diagnostics;
using System.IO;
using System.Net;

namespace Ellavan.Common.AzureApi.Helpers
{
    public static class WebHelper
    {
        /// <summary>
        /// Returns null when there is no response or no stream; rewinds seekable streams so the body can be read again.
        /// </summary>
        public static string GetResponseText(WebResponse response)
        {
            var stream = response?.GetResponseStream();
            if (stream == null)
                return null;

            string responseText = new StreamReader(stream).ReadToEnd();
            if (stream.CanSeek)
                stream.Position = 0;
            return responseText;
        }

        public static void TraceWebException(string message, WebException ex)
        {
            if (ex?.Response?.GetResponseStream() != null)
            {
                Trace.TraceError("Error exception in MsGraph: " + GetResponseText(ex.Response));
                if (ex.Response.Headers != null)
                {
                    foreach (var key in ex.Response.Headers.AllKeys)
                        Trace.TraceError(string.Format("{0}  -  [{1}]", key, ex.Response.Headers.Get(key)));
                }
            }

            Trace.TraceError(message + ex);
        }
    }
}
