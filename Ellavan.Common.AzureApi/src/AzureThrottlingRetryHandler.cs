/*
 * Decides whether a failed Azure call can be retried. It inspects a WebException's response body
 * and status, and when the error signals throttling or an unavailable service, it blocks the
 * current thread for a wait period before returning so the caller can retry. HandleException is
 * the entry point: it passes web exceptions to HandleWebException, which tries the Graph API,
 * management API and Microsoft Graph JSON error shapes in turn, then falls back to HTTP status
 * codes. Errors that are not handled go to the failure callback, while authorization and some
 * rate-limit errors surface as thrown exceptions. The four sleep durations can be changed per
 * instance and start at 300 seconds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;
using Ellavan.Common.AzureApi.GraphApi;
using Ellavan.Common.AzureApi.Helpers;
using Ellavan.Common.AzureApi.GraphApi.Models;
using Ellavan.Common.AzureApi.ManagementApi;
using Ellavan.Common.AzureApi.MsGraph;
using Ellavan.Common.AzureAd.Authentication;

namespace Ellavan.Common.AzureApi
{
    /// <summary>
    /// Обработчик ошибок от Azure по лимитам
    /// </summary>
    /// <remarks>https://docs.microsoft.com/en-us/azure/active-directory/users-groups-roles/directory-service-limits-restrictions</remarks>
    internal class AzureThrottlingRetryHandler
    {
        /// <summary>
        /// Error codes in a Microsoft Graph JSON body that ParseMsGraphError turns into a
        /// GraphAPIAuthException; matching ignores case, so "Invalid_Grant" also matches.
        /// </summary>
        private static readonly HashSet<string> _authErrorCodes =
            new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
                "invalid_grant",
                "interaction_required",
                "bad_token",
                "expired_token",
                "bad_token"
            };

        /// <summary>
        /// Wait applied when the response status is 503.
        /// </summary>
        private TimeSpan _serviceUnavailableSleepTime = TimeSpan.FromSeconds(300);

        /// <summary>
        /// Wait used for a 429 or "Too many requests" response when Retry-After is missing or is
        /// not an integer.
        /// </summary>
        private TimeSpan _defaultThrottlingSleepTime = TimeSpan.FromSeconds(300);

        /// <summary>
        /// Wait used when a management API error body has code TooManyRequests; no retry hint is
        /// read from that response.
        /// </summary>
        private TimeSpan _mapiThrottlingSleepTime = TimeSpan.FromSeconds(300);

        /// <summary>
        /// Fallback wait for a Graph API TooManyRequests error when the body holds no positive
        /// RetryAfterInSeconds value.
        /// </summary>
        private TimeSpan _gapiThrottlingSleepTime = TimeSpan.FromSeconds(300);

        /// <summary>
        /// Receives each exception that is not treated as retryable; when null, such exceptions are
        /// only traced and then dropped.
        /// </summary>
        private Action<Exception> _retryFailureCallback;

        /// <summary>
        /// Initializes a new instance of the <see cref="AzureThrottlingRetryHandler"/> class.
        /// </summary>
        /// <param name="retryFailureCallback">Failure callback.</param>
        public AzureThrottlingRetryHandler(Action<Exception> retryFailureCallback)
        {
            _retryFailureCallback = retryFailureCallback;
        }

        /// <summary>
        /// If we get a 503 response from the service, then we will sleep for
        /// this time and then retry the request.
        /// </summary>
        public TimeSpan ServiceUnavailableSleepTime
        {
            get { return _serviceUnavailableSleepTime; }
            set { _serviceUnavailableSleepTime = value; }
        }

        /// <summary>
        /// Sets the default sleep time to be applied if an error is encountered and
        /// a timeout is not found in the response (usually in retry-after
        /// header).
        /// </summary>
        public TimeSpan DefaultThrottlingSleepTime
        {
            get { return _defaultThrottlingSleepTime; }
            set { _defaultThrottlingSleepTime = value; }
        }

        /// <summary>
        /// If the management api reports too many requests, then we will sleep for
        /// this time and then retry the request.
        /// </summary>
        public TimeSpan MapiThrottlingSleepTime
        {
            get { return _mapiThrottlingSleepTime; }
            set { _mapiThrottlingSleepTime = value; }
        }

        /// <summary>
        /// If the Graph API reports TooManyRequests without a usable RetryAfterInSeconds value,
        /// sleep for this time before the request is retried.
        /// </summary>
        public TimeSpan GapiThrottlingSleepTime
        {
            get { return _gapiThrottlingSleepTime; }
            set { _gapiThrottlingSleepTime = value; }
        }

        /// <summary>
        /// Exception handler
        /// </summary>
        /// <param name="exception">an exception</param>
        public void HandleException(Exception exception)
        {
            // Only a WebException carries a response to inspect; any other exception type goes
            // straight to the failure callback.
            var webException = exception as WebException;

            // A true result means the thread has already slept and the caller may retry;
            // exceptions thrown inside HandleWebException propagate out of this method instead of
            // reaching the callback.
            if (webException != null
                && HandleWebException(webException))
            {
                return;
            }

            Trace.TraceInformation("HandleException");
            _retryFailureCallback?.Invoke(exception);
        }

        /// <summary>
        /// Process Microsoft Graph response error
        /// </summary>
        /// <param name="responseText">respnse text</param>
        private void ParseMsGraphError(WebException exception, string responseText)
        {
            // An empty or unparsable body is left alone here; this method never reports success,
            // so HandleWebException goes on to the status-code checks afterwards.
            if (string.IsNullOrEmpty(responseText)
                || !TryParse(responseText, out MicrosoftGraphError innerError))
            {
                return;
            }

            if (!string.IsNullOrEmpty(innerError.Error)
                && _authErrorCodes.Contains(innerError.Error))
            {
                Trace.TraceInformation("ParseMsGraphError >> _authErrorCodes");

                // Only the first line of the description becomes the exception message, e.g.
                // "Token expired.\nTrace ID: x" yields "Token expired.".
                using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(innerError.ErrorDescription)))
                using (var reader = new StreamReader(ms))
                {
                    throw new GraphAPIAuthException(innerError.Error, reader.ReadLine());
                }
            }
        }

        /// <summary>
        /// Process Graph API response error
        /// </summary>
        /// <param name="responseText">response text</param>
        private bool ParseGraphApiError(WebException exception, string responseText)
        {
            if (string.IsNullOrEmpty(responseText))
            {
                return false;
            }
            // A body from another API may still deserialize into this type with empty fields, in
            // which case the code check below fails and false is returned.
            if (!TryParse(responseText, out GraphApiError innerError))
            {
                return false;
            }

            // The code comparison ignores case, so "toomanyrequests" also counts; any other code
            // returns false so the later parsers and status checks still run.
            if (!string.IsNullOrEmpty(innerError?.error?.code)
                && string.Compare(innerError.error.code, "TooManyRequests", StringComparison.OrdinalIgnoreCase) == 0)
            {
                Trace.TraceInformation("ParseGraphApiError >> TooManyRequests");
                if (!string.IsNullOrEmpty(innerError?.error?.message?.value))
                {
                    Trace.TraceInformation("Message >> " + innerError?.error?.message?.value);
                }

                // Takes the value field of the entry whose item equals "RetryAfterInSeconds".
                var retryAfterInSeconds = innerError?.error?.values?.FirstOrDefault(x =>
                        x != null
                        && !string.IsNullOrEmpty(x.item)
                        && string.Compare("RetryAfterInSeconds", x.item, StringComparison.OrdinalIgnoreCase) == 0)
                    ?.value;

                // Traced: a values entry {item:"RetryAfterInSeconds", value:"12"} gives time 12
                // and a 12000 ms sleep; "0", "-5" or "abc" fall back to GapiThrottlingSleepTime.
                var time = 0;

                if (!string.IsNullOrEmpty(retryAfterInSeconds) && int.TryParse(retryAfterInSeconds, out time) && time > 0)
                {
                    Trace.TraceInformation("Sticking to the right period of time ( seconds ) " + time);
                    Thread.Sleep(time * 1000);
                }
                else
                {
                    Trace.TraceInformation("GapiThrottlingSleepTime" + GapiThrottlingSleepTime.ToString());
                    Thread.Sleep(GapiThrottlingSleepTime);
                }

                // True tells HandleException the request can be retried without invoking the
                // failure callback.
                return true;
            }

            return false;
        }

        /// <summary>
        /// Process Azure management api response error
        /// </summary>
        /// <param name="responseText">response</param>
        private bool ParseManagementApiError(WebException exception, string responseText)
        {
            if (string.IsNullOrEmpty(responseText))
            {
                return false;
            }
            if (!TryParse(responseText, out ManagementApiError innerError))
            {
                return false;
            }

            if (!string.IsNullOrEmpty(innerError?.error?.code)
                && string.Compare(innerError.error.code, "TooManyRequests", StringComparison.OrdinalIgnoreCase) == 0)
            {
                TimeSpan tm = MapiThrottlingSleepTime;
                Trace.TraceInformation("the TooManyRequests exception retry after http header: " + tm.ToString());
                if (!string.IsNullOrEmpty(innerError.error.message))
                {
                    Trace.TraceInformation("Message >> " + innerError.error.message);
                }

                // Sleeps the configured time only; nothing from the management API body or headers
                // sets this wait.
                Thread.Sleep(MapiThrottlingSleepTime);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Десериализует объект из JSON строки
        /// </summary>
        /// <typeparam name="T">тип сериализуемого объекта</typeparam>
        /// <param name="jsonString">строка в JSON</param>
        /// <param name="targetObject">деериализуемый объект</param>
        /// <returns>false в случае ошибки</returns>
        private static bool TryParse<T>(string jsonString, out T targetObject) where T : new()
        {
            // Starts from a fresh instance so the out value is set even when parsing throws, which
            // is why T needs a parameterless constructor.
            targetObject = new T();
            bool result = false;
            try
            {
                using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(jsonString)))
                {
                    var serializer = new DataContractJsonSerializer(typeof(T));
                    targetObject = (T)serializer.ReadObject(stream);
                    result = true;
                }
            }
            catch
            {
                // Any deserialization error, including malformed JSON or a shape that does not fit
                // T, maps to false instead of propagating.
                result = false;
            }

            return result;
        }

        /// <summary>
        /// A 400 response whose body contains the exact, case-sensitive text "TooManyRequests"
        /// counts as a rate-limit error; other status codes never do.
        /// </summary>
        private static bool IsTooManyRequests(int statusCode, string responseText)
        {
            if (string.IsNullOrEmpty(responseText))
                return false;

            if ((responseText.Contains("TooManyRequests") && statusCode == 400))
                return true;

            return false;
        }

        private static void ParseErrorWithStatusCode(int statusCode, string responseText)
        {
            if (string.IsNullOrEmpty(responseText))
            {
                return;
            }

            // Only a 401 with a non-empty body is raised here, with the raw body as the message;
            // other codes fall through to the checks that follow.
            if (statusCode == 401)
            {
                throw new AzureApplicationException(responseText);
            }
        }

        /// <summary>
        /// Handles the web exception
        /// </summary>
        /// <param name="exception">thw web exception</param>
        /// <returns>true if an error is handled</returns>
        private bool HandleWebException(WebException exception)
        {
            // The body is read once and shared by every parser below. Order matters: Graph API and
            // management API throttling sleep and return true before any auth or status-code check
            // runs, while ParseMsGraphError can only throw or return.
            var responseText = WebHelper.GetResponseText(exception?.Response);

            if (ParseGraphApiError(exception, responseText))
            {
                return true;
            }

            if (ParseManagementApiError(exception, responseText))
            {
                return true;
            }

            ParseMsGraphError(exception, responseText);

            // A response that is not HTTP, or no response at all, skips every status check and is
            // reported as unhandled.
            var httpWebResponse = exception?.Response as HttpWebResponse;

            if (httpWebResponse != null)
            {

                var statusCode = (int)httpWebResponse.StatusCode;

                // Checked before 503 and 429, so a 400 throttling body raises an exception instead
                // of sleeping.
                if (IsTooManyRequests(statusCode, responseText))
                {
                    throw new AzureApplicationException("The rate limit is exceeded.");
                }

                ParseErrorWithStatusCode(statusCode, responseText);

                if (statusCode == 503)
                {
                    Trace.TraceInformation("Service unavaialble sleeping for " + ServiceUnavailableSleepTime.TotalSeconds.ToString() + "seconds");
                    Thread.Sleep(ServiceUnavailableSleepTime);
                    return true;
                }

                // Retry-After is read as whole seconds; a value in HTTP-date form fails
                // int.TryParse and falls back to the default wait.
                var retryValue = GetHeaderValue(httpWebResponse, "Retry-After");

                // && binds tighter than ||, so this matches a 429, or a body equal to "Too many
                // requests" ignoring case, whatever the status.
                if (statusCode == 429 || !string.IsNullOrEmpty(responseText) && string.Compare(responseText, "Too many requests", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    Trace.TraceInformation("Handling Quota Error");
                    var time = 0;
                    if (string.IsNullOrEmpty(retryValue) || !int.TryParse(retryValue, out time))
                    {
                        Trace.TraceInformation("Sleeping for default interval: " + DefaultThrottlingSleepTime.TotalSeconds.ToString());
                        Thread.Sleep(DefaultThrottlingSleepTime);
                    }
                    else
                    {
                        Trace.TraceInformation("Sticking to the right period of time ( seconds ) " + retryValue);
                        // e.g. "Retry-After: 30" sleeps 30000 ms.
                        Thread.Sleep(time * 1000);
                    }
                    return true;
                }
            }

            // Also reached for other HTTP errors such as 404 or 500, which then go to the failure
            // callback.
            Trace.TraceInformation("Unknown web exception: continue to next step");
            return false;
        }

        /// <summary>
        /// Scans header names ignoring case and returns the value of the first match, or null when
        /// the response, its headers or the header is absent.
        /// </summary>
        private static string GetHeaderValue(WebResponse response, string key)
        {
            string value = null;
            if (response?.Headers == null)
                return null;
            foreach (var s in response.Headers)
            {
                if (string.Compare(s.ToString(), key, StringComparison.OrdinalIgnoreCase) != 0)
                    continue;
                else
                {
                    value = response.Headers.Get(s.ToString());
                    break;
                }
            }
            return value;
        }
    }
}
