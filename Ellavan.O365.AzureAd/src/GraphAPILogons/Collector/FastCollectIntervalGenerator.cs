/*
 * Computes the UTC time window for a sign-in collection run once, at construction, and GetInterval
 * hands it out unchanged on every call.
 */
using System;
using System.Diagnostics;
using Ellavan.O365.AzureAd.GraphApiLogons;

namespace Ellavan.O365.AzureAd.GraphAPILogons.Collector
{
    public class FastCollectIntervalGenerator
    {
        private DateTime _start;
        private DateTime _finish;

        public FastCollectIntervalGenerator(GraphApiLogonsCollectionSettings cfg, DateTime lastLogon)
        {
            _finish = DateTime.UtcNow;
            _start = lastLogon.ToUniversalTime();

            Trace.TraceInformation("Last logon is " + lastLogon.ToString("O"));

            // The check reads the original argument. A first run starts InitialBackIntervalSeconds
            // before now, while later runs begin IntersectionBackIntervalSeconds before the last
            // logon converted to UTC.
            if (lastLogon == DateTime.MinValue)
            {
                //no previous logons found - first-time processing
                _start = _finish.AddSeconds(-1 * cfg.InitialBackIntervalSeconds);
            }
            else
            {
                //some previous logons found. Subtract the intersection interval to avoid boundaries issue
                _start = _start.AddSeconds(-1 * cfg.IntersectionBackIntervalSeconds);
            }

            // do not allow requests with intervals greater than LowerDateLimitSeconds
            if ((_finish - _start).TotalSeconds > cfg.LowerDateLimitSeconds)
            {
                // Example: with LowerDateLimitSeconds at 86400 and a last logon three days ago,
                // start becomes exactly one day before finish, so older events are not requested.
                _start = _finish.AddSeconds(-1 * cfg.LowerDateLimitSeconds);
            }

            Trace.TraceInformation("Period is set to: start = " + _start.ToString("O") + " , end = " + _finish.ToString("O"));
        }

        public void GetInterval(out DateTime start, out DateTime finish)
        {
            start = _start;
            finish = _finish;
        }
    }
}
