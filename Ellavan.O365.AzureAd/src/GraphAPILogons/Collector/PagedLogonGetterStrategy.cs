/*
 * Plans a sequence of time windows for fetching logon records page by page, and resizes each
 * window according to how the previous page went. Initialize converts the bounds to UTC, loads the
 * tuning values from settings, clears the history and sets the first window. After that the caller
 * loops: GetNextPageParams hands out the current window, and RegisterResults reports whether that
 * request succeeded and how many records it returned. RegisterResults appends the outcome to a
 * bounded history and computes the next window. A failure retries from the same start with a
 * window cut by DecreaseIntervalKoef, down to the minimum width, at which point force is set. A
 * success moves forward with a small overlap and may double the width after a run of small
 * successful pages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

namespace Ellavan.O365.AzureAd.GraphApiLogons.Collector
{
    public class PagedLogonGetterStrategy : IPagedLogonGetterStrategy
    {
        /// <summary>
        /// A struct, so each copy stored in QueryResults is a snapshot: later changes to nextParams
        /// leave recorded history untouched.
        /// </summary>
        public struct NextQueryParams
        {
            public DateTime from;
            public DateTime to;
            /// <summary>
            /// Set when a failing window has shrunk to the minimum width; cleared once a forced
            /// page returns fewer than maxPageSize records.
            /// </summary>
            public bool force;
            /// <summary>
            /// True once the next window's start has reached or passed the collect-to time;
            /// GetNextPageParams then returns false.
            /// </summary>
            public bool finish;

            public override string ToString()
            {
                return string.Format(
@"NextQueryParams{{{0}-{1}; Force:{2}; Finish:{3}}}"
, from.ToString("dd.MM.yyyy HH:mm:ss"), to.ToString("dd.MM.yyyy HH:mm:ss"), force, finish);
            }

            public double IntervalSeconds
            {
                get
                {
                    return (to - from).TotalSeconds;
                }
            }
        }

        public class QueryResults
        {
            public NextQueryParams QueryParams;
            public bool Result;
            public int Count;
        }

        /// <summary>
        /// A successful forced page keeps force on while its count is at or above this value.
        /// </summary>
        public const int maxPageSize = 1000;

        DateTime datetimeFrom;
        DateTime datetimeTo;

        /// <summary>
        /// These are defaults only: Initialize overwrites every one of these tuning fields from
        /// settings.
        /// </summary>
        int getLowerDateLimitSeconds = 2592000;
        int getMaxIntervalSeconds = 10800;
        int getIntersectionBackIntervalSeconds = 3600;
        int getInitialBackIntervalSeconds = 172800;
        int getMinIntervalSeconds = 5;
        int getPerBatchIntersectionSeconds = 3;

        double getDecreaseIntervalKoef = 4.0;

        int getMaxHistoryLen = 64;
        int getGrowUpLimit = 300;
        double getIncreaseKoef = 2.0;
        int getGrowLastSuccessfullResults = 3;

        /// <summary>
        /// Oldest entries are dropped past getMaxHistoryLen; GrowEnable inspects only the newest
        /// getGrowLastSuccessfullResults entries.
        /// </summary>
        readonly List<QueryResults> queryResultsHistory = new List<QueryResults>();
        public List<QueryResults> QueryResultsHistory
        {
            get { return queryResultsHistory; }
        }

        /// <summary>
        /// Window for the next request: written by SetInitialQueryParams and
        /// CalculateQueryParameters, read by GetNextPageParams and copied into history by
        /// RegisterResults.
        /// </summary>
        NextQueryParams nextParams;
        

        private void SetInitialQueryParams()
        {
            // initial values
            nextParams.finish = false;
            nextParams.force = false;

            // MinValue means no start was given, so collection begins
            // getInitialBackIntervalSeconds before the end; with defaults that is 48 hours back,
            // with a first window of 10800 s (3 hours).
            if (datetimeFrom == DateTime.MinValue)
            {
                nextParams.from = datetimeTo.AddSeconds(-1 * getInitialBackIntervalSeconds);
                nextParams.to = nextParams.from.AddSeconds(getMaxIntervalSeconds);
            }
            else
            {
                nextParams.from = datetimeFrom;
                nextParams.to = nextParams.from.AddSeconds(getMaxIntervalSeconds);
                Trace.TraceInformation("FirstNextQueryParams:" + nextParams.ToString());
            }
        }

        private bool GrowEnable()
        {
            // Growth needs at least N entries, and each of the last N must have succeeded with at
            // most getGrowUpLimit records (defaults: last 3 pages, each at most 300).
            if (queryResultsHistory.Count < getGrowLastSuccessfullResults)
                return false;

            for (int i = 1; i <= getGrowLastSuccessfullResults; ++i)
            {
                QueryResults result = queryResultsHistory[queryResultsHistory.Count - i];

                if ((!result.Result) || (result.Count > getGrowUpLimit))
                    return false;
                continue;
            }

            return true;
        }

        private void CalculateQueryParameters()
        {

            // RegisterResults adds an entry before calling here, so on that path the list is never
            // empty.
            if (queryResultsHistory.Count == 0)
                throw new ArgumentException("queryResultsHistory is EMPTY");

            QueryResults last = queryResultsHistory.Last();

            Trace.TraceInformation(string.Format("LastPageResults:{0}", last.Count));

            if (!last.Result) // err response
            {
                Trace.TraceInformation("Request ERROR. nextParams will be decreased");
                Trace.TraceInformation(string.Format("LastQueryParams.IntervalSeconds:{0}", 
                    (last.QueryParams.to - last.QueryParams.from).TotalSeconds));

                nextParams.finish = false;
                TimeSpan span = last.QueryParams.to - last.QueryParams.from;

                // Example: a failed 10800 s window becomes 2700 s from the same start; a failed 20
                // s window gives 5, not above the 5 s minimum, so the window is set to 5 s and
                // forced.
                double newInterval = span.TotalSeconds / getDecreaseIntervalKoef;
                newInterval = Math.Floor(newInterval);

                nextParams.from = last.QueryParams.from;
                if (newInterval > getMinIntervalSeconds)
                {
                    nextParams.to = last.QueryParams.from.AddSeconds(newInterval);
                    nextParams.force = false;
                }
                else
                {
                    nextParams.to = last.QueryParams.from.AddSeconds(getMinIntervalSeconds);
                    nextParams.force = true;
                }

                Trace.TraceInformation(string.Format(
                    "NEW NextParams. newInterval={0}; newForce={1}", 
                    (nextParams.to - nextParams.from).TotalSeconds, nextParams.force));
            }
            else
            {
                // OK RESPONSES

                nextParams.from = last.QueryParams.to.AddSeconds(-1 * getPerBatchIntersectionSeconds);
                // The next window starts 3 s (default) before the previous end and keeps the
                // previous width, e.g. 00:00:00–03:00:00 is followed by 02:59:57–05:59:57.
                nextParams.to = nextParams.from.AddSeconds((last.QueryParams.to - last.QueryParams.from).TotalSeconds);
                nextParams.finish = nextParams.from >= datetimeTo;
                // Force carries over, and while it stays on the width is never grown.
                nextParams.force = last.QueryParams.force;

                if (nextParams.force)
                {
                    if(last.Count  < maxPageSize)
                        nextParams.force = false;

                }
                else if ((!nextParams.finish) && GrowEnable())
                {
                    Trace.TraceInformation("............ GrowEnabled");
                    Trace.TraceInformation(string.Format("LastQueryParams.IntervalSeconds:{0}",
                        (last.QueryParams.to - last.QueryParams.from).TotalSeconds));

                    double newInterval = ((last.QueryParams.to - last.QueryParams.from).TotalSeconds) * getIncreaseKoef;
                    newInterval = Math.Floor(newInterval);

                    nextParams.to = nextParams.from.AddSeconds(newInterval);

                    Trace.TraceInformation(string.Format(
                        "NEW NextParams. newInterval={0}; newForce={1}",
                        (nextParams.to - nextParams.from).TotalSeconds, nextParams.force));
                }
            }

            Trace.TraceInformation("EE NEXTPAGE QUERY PARAMS:" + nextParams.ToString());
        }

        public void Initialize(DateTime collectFrom, DateTime collectTo, GraphApiLogonsCollectionSettings settings)
        {
            Trace.TraceInformation(string.Format(
@"PagedLogonGetterStrategy.Initialize(
    CollectFrom:{0}
CollectTo:{1}
settings:{2}
)", 
collectFrom.ToString("dd.MM.yyyy HH:mm:ss"), collectTo.ToString("dd.MM.yyyy HH:mm:ss"), settings));

            // MinValue is kept exactly as the "no start" marker, so the check in
            // SetInitialQueryParams still matches after conversion.
            datetimeFrom = collectFrom == DateTime.MinValue ? DateTime.MinValue : collectFrom.ToUniversalTime();
            datetimeTo = collectTo.ToUniversalTime();

            // Clearing stops outcomes from an earlier run from enabling growth in this one.
            queryResultsHistory.Clear();

            getLowerDateLimitSeconds = settings.LowerDateLimitSeconds;
            getMaxIntervalSeconds = settings.MaxIntervalSeconds;
            getIntersectionBackIntervalSeconds = settings.IntersectionBackIntervalSeconds;
            getInitialBackIntervalSeconds = settings.InitialBackIntervalSeconds;
            getMinIntervalSeconds = settings.MinIntervalSeconds;

            getPerBatchIntersectionSeconds = settings.PerBatchIntersectionSeconds;
            getDecreaseIntervalKoef = settings.DecreaseIntervalKoef;

            getMaxHistoryLen = settings.MaxHistoryLen;
            getGrowUpLimit = settings.GrowUpLimit;
            getIncreaseKoef = settings.IncreaseKoef;

            getGrowLastSuccessfullResults = settings.GrowLastSuccessfullResults;

            SetInitialQueryParams();
        }


        public void RegisterResults(bool result, int collectedCount)
        {
            // Records the result against the window it belongs to, so call this once after each
            // request made with the values from GetNextPageParams.
            queryResultsHistory.Add(new QueryResults()
            {
                Count = collectedCount,
                Result = result,
                QueryParams = nextParams
            });

            // One entry is added per call, so removing one keeps the list at getMaxHistoryLen at
            // most.
            if (queryResultsHistory.Count > getMaxHistoryLen)
                queryResultsHistory.RemoveAt(0);

            CalculateQueryParameters();
        }

        /// <summary>
        /// The out values are filled even when it returns false.
        /// </summary>
        public bool GetNextPageParams(out DateTime dtFrom, out DateTime to, out bool force)
        {
            dtFrom = nextParams.from;
            to = nextParams.to;
            force = nextParams.force;
            return !nextParams.finish;
        }
    }

}
