/*
 * Works out whether a failed web request was throttled or hit an unavailable service, and how long
 * to wait before retrying. HandleWebException reads the response body once through WebHelper. It
 * passes the body first to the Graph API check and then to the Management API check; each check
 * parses a JSON error with TryDeserialize and matches one error code. Only if neither matches does
 * it look at the HTTP status and the Retry-After header. A match returns true with a wait taken
 * from the response or from one of four configurable defaults.
 */
using Common.Logging;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Text;
using Ellavan.O365.Spa.AzureApi.Helpers;

namespace Ellavan.O365.Spa.AzureApi
{
    class AzureThrottlingHandler
    {
        /// <summary>
        /// Gets an Info message for each detected case and for the unknown-exception fallthrough.
        /// </summary>
        protected ILog trace;
        /// <summary>
        /// All four waits default to 300 seconds and can be changed through the matching properties
        /// before HandleWebException is called.
        /// </summary>
        TimeSpan serviceUnavailableSleepTime = TimeSpan.FromSeconds(300);
        TimeSpan defaultThrottlingSleepTime = TimeSpan.FromSeconds(300);
        TimeSpan mapiThrottlingSleepTime = TimeSpan.FromSeconds(300);
        TimeSpan gapiThrottlingSleepTime = TimeSpan.FromSeconds(300);

        public AzureThrottlingHandler(ILog trace)
        {
            this.trace = trace;
        }

        public TimeSpan ServiceUnavailableSleepTime { get => serviceUnavailableSleepTime; set => serviceUnavailableSleepTime = value; }

        public TimeSpan DefaultThrottlingSleepTime { get => defaultThrottlingSleepTime; set => defaultThrottlingSleepTime = value; }

        public TimeSpan MapiThrottlingSleepTime { get => mapiThrottlingSleepTime; set => mapiThrottlingSleepTime = value; }

        public TimeSpan GapiThrottlingSleepTime { get => gapiThrottlingSleepTime; set => gapiThrottlingSleepTime = value; }

        /// <summary>
        /// Returns true only when the body is a Graph error whose code is activityLimitReached,
        /// ignoring case. An empty body, JSON that fails to parse, or any other code gives false
        /// with sleepTime left at zero. The ex argument is not read.
        /// </summary>
        bool HandleGraphApiThrottling(WebException ex, string responseText, out TimeSpan sleepTime)
        {
            sleepTime = TimeSpan.Zero;
            if (String.IsNullOrEmpty(responseText))
            {
                return false;
            }

            if (!TryDeserialize(responseText, out Ellavan.O365.Spa.AzureApi.GraphApi.Models.GraphApiError return_error))
            {
                return false;
            }

            if (
                !String.IsNullOrEmpty(return_error?.error?.code)
                && String.Compare(return_error.error.code, "activityLimitReached", StringComparison.OrdinalIgnoreCase) == 0
            )
            {
                trace.Info("Graph Api Throttling error detected");
                if (!String.IsNullOrEmpty(return_error?.error?.message?.value))
                {
                    trace.Info("Graph Api Throttling error message: " + return_error?.error?.message?.value);
                }

                // Picks the first entry in the error's values list whose value equals Retry-After,
                // ignoring case; a missing list or entry leaves sleep_time null.
                Ellavan.O365.Spa.AzureApi.GraphApi.Models.GraphApiError.ItemValue sleep_time = return_error?.error?.values?.FirstOrDefault(
                    t => !String.IsNullOrEmpty(t?.value)
                      && String.Compare("Retry-After", t.value, StringComparison.OrdinalIgnoreCase) == 0
                );
                // The entry's value counts as a wait only if it parses as an integer above zero;
                // anything else falls back to GapiThrottlingSleepTime.
                if (!String.IsNullOrEmpty(sleep_time?.value) && Int32.TryParse(sleep_time.value, out int int_sleep_time) && int_sleep_time > 0)
                {
                    trace.Info(
                        String.Format("GraphAPI throttling detected: sleeping for {0} seconds per description",
                            int_sleep_time
                        )
                    );
                    sleepTime = TimeSpan.FromSeconds(int_sleep_time);
                }
                else
                {
                    trace.Info(String.Format("GraphAPI throttling detected: sleeping for {0} seconds",
                            GapiThrottlingSleepTime.TotalSeconds
                        )
                    );
                    sleepTime = GapiThrottlingSleepTime;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Same shape as the Graph check, but for the Management API error model and the
        /// ThrottledMaximumConcurrentJobs code. A match always waits MapiThrottlingSleepTime,
        /// because nothing in the body is read as a delay.
        /// </summary>
        bool HandleMapiThrottling(WebException ex, string responseText, out TimeSpan sleepTime)
        {
            sleepTime = TimeSpan.Zero;
            if (String.IsNullOrEmpty(responseText))
            {
                return false;
            }

            if (!TryDeserialize(responseText, out Ellavan.O365.Spa.AzureApi.ManagementApi.ManagementApiError return_error))
            {
                return false;
            }

            if (
                !String.IsNullOrEmpty(return_error?.error?.code)
                && String.Compare(return_error.error.code, "ThrottledMaximumConcurrentJobs", StringComparison.OrdinalIgnoreCase) == 0
            )
            {
                trace.Info(
                    String.Format("Management API Throttling detected: sleeping for {0} seconds",
                        MapiThrottlingSleepTime.TotalSeconds
                    )
                );
                if (!String.IsNullOrEmpty(return_error.error.message))
                {
                    trace.Info("Graph Api Throttling error message: " + return_error.error.message);
                }

                sleepTime = MapiThrottlingSleepTime;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reads json as UTF-8 into a T with DataContractJsonSerializer. Any exception is swallowed
        /// and gives false, with obj left as a freshly constructed T.
        /// </summary>
        static bool TryDeserialize<T>(string json, out T obj)
            where T : new()
        {
            obj = new T();
            bool result = false;
            try
            {
                using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
                {
                    DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));
                    obj = (T)serializer.ReadObject(stream);
                    result = true;
                }
            }
            catch
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// The body checks run first, so a Graph or Management error code wins over the HTTP
        /// status. The method returns false with sleepTime zero when nothing matched, including
        /// when ex carries no HttpWebResponse.
        /// </summary>
        public bool HandleWebException(WebException ex, out TimeSpan sleepTime)
        {
            sleepTime = TimeSpan.Zero;

            string responseText = Ellavan.O365.Spa.AzureApi.Helpers.WebHelper.GetResponseText(ex?.Response);

            if (HandleGraphApiThrottling(ex, responseText, out sleepTime))
            {
                return true;
            }

            if (HandleMapiThrottling(ex, responseText, out sleepTime))
            {
                return true;
            }

            HttpWebResponse response = ex?.Response as HttpWebResponse;

            if (response != null)
            {
                switch (response.StatusCode)
                {
                    // A 503 always takes ServiceUnavailableSleepTime, even when a Retry-After
                    // header is present.
                    case HttpStatusCode.ServiceUnavailable:
                        trace.Info(String.Format(
                            "Service is unavailable on the server, sleeping for {0} seconds"
                            , ServiceUnavailableSleepTime.TotalSeconds
                        ));
                        sleepTime = ServiceUnavailableSleepTime;
                        return true;
                }

                string retry_after = GetResponseHeader(response, "Retry-After");
                // Counts as throttling when the status is 429, or when the whole body equals the
                // throttled message ignoring case, whatever the status.
                if ((int)response.StatusCode == 429 // Too Many Requests
                    || responseText != null
                    && String.Compare(responseText, "Request is throttled.", StringComparison.OrdinalIgnoreCase) == 0
                )
                {
                    trace.Info("Exchange throttling detected");
                    int retry_after_int = 0;
                    // The header is taken as whole seconds, so Retry-After: 30 gives a 30 second
                    // sleep. A missing header, or a value that is not an integer such as an HTTP
                    // date, falls back to DefaultThrottlingSleepTime.
                    if (String.IsNullOrEmpty(retry_after) || !Int32.TryParse(retry_after, out retry_after_int))
                    {
                        trace.Info(String.Format("Sleeping for default time {0} seconds", DefaultThrottlingSleepTime.TotalSeconds));
                        sleepTime = DefaultThrottlingSleepTime;
                    }
                    else
                    {
                        trace.Info("Sleeping for time per description: " + retry_after);
                        sleepTime = TimeSpan.FromSeconds(retry_after_int);
                    }
                    return true;
                }
            }

            trace.Info("Unknown exception");
            return false;
        }

        /// <summary>
        /// Compares header names case-insensitively and returns the value of the first match. It
        /// returns null when the response, its header collection or the header is missing.
        /// </summary>
        static string GetResponseHeader(WebResponse web_response, string response_header)
        {
            if (web_response?.Headers == null)
            {
                return null;
            }

            string result = null;
            foreach (var header_key in web_response.Headers)
            {
                if (String.Compare(header_key.ToString(), response_header, StringComparison.OrdinalIgnoreCase) != 0)
                {
                    continue;
                }
                result = web_response.Headers.Get(header_key.ToString());
                break;
            }
            return result;
        }
    }
}
