using Common.Logging;
using System.Net;
using System.IO;

namespace Ellavan.O365.Spa.AzureApi.Helpers
{
    class WebHelper
    {
        /// <summary>
        /// Returns null when there is no response or no stream. The text is read with a reader that
        /// is never disposed, so the stream stays open.
        /// </summary>
        public static string GetResponseText(WebResponse response)
        {
            if (response?.GetResponseStream() == null)
                return null;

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

            return responseText;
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
