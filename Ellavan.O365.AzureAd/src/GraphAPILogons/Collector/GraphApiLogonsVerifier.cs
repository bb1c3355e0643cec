/*
 * Collects sign-in logs into a file repository by splitting the work into time intervals that run
 * in parallel on a thread pool. Each run builds a fixed "right" interval near the collect start.
 * After a first collect it also builds a floating "left" interval sized from the history. Both
 * pass through the interval validator. Each interval gets its own cache of stored events and its
 * own file processor, and CollectInterval runs on a pool thread and records its result in a shared
 * params object. Once all tasks are waited on, floating intervals are marked succeeded or failed,
 * and HandleFailedCollections runs the stored failed list through the same path.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Ellavan.Common.AzureApi.GraphApi.GraphReports;
using Ellavan.Common.Services.Threading;
using Ellavan.O365.AzureAd.Utils;

namespace Ellavan.O365.AzureAd.GraphApiLogons.Collector
{
    public class GraphApiLogonsVerifier
    {
        /// <summary>
        /// Filter for sign in log
        /// </summary>
        private GraphApiLogonsFilter filter;
        /// <summary>
        /// Get whole page of sign in logs by one request;
        /// </summary>
        private IPagedLogonGetter logonGetter;
        private GraphApiLogonsFailedIntervalsProcessor failedIntervalsProcessor;
        private LogonRepositoryManager repository;
        private string repositoryPath;
        private GraphApiLogonsVerifierSettings settings;
        /// <summary>
        /// The constructor loads this list and CollectLogons reloads it. HandleFailedCollections
        /// runs whichever list is current.
        /// </summary>
        private List<GraphApiCollectInterval> failedIntervals;
        private GraphApiLogonIntervalValidator intervalValidator;
        private GraphApiLogonsVerifierHistory history;
        /// <summary>
        /// Captured once in UTC at construction, so every BuildCollectIntervals call on this
        /// instance measures its offsets from the same moment.
        /// </summary>
        private readonly DateTime collectStartTime;

        /// <summary>Constructor</summary>

        public GraphApiLogonsVerifier(
          IPagedLogonGetter getter,
          GraphApiLogonsFilter filter,
          GraphApiLogonsVerifierSettings settings,
          GraphApiLogonsVerifierHistory history,
          LogonRepositoryManager repository,
          GraphApiLogonIntervalValidator validator,
          GraphApiLogonsFailedIntervalsProcessor failedProcessor,
          string repositoryPath)
        {
            this.collectStartTime = DateTime.UtcNow;
            this.filter = filter;
            this.logonGetter = getter;
            this.repositoryPath = repositoryPath;
            this.settings = settings;
            this.history = history;
            this.repository = repository;
            this.intervalValidator = validator;
            this.failedIntervalsProcessor = failedProcessor;
            // Clears temporary files under the temp_storage_path key before any collect. Each file
            // event processor is given the same key.
            this.repository.DeleteTempFiles("temp_storage_path");
            this.failedIntervals = failedProcessor.ReadFailedIntervals();
        }

        /// <summary>Collect logons to file repository file storage</summary>
        public void CollectLogons()
        {
            Trace.TraceInformation("start collecting logons");
            // Reread before the intervals are built, so the list that HandleFailedCollections uses
            // reflects the stored failed intervals at this point.
            this.failedIntervals = this.failedIntervalsProcessor.ReadFailedIntervals();
            List<GraphApiCollectInterval> collectIntervals = this.BuildCollectIntervals(this.collectStartTime, this.history);
            this.RunCollectors(collectIntervals);
            Trace.TraceInformation("finish collecting logons");
        }

        private List<GraphApiCollectInterval> BuildCollectIntervals(DateTime collectStart, GraphApiLogonsVerifierHistory collectHistory)
        {
            List<GraphApiCollectInterval> list = new List<GraphApiCollectInterval>();
            // Both offsets are subtracted from collectStart. With a start offset of 600 and an end
            // offset of 60, a collect at 12:00:00 gives 11:50:00 to 11:59:00. IsFloat false keeps
            // this interval out of failed-interval tracking.
            GraphApiCollectInterval intervalRight = new GraphApiCollectInterval()
            {
                IsFloat = false,
                TryCount = 0,
                Start = collectStart.AddSeconds((double)(-1 * this.settings.RightIntervalStartOffsetSeconds)),
                End = collectStart.AddSeconds((double)(-1 * this.settings.RightIntervalEndOffsetSeconds))
            };
            if (this.intervalValidator.ValidateDates(intervalRight))
            {
                Trace.TraceInformation(string.Format("adding right interval: {0}", (object)intervalRight));
                list.Add(intervalRight);
            }
            else
                Trace.TraceInformation("right interval is incorrect, it will be ignored");
            // A LastCollectStart of MinValue means there was no earlier collect, so only the right
            // interval is built.
            if (collectHistory.LastCollectStart > DateTime.MinValue)
            {
                GraphApiCollectInterval intervalLeft = new GraphApiCollectInterval()
                {
                    IsFloat = true,
                    TryCount = 0
                };
                int leftWindowSeconds = Math.Abs(this.settings.LeftIntervalStartOffsetSeconds - this.settings.LeftIntervalEndOffsetSeconds);
                // Elapsed time since the last collect, rounded up to whole seconds and made
                // positive.
                int elapsedSeconds = Math.Abs((int)Math.Ceiling((DateTime.Now - collectHistory.LastCollectStart).TotalSeconds));
                int missedSeconds = 0;
                // A gap longer than the left window moves the start back by the excess. With a
                // 3600 s window and 5000 s elapsed, 1400 s are added.
                if (elapsedSeconds > leftWindowSeconds)
                {
                    missedSeconds = elapsedSeconds - leftWindowSeconds;
                    Trace.TraceInformation(string.Format("add {0} seconds to left interval to compensate missed time", (object)missedSeconds));
                }
                // Start moves back by the start offset, the intersection and the missed seconds,
                // and End moves later by the intersection. With offsets of 7200 and 3600, an
                // intersection of 60 and nothing missed, the interval runs from collectStart−7260
                // s to collectStart−3540 s.
                intervalLeft.Start = collectStart.AddSeconds((double)(-1 * this.settings.LeftIntervalStartOffsetSeconds - this.settings.LeftIntervalIntersectionSeconds - missedSeconds));
                intervalLeft.End = collectStart.AddSeconds((double)(-1 * this.settings.LeftIntervalEndOffsetSeconds + this.settings.LeftIntervalIntersectionSeconds));
                if (this.intervalValidator.ValidateDates(intervalLeft))
                {
                    Trace.TraceInformation(string.Format("adding left interval: {0}", (object)intervalLeft));
                    list.Add(intervalLeft);
                }
                else
                    Trace.TraceInformation("left interval is incorrect, it will be ignored");
            }
            else
                Trace.TraceInformation("left interval will be skipped because this is first collect");
            return list;
        }

        private void RunCollectors(List<GraphApiCollectInterval> intervals)
        {
            Trace.TraceInformation("run collectors");
            // Records each started task with its state, so the finally block can wait on them and
            // the result loop can read them.
            List<TuplePair<AsyncTaskRunner, IntervalCollectParams>> threadList = new List<TuplePair<AsyncTaskRunner, IntervalCollectParams>>();
            try
            {
                SmartThreadPool smartThreadPool = SmartThreadPool.CreateThreadPool(this.settings.ThreadPoolSize, ApartmentState.MTA);
                foreach (GraphApiCollectInterval interval in intervals)
                {
                    // A new cache per interval, filled from the repository for exactly this
                    // interval's range before its task starts.
                    GraphApiLogonsRecentCollectedCache cache = new GraphApiLogonsRecentCollectedCache(this.repositoryPath);
                    cache.ReadToCache(this.repository, interval.Start, interval.End);
                    AsyncTaskRunner asyncTaskRunner = new AsyncTaskRunner((IThreadPool)smartThreadPool);
                    IntervalCollectParams intervalCollectParams = new IntervalCollectParams();
                    intervalCollectParams.Interval = interval;
                    intervalCollectParams.Processor = new GraphApiLogonsFileEventProcessor(this.repositoryPath, "temp_storage_path", cache, this.filter);
                    IntervalCollectParams state = intervalCollectParams;
                    // The same state object is kept in threadList, so CollectResult can be read
                    // after Wait.
                    asyncTaskRunner.Start<IntervalCollectParams>(new Action<IntervalCollectParams>(this.CollectInterval), state);
                    threadList.Add(new TuplePair<AsyncTaskRunner, IntervalCollectParams>(asyncTaskRunner, state));
                }
            }
            finally
            {
                // Waits on every task that started, even if scheduling a later interval threw.
                // Exceptions rethrown from CollectInterval that reach here are only traced.
                foreach (TuplePair<AsyncTaskRunner, IntervalCollectParams> tuplePair in threadList)
                {
                    try
                    {
                        tuplePair.Item1.Wait();
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceWarning(string.Format("thread for interval {0} &ndash; {1} throws exception ", (object)tuplePair.Item2.Interval.Start, (object)tuplePair.Item2.Interval.End) + ex?.ToString());
                    }
                }
            }
            // Only floating intervals are recorded. A task that threw or whose getter failed has
            // CollectResult false, so its interval is added as failed.
            foreach (TuplePair<AsyncTaskRunner, IntervalCollectParams> tuplePair in threadList)
            {
                if (tuplePair.Item2.Interval.IsFloat)
                {
                    if (tuplePair.Item2.CollectResult)
                        this.failedIntervalsProcessor.SucceedInterval(tuplePair.Item2.Interval);
                    else
                        this.failedIntervalsProcessor.AddFailedInterval(tuplePair.Item2.Interval);
                }
            }
            Trace.TraceInformation("save collecting logons history and clean repository directory");
        }

        public void HandleFailedCollections()
        {
            Trace.TraceInformation("start collecting logons in failed intervals");
            this.RunCollectors(this.failedIntervals);
            Trace.TraceInformation("finish collecting logons in failed intervals");
        }

        /// <summary>
        /// Runs on a pool thread. CollectResult becomes true only after HandleBatch returns. A
        /// getter error leaves it false without throwing. An exception stores its message, sets the
        /// result false and rethrows.
        /// </summary>
        private void CollectInterval(IntervalCollectParams e)
        {
            try
            {
                Trace.TraceInformation(string.Format("start collecting {0}", (object)e.Interval));
                // Always asks for all pages (force true).
                if (!this.logonGetter.GetWholePage(e.Interval.Start, e.Interval.End, true, out System.Collections.Generic.IEnumerable<LogonEventRestricted> logons))
                {
                    Trace.TraceWarning(string.Format("logon getter return error for interval {0} &ndash; {1}", (object)e.Interval.Start, (object)e.Interval.End));
                }
                else
                {
                    Trace.TraceInformation(string.Format("{0} event getted", (object)logons.Count<LogonEventRestricted>()));
                    e.Processor.HandleBatch(logons);
                    e.CollectResult = true;
                    Trace.TraceInformation(string.Format("{0} event successfully handled", (object)e.Processor.TotalEventWritten));
                }
                Trace.TraceInformation(string.Format("finish collecting {0}", (object)e.Interval));
            }
            catch (Exception ex)
            {
                Trace.TraceError(string.Format("logons collect task in interval {0} failed with error {1}", (object)e.Interval, (object)ex));
                e.errorText = ex.Message;
                e.CollectResult = false;
                throw;
            }
        }

        /// <summary>
        /// Shared between the scheduling thread and one worker. CollectResult is volatile because
        /// the worker writes it and RunCollectors reads it after Wait.
        /// </summary>
        internal class IntervalCollectParams
        {
            internal GraphApiCollectInterval Interval;
            internal GraphApiLogonsFileEventProcessor Processor;
            internal volatile bool CollectResult;
            internal string errorText;
        }
    }
}
