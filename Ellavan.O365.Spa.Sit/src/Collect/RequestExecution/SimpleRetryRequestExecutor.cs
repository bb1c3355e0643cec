/*
 * Runs a callback with retries. When an attempt throws an exception whose exact type is in the
 * caller's list, the failure is logged and the executor sleeps for an interval that grows by
 * RetryFactor, until RetryCount attempts are used up; any other exception propagates at once. The
 * wasQuery flag carries over between calls on the same instance, so a call made after a successful
 * one first waits RequestDelay. The cancellation token is checked before and after each attempt,
 * so cancellation can surface between attempts and sleeps, but not inside the callback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Common.Logging;
using Ellavan.O365.Spa.Sit.Collect.Configuration;
using Ellavan.Spa.Common;

namespace Ellavan.O365.Spa.Sit.Collect.RequestExecution
{
    internal class SimpleRetryRequestExecutor : IRequestExecutor
    {
        private readonly RequestConfiguration configuration;

        private CancellationToken cancellationToken;
        /// <summary>
        /// Set after a successful attempt and cleared after a retriable failure. It is volatile so
        /// that a write is seen by other threads calling the same instance.
        /// </summary>
        private volatile bool wasQuery;

        private readonly ILog logger;

        public SimpleRetryRequestExecutor(RequestConfiguration configuration, ILog logger, CancellationToken cancellationToken)
        {
            this.configuration = configuration;
            this.logger = logger;
            this.cancellationToken = cancellationToken;
        }

        public T ExecuteRequest<T>(Func<T> callback, string methodName, IReadOnlyCollection<Type> retiredExceptions)
        {
            this.cancellationToken.ThrowIfCancellationRequested();

            T result = default(T);
            int tryCount = 0;
            // The delay applies only when the previous call on this instance ended in success;
            // after a failure, the retry sleep has already spaced the requests.
            if (wasQuery)
                Sleep(this.configuration.RequestDelay);
            Exception lastException = null;
            // Example: with RetryCount 3, RetryInterval 1000 and RetryFactor 2, the executor
            // sleeps 1000, 2000 and 4000 ms after three failures, then logs and throws.
            int realRetryInterval = this.configuration.RetryInterval;
            do
            {
                this.cancellationToken.ThrowIfCancellationRequested();
                try
                {
                    tryCount++;
                    result = callback();
                    lastException = null;
                    wasQuery = true;
                }
                catch (Exception ex)
                {
                    WebException webException = ex as WebException;
                    if (webException != null)
                        LogWebExceptionDetails(webException, methodName);

                    // Only the exact runtime type is compared, so a subclass of a listed exception
                    // is not retried. The bare throw keeps the original stack trace.
                    if (!retiredExceptions.Any(type => type.Equals(ex.GetType())))
                        throw;

                    wasQuery = false;
                    lastException = ex;
                }

                // Reaching here with wasQuery false means this attempt failed. The sleep also runs
                // after the final failed attempt, before the error is thrown.
                if (!wasQuery)
                {
                    logger.Info(string.Format(Resource.SimpleRetryRequestExecutor_ExecuteRequest_TryFailed, methodName, tryCount, lastException));
                    Sleep(realRetryInterval);
                    realRetryInterval = Convert.ToInt32(Math.Round(realRetryInterval * configuration.RetryFactor));
                }
                this.cancellationToken.ThrowIfCancellationRequested();
            }
            while (lastException != null && configuration.RetryCount > tryCount);

            if (lastException != null)
            {
                logger.Error(string.Format(Resource.SimpleRetryRequestExecutor_Exception, methodName, lastException));
                throw lastException;
            }

            return result;
        }

        /// <summary>
        /// Builds one log entry from the failed call's response headers and body. Reading the body
        /// consumes the response stream.
        /// </summary>
        private void LogWebExceptionDetails(WebException webException, string methodName)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(Resource.WebException + methodName);
            if (webException.Response != null)
            {
                sb.AppendLine(Resource.Response_Headers);
                if (webException.Response.Headers != null && webException.Response.Headers.Count > 0)
                    sb.AppendLine(webException.Response.Headers.ToString());
                else
                    sb.AppendLine(Resource.NoHeaders);
                sb.AppendLine(Resource.Response_Content);
                using (Stream stream = webException.Response.GetResponseStream())
                using (StreamReader reader = new StreamReader(stream))
                {
                    string response = reader.ReadToEnd();
                    if (!string.IsNullOrEmpty(response))
                        sb.AppendLine(response);
                    else
                        sb.AppendLine(Resource.NoHeaders);
                }
            }
            else
                sb.AppendLine(Resource.Response_IsNull);

            logger.Info(sb.ToString());
        }

        private void Sleep(int interval)
        {
            // Zero or negative intervals skip sleeping.
            if (interval > 0)
                Thread.Sleep(interval);
        }
    }
}
