using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Common.Logging;
using Ellavan.Spa.Common.Core.HostHealth;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Core.Tasks;
using Ellavan.Spa.Common.Data;

namespace Ellavan.Spa.Common.Core.Health
{
    using TaskStatus = Ellavan.Spa.Common.Core.Tasks.TaskStatus;

    /// <summary>
    /// Decorated class that provides access to the component-related work health data.
    /// </summary>
    public sealed class HealthDataProvider : DataSetWriterProxy<LogEventInfo>, IHealthDataProvider
    {
        #region Fields 

        private static readonly ILog logger = LogManager.GetCurrentClassLogger();

        private readonly ILockPolicy lockPolicy;
        private HealthData healthData;
        
        private readonly IStorageAccessor<HealthData> healthDataStorageAccessor;
        private volatile bool onSaveThrowsException;

        private ExcludeEventsFilter excludeFilter;

        #endregion
        #region .ctor
        
        /// <summary>
        /// Initializes a new instance of the <see cref="HealthDataProvider"/> class.
        /// </summary>
        /// <param name="accessor">The repository for writing component health information.</param>
        /// <param name="lazyLoading">Whether to use lazy initialization.</param>
        /// <param name="logWriter">
        /// Logging data writer with storage mechanism abstraction <see cref="LogEventInfo"/>.
        /// </param>
        /// <param name="lockPolicy">
        /// Specifies the strategy of thread synchronization while accessing the component health data.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// Either "accessor" or "lockPolicy" is <see langword="null" />.
        /// </exception>
        public HealthDataProvider(IStorageAccessor<HealthData> accessor,
            bool lazyLoading,
            ResourceWrapper<IDataSetWriter<LogEventInfo>> logWriter,
            ILockPolicy lockPolicy)
            : base(logWriter)
        {
            if (null == accessor)
                throw new ArgumentNullException(nameof(accessor));

            if (null == lockPolicy)
                throw new ArgumentNullException(nameof(lockPolicy));

            healthDataStorageAccessor = accessor;
            this.lockPolicy = lockPolicy;

            excludeFilter = new ExcludeEventsFilter();

            OnSaveThrowsException = false;
            // With lazy loading the file is read on first use rather than here, so a read failure
            // surfaces at that first call.
            healthData = lazyLoading ? null : healthDataStorageAccessor.Get();
        }

        private HealthData GetActualHealthData()
        {
            // If the store returns nothing, a new current-version record is cached and used; it
            // reaches storage only on the next save.
            return healthData ?? (healthData = healthDataStorageAccessor.Get() ?? new HealthData(HealthData.GetCurrentVersion()));
        }

        #endregion
        #region IHealthDataProvider methods

        #region IDataSetWriter<T> methods
        
        /// <seealso cref="IDataSetWriter{T}.Delete()"/>
        public void Delete()
        {
            using (AutoLock locker = new AutoLock(lockPolicy))
            {
                healthDataStorageAccessor.Delete();
                healthData = null;
            }
        }

        #endregion
        #region Public methods

        /// <summary>
        /// Sets log levels for properly event processing  during health control while executing default data collection task.
        /// </summary>
        /// <param name="levels">The container with logging event levels that should be properly reported.</param>
        /// <returns>
        /// The container with log levels that were really processed. For all this log level reported events will be cleaned during
        /// default data collection task.
        /// </returns>
        /// <exception cref="ArgumentNullException">The received parameter value is <see langword="null"/>.</exception>
        public HashSet<LogEventLevel> SetReportedLogLevels(HashSet<LogEventLevel> levels)
        {
            if (null == levels)
                throw new ArgumentNullException(nameof(levels));

            HashSet<LogEventLevel>  processedLevels = new HashSet<LogEventLevel>();

            // The lock covers both the read and the save, so a concurrent event cannot add a level
            // between the removal and the write.
            using(AutoLock locker = new AutoLock(lockPolicy))
            {
                bool isDataChanged = false;

                HealthData healthData = GetActualHealthData();

                foreach (var level in levels)
                {
                    var reporteLevels = healthData.NotReportedLogLevels;

                    // Only levels that are actually pending count as processed. Levels that are
                    // not pending are skipped, and an empty input returns an empty set and does
                    // not save.
                    if (reporteLevels.Contains(level))
                    {
                        processedLevels.Add(level);
                        reporteLevels.Remove(level);
                        isDataChanged = true;
                    }
                }

                // The store is written only when at least one level was removed, which avoids a
                // file write on every call.
                if (isDataChanged)
                    SaveHealthData(healthData);
            }

            return processedLevels;
        }

        /// <summary>
        /// Sets log levels for which there is no need for properly event processing during health control while
        /// executing default data collection task.
        /// </summary>
        /// <param name="levels">The container with logging event levels that shouldn't be processed properly.</param>
        /// <returns>
        /// The container with log levels that were really set. For all this log level reported events will not cleaned during
        /// default data collection task.
        /// </returns>
        /// <exception cref="ArgumentNullException">The received parameter value is <see langword="null"/>.</exception>
        public HashSet<LogEventLevel> SetNotReportedLogLevels(HashSet<LogEventLevel> levels)
        {
            if (null == levels)
                throw new ArgumentNullException(nameof(levels));

            HashSet<LogEventLevel> processedLevels = new HashSet<LogEventLevel>();

            using (AutoLock locker = new AutoLock(lockPolicy))
            {
                bool isDataChanged = false;

                foreach (var level in levels)
                {
                    HashSet<LogEventLevel> reportedLevels = GetActualHealthData().NotReportedLogLevels;

                    // A level that is already pending is not returned again, so the result holds
                    // only the levels newly added by this call.
                    if (reportedLevels.Contains(level) == false)
                    {
                        processedLevels.Add(level);
                        reportedLevels.Add(level);
                        isDataChanged = true;
                    }
                }

                if (isDataChanged)
                    SaveHealthData(GetActualHealthData());
            }

            return processedLevels;
        }

        /// <summary>
        /// Get levels that latest log related events level should be ignored.
        /// </summary>
        /// <returns>
        /// The container with log levels that latest log related events level should be ignored. 
        /// </returns>
        public HashSet<LogEventLevel> GetNotReportedLogLevels()
        {
            HashSet<LogEventLevel> notReportedLevels;

            using (AutoLock locker = new AutoLock(lockPolicy))
            {
                // A copy is returned so that callers can iterate it outside the lock without
                // racing the writers.
                notReportedLevels = new HashSet<LogEventLevel>(GetActualHealthData().NotReportedLogLevels);
            }

            return notReportedLevels;
        }

        /// <summary>
        /// Clears log events of the specified levels from the component health information container.
        /// </summary>
        /// <param name="clearLogLevels">
        /// Levels of log events that should be cleaned from the component health inforamation container. 
        /// </param>
        public void ClearReportedLogLevelEvents(HashSet<LogEventLevel> clearLogLevels)
        {
            using (AutoLock locker = new AutoLock(lockPolicy))
            {
                HealthData healthData = GetActualHealthData();

                // The store is written only when the helper reports that a count was actually
                // removed.
                if (ClearLogEventsByLogLevelInternal(healthData, clearLogLevels))
                    SaveHealthData(healthData);
            }
        }

        /// <summary>
        /// Gets the information about events grouped by log levels.
        /// </summary>
        /// <returns>The container with logging carrier summary.</returns>
        public IDictionary<LogEventLevel, uint> GetLogEventsSummary()
        {
            IDictionary<LogEventLevel, uint> logEventsSummary;

            using (AutoLock lockerd = new AutoLock(lockPolicy))
            {
                // A snapshot copy is returned for the same reason: the live dictionary changes
                // under the lock.
                logEventsSummary = new Dictionary<LogEventLevel, uint>(GetActualHealthData().LogEventsSummary);
            }

            return logEventsSummary;
        }

        /// <summary>
        /// Sets data synchronization task status.
        /// </summary>
        /// <param name="status">The task status.</param>
        /// <param name="clearReportedLogLevelEvents">
        /// Levels of log events that should be cleaned from the component health inforamation container. 
        /// </param>
        /// <returns>The object that defines the health control data that was changed.</returns>
        public HealthData SetSynchronizationTaskStatus(TaskStatus status, HashSet<LogEventLevel> clearReportedLogLevelEvents)
        {
            bool isChanged = false;

            using(AutoLock locker = new AutoLock(lockPolicy))
            {
                HealthData healthData = GetActualHealthData();

                // The snapshot is taken before any change, so the caller receives the state as it
                // was before this call.
                HealthData result = new HealthData(healthData);

                // Any status other than Completed leaves the flag unchanged; a completed flag is
                // never reset here.
                if (status == TaskStatus.Completed)
                {
                    if (healthData.IsSynchronizationTaskHasBeenCompleted == false)
                    {
                        healthData.IsSynchronizationTaskHasBeenCompleted = true;
                        isChanged = true;
                    }
                }

                // The bitwise OR makes the clearing run even when the flag has already changed,
                // and a save happens if either step changed data.
                isChanged |= ClearLogEventsByLogLevelInternal(healthData, clearReportedLogLevelEvents);

                if (isChanged)
                    SaveHealthData(healthData);

                return result;
            }
        }

        /// <summary>
        /// Sets health data for default data collection tasks.
        /// </summary>
        /// <param name="status">The default data collection task status.</param>
        /// <param name="clearReportedLogLevelEvents">
        /// Levels of log events that should be cleaned from the component health inforamation container. 
        /// </param>
        /// <returns>The object that defines the health control data that was changed.</returns>
        public HealthData SetDefaultDataCollectionTaskStatus(TaskStatus status, HashSet<LogEventLevel> clearReportedLogLevelEvents)
        {
            bool isChanged = false;
            HealthData previouslyData;

            using(AutoLock locker = new AutoLock(lockPolicy))
            {
                HealthData healthData = GetActualHealthData();

                // The copy is taken before the flag or the counts are touched, so the return value
                // reflects the earlier state.
                previouslyData = new HealthData(healthData);
                
                if (status == TaskStatus.Completed)
                {
                    if (healthData.IsDefaultDataColletionTaskHasBeenCompleted == false)
                    {
                        healthData.IsDefaultDataColletionTaskHasBeenCompleted = true;
                        isChanged = true;
                    }
                }

                isChanged |= ClearLogEventsByLogLevelInternal(healthData, clearReportedLogLevelEvents);

                if (isChanged)
                    SaveHealthData(healthData);

                return previouslyData;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the default data collection task is completed or not.
        /// </summary>
        /// <returns>true if the default data collection task is completed; otherwise, false.</returns>
        public bool IsDailyTaskHasBeenCompleted()
        {
            bool result;

            using(AutoLock locker = new AutoLock(lockPolicy))
            {
                result = GetActualHealthData().IsDefaultDataColletionTaskHasBeenCompleted;
            }

            return result;
        }

        /// <summary>
        /// Gets a value indicating whether the synchronizaton task is executed or not.
        /// </summary>
        /// <returns>true if the synchronization task is executed; otherwise, false.</returns>
        public bool IsSynchronizationTaskHasBeenCompleted()
        {
            bool result;

            using (AutoLock locker = new AutoLock(lockPolicy))
            {
                result = GetActualHealthData().IsSynchronizationTaskHasBeenCompleted;
            }

            return result;
        }

        /// <summary>
        /// Clears log event records from the carrier.
        /// </summary>
        public void ClearLogEvents()
        {
            using(AutoLock locker = new AutoLock(lockPolicy))
            {
                // The check avoids a file write when there is nothing to clear.
                if (GetActualHealthData().LogEventsSummary.Any())
                {
                    GetActualHealthData().LogEventsSummary.Clear();

                    SaveHealthData(GetActualHealthData());
                }
            }
        }

        /// <summary>
        /// Sets ignore filter for appropriate event registration.
        /// </summary>
        /// <value>
        /// Filter that defines the events that should be ignored when component health data is evaluated.
        /// </value>
        /// <exception cref="ArgumentNullException">The received parameter value is <see langword="null"/>.</exception>
        public ExcludeEventsFilter ExcludeFilter
        {
            get
            {
                ExcludeEventsFilter result;

                using (AutoLock locker = new AutoLock(lockPolicy))
                {
                    // A clone is handed out so that a caller cannot change the filter the writer
                    // reads under the lock.
                    result = excludeFilter.Clone();
                }

                return result;
            }
            set
            {
                if (null == value)
                    throw new ArgumentNullException(nameof(value));

                using (AutoLock locker = new AutoLock(lockPolicy))
                {
                    // The assigned filter is cloned, so later changes to the caller's object have
                    // no effect.
                    excludeFilter = value.Clone();
                }
            }
        }

        /// <summary>
        /// Indicates that there is the need to avoid using of this component when expected problem occurs.
        /// </summary>
        /// <remarks>
        /// If it is true and one of the storage accessors methods throws exception it will be rethrown. 
        /// Otherwise exception message will be pushed to logging facility and health data provider will try to work without this feature.
        /// </remarks>
        public bool OnSaveThrowsException
        {
            get { return onSaveThrowsException; }
            set { onSaveThrowsException = value; }
        }

        #endregion
        #endregion
        #region DataSetWriterProxy<LogEventInfo> methods

        /// <seealso cref="DataSetWriterProxy{T}.AppendRecordCore"/>
        protected override void AppendRecordCore(LogEventInfo source)
        {
            // NOTE: Awkward design, but the decision to do this is not our. 
            // Components that use this class api historically are written in C++.
            // And they don't support the concept of exceptions handling. So, as it's the rule let's write it in that way.            
            if (null == source)
                throw new ArgumentNullException(nameof(source));

            bool isIgnoredEvent = false;

            using (AutoLock locker = new AutoLock(lockPolicy))
            {
                var excludeEvents = excludeFilter.ExcludeEvents;
                // An excluded event id changes no counts and no pending levels, and it is not
                // passed on to the wrapped writer.
                isIgnoredEvent = excludeEvents.Contains(source.Id);
       
                if (isIgnoredEvent == false)
                {
                    var healthData = GetActualHealthData();

                    // NOTE: Increment the event count by one per log type
                    healthData.LogEventsSummary.AddOrUpdate(source.Level, 1u, (level, number) => ++number);
                    
                    var notReportableEvents = excludeFilter.NotReportedEvents;
                    var isNotReportableEvent = notReportableEvents.Contains(source.Id);
     
                    // Events listed as not reported are still counted, but they do not mark their
                    // level as pending report.
                    if (isNotReportableEvent == false)
                    {
                        healthData.NotReportedLogLevels.Add(source.Level);
                    }
                    else
                    {
                        logger.TraceFormat(CultureInfo.InvariantCulture,
                            "Event \"{0}\" is ignored for component health control due to custom settings preparation."
                            , LogUtils.GetString(source));
                    }

                    // Every event that is not excluded causes a write to the store, whether or not
                    // the level was already pending.
                    SaveHealthData(healthData);
                }
            }

            // The wrapped writer is called outside the lock, so its own work does not hold up
            // health data access.
            if (isIgnoredEvent == false)
                base.AppendRecordCore(source);
            else
            {
                logger.TraceFormat(CultureInfo.InvariantCulture,
                    "Event \"{0}\" is ignored for component health control due to custom settings preparation."
                    , LogUtils.GetString(source));
            }
        }

        #endregion
        #region Helpers

        private static bool ClearLogEventsByLogLevelInternal(HealthData data, IEnumerable<LogEventLevel> levelsToClean)
        {
            bool hasChanged = false;

            // Only requested levels that are not pending report are removed, so counts that still
            // need reporting survive clearing. For example, if Error is pending and the request is
            // {Error, Warning}, only the Warning count is removed.
            if (data.LogEventsSummary.Any())
            {
                // NOTE: Remove summaries of the requested levels that are not pending report
                levelsToClean.Where(l => data.NotReportedLogLevels.Contains(l) == false)
                    .ForEach(l => hasChanged |= data.LogEventsSummary.Remove(l));
            }

            return hasChanged;
        }

        private void SaveHealthData(HealthData data)
        {
            // The idea is to simply forget about possible error while trying to save component health.
            // The original logging framework doesn't support the idea of exceptions, so try not to break the existed interface.
            try
            {
                // The stored data stays only in memory until a later save succeeds.
                healthDataStorageAccessor.Set(data);

                if (logger.IsDebugEnabled)
                {
                    logger.Debug("Health data has been saved:");
                    logger.Debug(ConvertHealthDataToString(data));
                }
            }
            catch (Exception e)
            {
                logger.Error(string.Format(CultureInfo.InvariantCulture, "Saving of component health data has failed.\n Exception:\n {0}", e));

                // By default a save error is only logged, and the in-memory data keeps its changes
                // even though the store does not have them.
                if (onSaveThrowsException)
                    throw;
            }
        }

        private static string ConvertHealthDataToString(HealthData data)
        {
            DataContractHelper<HealthData> dataSerializer = new DataContractHelper<HealthData>(Encoding.UTF8);
            return dataSerializer.SerializeToJson(data);
        }

        #endregion
    }
}
