/*
 * Receives log events as an IDataSetWriter of LogEventInfo and keeps the health data built from
 * them: per-level event counts, the status and completion of the default data collection and
 * synchronization tasks, and which levels are reported or not reported. Both status setters take a
 * set of levels whose reported events are cleared, and return the resulting HealthData. An exclude
 * filter can be set, and Delete removes the provider's data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Core.Tasks;
using Ellavan.Spa.Common.Data;

namespace Ellavan.Spa.Common.Core.Health
{
    using TaskStatus = Ellavan.Spa.Common.Core.Tasks.TaskStatus;

    public interface IHealthDataProvider : IDataSetWriter<LogEventInfo>, IDisposable
    {
        IDictionary<LogEventLevel, uint> GetLogEventsSummary();
        HealthData SetDefaultDataCollectionTaskStatus(TaskStatus status, HashSet<LogEventLevel> clearReportedLogLevelEvents);
        HealthData SetSynchronizationTaskStatus(TaskStatus status, HashSet<LogEventLevel> clearReportedLogLevelEvents);
        HashSet<LogEventLevel> SetReportedLogLevels(HashSet<LogEventLevel> levels);
        HashSet<LogEventLevel> SetNotReportedLogLevels(HashSet<LogEventLevel> levels);
        HashSet<LogEventLevel> GetNotReportedLogLevels();

        bool IsDailyTaskHasBeenCompleted();
        bool IsSynchronizationTaskHasBeenCompleted();
        void ClearLogEvents();
        void ClearReportedLogLevelEvents(HashSet<LogEventLevel> clearLogLevels);

        ExcludeEventsFilter ExcludeFilter { get; set; }
        void Delete();
    }
}
