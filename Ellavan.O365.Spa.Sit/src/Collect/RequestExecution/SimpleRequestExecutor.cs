/*
 * Runs a web request or a delegate once and returns the response body as text or the delegate's
 * result; any exception is logged with a caller-supplied label and then rethrown unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Ellavan.O365.Spa.Sit.Collect.Common;
using Common.Logging;

namespace Ellavan.O365.Spa.Sit.Collect.RequestExecution
{
    internal class SimpleRequestExecutor : IRequestExecutor
    {
        private readonly ILog Log = LogHelper.CollectLog;

        /// <summary>
        /// GetWebRequest is called inside the try, so a failure while building the request is
        /// logged just like one from sending it. StreamReader reads the whole body as UTF-8 unless
        /// a byte-order mark names another encoding.
        /// </summary>
        public string ExecuteRequest(Func<WebRequest> GetWebRequest,string elementDetails)
        {
            string result = null;
            try
            {
                using (WebResponse response = GetWebRequest().GetResponse())
                {
                    using (Stream responseStream = response.GetResponseStream())
                    {
                        using (StreamReader sr = new StreamReader(responseStream))
                        {
                            result = sr.ReadToEnd();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("Failed during execution of {0}, exception: {1}", elementDetails, ex));
                // A bare throw keeps the original stack trace. The nested usings have already
                // disposed the reader, stream and response before this catch runs.
                throw;
            }

            return result;
        }

        /// <summary>
        /// Runs the request once, with no retry: a failure is logged with the request's name and
        /// rethrown, whatever its type.
        /// </summary>
        public T ExecuteRequest<T>(Func<T> request, string requestName, IReadOnlyCollection<Type> errorsToPassThrough)
        {
            try
            {
                return request();
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("Failed during execution of {0}, exception: {1}", requestName, ex));
                throw;
            }
        }
    }
}
