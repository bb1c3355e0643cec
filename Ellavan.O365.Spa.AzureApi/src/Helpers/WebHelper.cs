using Common.Logging;
using System.Net;
using System.IO;
using System.Runtime.CompilerServices;

namespace Ellavan.O365.Spa.AzureApi.Helpers
{
    class WebHelper
    {
        /// <summary>
        /// The text read from each response. A response stream that cannot seek gives its body only
        /// once, and the throttling and key credentials handlers read it in turn.
        /// </summary>
        private static readonly ConditionalWeakTable<WebResponse, string> ResponseTexts = new ConditionalWeakTable<WebResponse, string>();

        /// <summary>
        /// Returns null when there is no response or no stream. The text is read with a reader that
        /// is never disposed, so the stream stays open; a later call for the same response gets the
        /// text read first.
        /// </summary>
        public static string GetResponseText(WebResponse response)
        {
            if (response?.GetResponseStream() == null)
                return null;

            if (ResponseTexts.TryGetValue(response, out var readText))
                return readText;

            string responseText = new StreamReader(response.GetResponseStream()).ReadToEnd();
            try
            {
                // Rewinding lets a later reader see the body again. Streams that cannot seek throw
                // here, and that error is ignored.
                response.GetResponseStream().Position = 0;
            }
            catch
            {
            }

            return ResponseTexts.GetValue(response, _ => responseText);
        }

        /// <summary>
        /// The body and each header are logged only when the response carries a stream. The summary
        /// line with the exception is always written.
        /// </summary>
        public static void TraceWebException(ILog _log, string message, WebException ex)
        {
            if (ex?.Response?.GetResponseStream() != null)
            {
                var x = GetResponseText(ex?.Response);

                _log.Error("Error exception in MsGraph: " + x);

                if (ex?.Response?.Headers != null)
                {
                    foreach (var key in ex?.Response?.Headers)
                        _log.Error(string.Format("{0}  -  [{1}]", key, ex.Response.Headers.Get(key.ToString())));
                }
            }

            _log.Error(message + ex);
        }
    }
}
