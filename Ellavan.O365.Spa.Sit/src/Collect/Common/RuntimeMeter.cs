/*
 * Times calls made through one meter, logging each duration and adding it to a running total, and
 * on Dispose logs a summary with the total, the count and the average.
 */
using System;
using Common.Logging;

namespace Ellavan.O365.Spa.Sit.Collect.Common
{
    internal class RuntimeMeter : IMeter
    {
        private readonly string _methodName;
        private readonly int _requestsCount;
        private readonly ILog _logger = LogHelper.CollectLog;
        private int _requestsSeen;
        private int _requestsElapsedTime;

        public RuntimeMeter(string methodName, int requestsCount)
        {
            _methodName = methodName;
            _requestsCount = requestsCount;
        }

        public void Dispose()
        {
            // The summary is skipped unless at least requestsCount calls ran, e.g. requestsCount 5
            // with 3 calls logs nothing.
            if (_requestsSeen < _requestsCount)
            {
                return;
            }

            string averageStr;
            if (_requestsSeen == 0)
            {
                averageStr = "inf/0";
            }
            else
            {
                // Integer division: 250 ms over 3 requests shows 83.
                averageStr = (_requestsElapsedTime / _requestsSeen).ToString();
            }

            _logger.Debug(string.Format(@"Bunch of requests for {0} runs in {1} mls, requests {2}, ARTPR - {3}", _methodName, _requestsElapsedTime, _requestsSeen, averageStr));
        }

        public T Execute<T>(Func<T> func)
        {
            // Counted before the call, so a func that throws still counts while its time is never
            // added.
            _requestsSeen++;
            int time;
            T result = DebugHelper.PerformWithTimeMeasurement(func, out time);
            _logger.Debug(string.Format(@"Request for {0} runs in {1} mls", _methodName, time));
            _requestsElapsedTime += time;
            return result;
        }
    }
}
