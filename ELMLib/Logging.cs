// Part of ELMLib, missing from the tree and written from its callers (004 EventManager): the
// health log of ELM. Each record goes to the Windows event log (under Mono, the event log Mono
// keeps, MONO_EVENTLOG_TYPE) and is counted by level: for the run, and for the day until the
// daily summary is written (kept in the task's health folder, DailySummary.txt).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace ELMLib.Logging
{
    public enum LogEventLevel
    {
        Info = 0,
        Warning = 1,
        Error = 2
    }

    public sealed class LogEventInfo
    {
        public LogEventInfo(LogEventLevel level, string message, string target)
        {
            Level = level;
            Message = message ?? string.Empty;
            Target = target;
        }

        public LogEventLevel Level { get; }
        public string Message { get; }
        /// <summary>The server the record is about; null for the task as a whole.</summary>
        public string Target { get; }
    }

    public static class EventsHelper
    {
        public static LogEventInfo GetCommonErrorEvent(string message, string target) => new LogEventInfo(LogEventLevel.Error, message, target);
        public static LogEventInfo GetCommonErrorWithoutTargetEvent(string message) => new LogEventInfo(LogEventLevel.Error, message, null);
        public static LogEventInfo GetCommonWarningEvent(string message, string target) => new LogEventInfo(LogEventLevel.Warning, message, target);
        public static LogEventInfo GetCommonWarningWithoutTargetEvent(string message) => new LogEventInfo(LogEventLevel.Warning, message, null);
        public static LogEventInfo GetStartTaskEvent() => new LogEventInfo(LogEventLevel.Info, "Event collection task started.", null);
        public static LogEventInfo GetTaskCompletedWithErrorsEvent() => new LogEventInfo(LogEventLevel.Info, "Event collection task completed with errors.", null);
        public static LogEventInfo GetTaskCompletedWithWarningsEvent() => new LogEventInfo(LogEventLevel.Info, "Event collection task completed with warnings.", null);
        public static LogEventInfo GetTaskSuccessfullyCompletedEvent() => new LogEventInfo(LogEventLevel.Info, "Event collection task completed successfully.", null);
    }

    public interface IEventLogWrapper
    {
        void WriteEntry(string message, EventLogEntryType type);
    }

    public class EventLogWrapper : IEventLogWrapper
    {
        readonly string source;
        readonly string logName;

        public EventLogWrapper(string source, string logName)
        {
            this.source = source;
            this.logName = logName;
        }

        /// <summary>A log that cannot be written is traced instead.</summary>
        public void WriteEntry(string message, EventLogEntryType type)
        {
            try
            {
                if (!EventLog.SourceExists(source))
                    EventLog.CreateEventSource(source, logName);
                EventLog.WriteEntry(source, message, type);
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("Event log {0} not written ({1}): {2}", logName, ex.Message, message);
            }
        }
    }

    public interface IHealthLogWriter
    {
        void AppendRecord(LogEventInfo record);
        void LoadOmitList(string omitListPath);
    }

    public interface IHealthDataProvider : IHealthLogWriter
    {
        IDictionary<LogEventLevel, uint> GetLogEventsSummary();
        IDictionary<LogEventLevel, uint> GetDailyLogEventsSummary();
        void ClearDailyLogEventsSummary();
        void SetWarning();
    }

    /// <summary>
    /// Writes health records of the task(s) named to the event log, as "task: [server: ]message".
    /// A message that holds a line of the omit list is left out.
    /// </summary>
    public class HealthLogWriter : IHealthLogWriter
    {
        readonly IEventLogWrapper log;
        readonly string[] managedObjects;
        readonly List<string> omitList = new List<string>();
        protected readonly Dictionary<LogEventLevel, uint> summary = new Dictionary<LogEventLevel, uint>();

        public HealthLogWriter(IEventLogWrapper log, string[] managedObjects)
        {
            this.log = log;
            this.managedObjects = managedObjects ?? new string[0];
        }

        /// <summary>The omit list: one text a line; a missing file means nothing is left out.</summary>
        public void LoadOmitList(string omitListPath)
        {
            omitList.Clear();
            if (File.Exists(omitListPath))
                omitList.AddRange(File.ReadAllLines(omitListPath).Select(l => l.Trim()).Where(l => l.Length > 0));
        }

        public virtual void AppendRecord(LogEventInfo record)
        {
            if (omitList.Any(o => record.Message.IndexOf(o, StringComparison.OrdinalIgnoreCase) >= 0))
                return;
            if (record.Level != LogEventLevel.Info)
            {
                summary.TryGetValue(record.Level, out var count);
                summary[record.Level] = count + 1;
            }
            var text = string.Join(", ", managedObjects) + ": " + (record.Target != null ? record.Target + ": " : string.Empty) + record.Message;
            log.WriteEntry(text, record.Level == LogEventLevel.Error ? EventLogEntryType.Error : record.Level == LogEventLevel.Warning ? EventLogEntryType.Warning : EventLogEntryType.Information);
        }

        public IDictionary<LogEventLevel, uint> GetLogEventsSummary() => new Dictionary<LogEventLevel, uint>(summary);
    }

    /// <summary>The health log of one task run, with the day's summary kept in the task's health folder.</summary>
    public class HealthDataProvider : HealthLogWriter, IHealthDataProvider
    {
        readonly string dailyFile;

        public HealthDataProvider(IEventLogWrapper log, string dataPath, string[] managedObjects) : base(log, managedObjects)
        {
            dailyFile = Path.Combine(dataPath, "DailySummary.txt");
        }

        public override void AppendRecord(LogEventInfo record)
        {
            var before = summary.Values.Sum(v => (long)v);
            base.AppendRecord(record);
            if (summary.Values.Sum(v => (long)v) != before)
                AddToDaily(record.Level);
        }

        /// <summary>Counts a warning, without a record, for the run and the day.</summary>
        public void SetWarning()
        {
            summary.TryGetValue(LogEventLevel.Warning, out var count);
            summary[LogEventLevel.Warning] = count + 1;
            AddToDaily(LogEventLevel.Warning);
        }

        public IDictionary<LogEventLevel, uint> GetDailyLogEventsSummary()
        {
            var daily = new Dictionary<LogEventLevel, uint>();
            if (!File.Exists(dailyFile)) return daily;
            foreach (var line in File.ReadAllLines(dailyFile))
            {
                var parts = line.Split('=');
                if (parts.Length == 2 && Enum.TryParse(parts[0], out LogEventLevel level) && uint.TryParse(parts[1], out var value) && value > 0)
                    daily[level] = value;
            }
            return daily;
        }

        public void ClearDailyLogEventsSummary()
        {
            if (File.Exists(dailyFile)) File.Delete(dailyFile);
        }

        void AddToDaily(LogEventLevel level)
        {
            var daily = GetDailyLogEventsSummary();
            daily.TryGetValue(level, out var count);
            daily[level] = count + 1;
            Directory.CreateDirectory(Path.GetDirectoryName(dailyFile));
            File.WriteAllLines(dailyFile, daily.Select(d => d.Key + "=" + d.Value));
        }
    }

    /// <summary>The health log of the interactive windows: records are only traced and counted.</summary>
    public class TestHealthDataProvider : IHealthDataProvider
    {
        readonly Dictionary<LogEventLevel, uint> summary = new Dictionary<LogEventLevel, uint>();

        public void AppendRecord(LogEventInfo record)
        {
            if (record.Level != LogEventLevel.Info)
            {
                summary.TryGetValue(record.Level, out var count);
                summary[record.Level] = count + 1;
            }
            Trace.TraceInformation("{0}: {1}", record.Level, record.Message);
        }

        public void LoadOmitList(string omitListPath) { }
        public IDictionary<LogEventLevel, uint> GetLogEventsSummary() => new Dictionary<LogEventLevel, uint>(summary);
        public IDictionary<LogEventLevel, uint> GetDailyLogEventsSummary() => GetLogEventsSummary();
        public void ClearDailyLogEventsSummary() { }
        public void SetWarning() => AppendRecord(new LogEventInfo(LogEventLevel.Warning, "Warning", null));
    }
}
