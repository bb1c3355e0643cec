using System;
using System.Collections;
using System.Collections.Generic;
using WaitHandle = System.Threading.WaitHandle;
using System.Globalization;
using System.Text;
using Ellavan.Spa.Common.Core.Health;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Core.Configurations.Interfaces;
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using Common.Logging;

namespace Ellavan.Spa.Common.Core.Tasks
{
    /// <summary>
    /// Represents <see cref="IHealthDataProvider"/> object wrapper.
    /// </summary>
    public class HealthProviderProxy : DataSetWriterProxy<LogEventInfo>, IHealthDataProvider
    {
        /// <summary>
        /// Errors and warnings are kept as flags in one volatile field, so both properties read a
        /// single consistent value; setters do read-modify-write without a lock.
        /// </summary>
        private volatile HasEvents _hasEvents;
        private readonly IHealthDataProvider _subject;
        /// <summary>
        /// Each exclusion set has its own lock, so replacing the configured list never blocks
        /// updates to the custom list.
        /// </summary>
        private readonly ILockPolicy _customConfigExcludeEventsLock = new MonitorResourceLock();
        private readonly ILockPolicy _customExcludeEventsLock = new MonitorResourceLock();
        private readonly HashSet<int> _customConfigExcludeEvents = new HashSet<int>();
        private readonly HashSet<int> _customExcludeEvents = new HashSet<int>();

        /// <summary>
        /// Creates an instance of <see cref="HealthProviderProxy"/> class.
        /// </summary>
        /// <param name="subject"><see cref="IHealthDataProvider"/> object instance.</param>
        /// <param name="owns">Indiccates whether to pass an ownership for wrapping instance to the new <see cref="HealthProviderProxy"/> instance.</param>
        /// <summary>A proxy that does not own the provider (170, 171, 172 hand in a shared one).</summary>
        public HealthProviderProxy(IHealthDataProvider subject)
            : this(subject, false)
        {
        }

        public HealthProviderProxy(IHealthDataProvider subject, bool owns)
            : base((IDataSetWriter<LogEventInfo>)subject, owns)
        {
            _subject = subject;
        }

        private static readonly ILog _log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Makes notification about added event and provides HealthDataProvider functionality.
        /// </summary>
        /// <param name="source">The log event.</param>
        protected override void AppendRecordCore(LogEventInfo source)
        {
            if (source == null)
                throw new ArgumentNullException("source");

            // Excluded events do not affect HasErrors or HasWarnings, yet they are still passed on
            // to the wrapped writer below.
            if (!IsExcluded(source.Id))
                AddEventLevel(source.Level);
            else if (_log.IsTraceEnabled)
                _log.TraceFormat(CultureInfo.InvariantCulture, "Log event is skipped because it marked as excluded: {0}", source.GetString());

            // Runs for every non-null event, excluded or not, so the underlying store keeps the
            // full log.
            base.AppendRecordCore(source);
        }

        /// <summary>
        /// Saves information about event level.
        /// </summary>
        /// <param name="level">The <see cref="LogEventLevel"/> instance.</param>
        public void AddEventLevel(LogEventLevel level)
        {
            // Error and Fatal both set the error flag; the flag only ever moves from false to true
            // here, and only Reset clears it.
            if (level == LogEventLevel.Error || level == LogEventLevel.Fatal)
            {
                // Checking first avoids rewriting the field and logging again for every later
                // error.
                if (!HasErrors)
                {
                    SetHasErrors(true);
                    _log.Debug("HealthProviderProxy: An error event detected.");
                }
            }

            // Warn is the only level that sets the warning flag; Info, Debug and Trace leave both
            // flags unchanged.
            if (level == LogEventLevel.Warn && !HasWarnings)
            {
                SetHasWarnings(true);
                _log.Debug("HealthProviderProxy: A warning event detected.");
            }
        }

        /// <summary>
        /// Gets a value that indicates whether any Error logs were registered.
        /// </summary>
        public bool HasErrors
        {
            get
            {
                return (_hasEvents & HasEvents.Errors) != 0;
            }
        }

        private void SetHasErrors(bool value)
        {
            // Example: with Warnings already set (0x02), setting errors gives 0x03 and clearing
            // them gives 0x02 again.
            _hasEvents = value
                ? _hasEvents | HasEvents.Errors
                : RemoveFlag(_hasEvents, HasEvents.Errors);
        }

        /// <summary>
        /// Gets a value that indicates whether any Warn logs were registered.
        /// </summary>
        public bool HasWarnings
        {
            get
            {
                return (_hasEvents & HasEvents.Warnings) != 0;
            }
        }

        private void SetHasWarnings(bool value)
        {
            _hasEvents = value
                ? _hasEvents | HasEvents.Warnings
                : RemoveFlag(_hasEvents, HasEvents.Warnings);
        }

        /// <summary>
        /// Resets information about event level.
        /// </summary>
        public void Reset()
        {
            // Clears both flags at once; exclusion sets are left as they are.
            _hasEvents = HasEvents.None;
            _log.Debug("HealthProviderProxy: cache cleared.");
        }

        /// <summary>
        /// Returns a dictionary that contains a number of records for each severity level.
        /// </summary>
        /// <returns>The dictionary with number of records for log levels.</returns>
        public IDictionary<LogEventLevel, uint> GetLogEventsSummary()
        {
            return _subject.GetLogEventsSummary();
        }

        /// <summary>
        /// Updates the status of the DefaultDataCollection task.
        /// </summary>
        /// <param name="status">The DefaultDataCollection task status.</param>
        /// <param name="clearReportedLogLevelEvents">The log levels whose reported events are to be cleared.</param>
        public HealthData SetDefaultDataCollectionTaskStatus(TaskStatus status, HashSet<LogEventLevel> clearReportedLogLevelEvents)
        {
            return _subject.SetDefaultDataCollectionTaskStatus(status, clearReportedLogLevelEvents);
        }

        public bool IsDailyTaskHasBeenCompleted()
        {
            return _subject.IsDailyTaskHasBeenCompleted();
        }

        /// <summary>
        /// Updates the status of the SynchronizationTaskStatus task.
        /// </summary>
        /// <param name="status">The Synchronization task status.</param>
        /// <param name="clearReportedLogLevelEvents">The log levels whose reported events are to be cleared.</param>
        public HealthData SetSynchronizationTaskStatus(TaskStatus status, HashSet<LogEventLevel> clearReportedLogLevelEvents)
        {
            return _subject.SetSynchronizationTaskStatus(status, clearReportedLogLevelEvents);
        }

        public bool IsSynchronizationTaskHasBeenCompleted()
        {
            return _subject.IsSynchronizationTaskHasBeenCompleted();
        }

        /// <summary>
        /// Deletes all log events.
        /// </summary>
        public void ClearLogEvents()
        {
            _subject.ClearLogEvents();
        }

        public HashSet<LogEventLevel> SetReportedLogLevels(HashSet<LogEventLevel> levels)
        {
            var reportedLevels = _subject.SetReportedLogLevels(levels);
            // With no warning seen since the last Reset, Warn is dropped from what the store
            // returns, so it is not reported.
            if (!HasWarnings)
                reportedLevels.Remove(LogEventLevel.Warn);
            return reportedLevels;
        }

        public HashSet<LogEventLevel> SetNotReportedLogLevels(HashSet<LogEventLevel> levels)
        {
            return _subject.SetNotReportedLogLevels(levels);
        }

        public HashSet<LogEventLevel> GetNotReportedLogLevels()
        {
            return _subject.GetNotReportedLogLevels();
        }

        public void ClearReportedLogLevelEvents(HashSet<LogEventLevel> clearLogLevels)
        {
            _subject.ClearReportedLogLevelEvents(clearLogLevels);
        }

        /// <summary>
        /// Gets or sets the value that indicates what log events should be excluded from the task status evaluation.
        /// </summary>
        public ExcludeEventsFilter ExcludeFilter
        {
            get { return _subject.ExcludeFilter; }
            set
            {
                // Null is rejected before the store is touched, so the store and the local copy
                // never diverge on a null filter.
                if (value == null)
                    throw new ArgumentNullException("value");
                _subject.ExcludeFilter = value;
                // The local copy is replaced, not merged, so IDs from an earlier filter stop being
                // excluded.
                AddUniqueExcludeEvents(value.ExcludeEvents);
            }
        }

        private void AddUniqueExcludeEvents(HashSet<int> values)
        {
            Utils.ExecuteWithLock(_customConfigExcludeEventsLock, () => _customConfigExcludeEvents.Assign(values));
        }

        /// <summary>
        /// Gets or sets unique items set which keeps custom ExcludeEvents.
        /// </summary>
        public HashSet<int> CustomExcludeEvents
        {
            // Returns a copy taken under the lock, so callers can change it without affecting
            // exclusion checks.
            get { return Utils.ExecuteWithLock(_customExcludeEventsLock, () => new HashSet<int>(_customExcludeEvents)); }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                // Replaces the whole set under the lock; an empty set turns off custom exclusions.
                Utils.ExecuteWithLock(_customExcludeEventsLock, () => _customExcludeEvents.Assign(value));
            }
        }

        /// <summary>
        /// Deletes the storage.
        /// </summary>
        public void Delete()
        {
            _subject.Delete();
        }

        private bool IsExcluded(int eventId)
        {
            // The configured set is checked first; the custom lock is taken only when the ID is
            // not found there.
            return Utils.ExecuteWithLock(_customConfigExcludeEventsLock, () => _customConfigExcludeEvents.Contains(eventId)) ||
                   Utils.ExecuteWithLock(_customExcludeEventsLock, () => _customExcludeEvents.Contains(eventId));
           
        }

        [Flags]
        private enum HasEvents
        {
            None = 0x0,
            Errors = 0x01,
            Warnings = 0x02,
            All = Errors | Warnings
        }

        /// <summary>
        /// Example: clearing Errors from All (0x03) gives 0x03 &amp; ~0x01 = 0x02.
        /// </summary>
        private static HasEvents RemoveFlag(HasEvents list, HasEvents flag)
        {
            return list & ~flag;
        }
    }
}
