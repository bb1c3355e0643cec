// Part of Ellavan.Vma.Common, missing from the tree and written from its callers (176, 177): the
// health records a VMA run writes (its errors and warnings for the product's health log).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.AuditCore;
using Ellavan.Vma.Common.Configurations;

namespace Ellavan.Vma.Common.Logging
{
    public enum LogEventLevel
    {
        None = 0,
        Trace = 1,
        Debug = 2,
        Info = 3,
        Warning = 4,
        Error = 5,
        Fatal = 6
    }

    public sealed class LogEventInfo
    {
        public LogEventInfo(LogEventLevel level, string message, string target)
        {
            Level = level;
            Message = message;
            Target = target;
        }

        public LogEventLevel Level { get; }
        public string Message { get; }
        /// <summary>The scope item the record is about; null for none.</summary>
        public string Target { get; }
    }

    public interface IHealthDataProvider
    {
        void AppendRecord(LogEventInfo record);
        IDictionary<LogEventLevel, uint> GetLogEventsSummary();
    }

    /// <summary>
    /// Appends each record to the health log of its managed object in the configuration store
    /// (see CollectorConfigStorePaths.HealthLogPath) and counts it by level for this run.
    /// </summary>
    public sealed class HealthDataProvider : IHealthDataProvider
    {
        private readonly Dictionary<LogEventLevel, uint> _summary = new Dictionary<LogEventLevel, uint>();
        private readonly string _logPath;
        private readonly string _scopeItemName;

        public HealthDataProvider(bool isCollector, string managedObjectName, string scopeItemName)
        {
            _logPath = CollectorConfigStorePaths.HealthLogPath(isCollector, managedObjectName);
            _scopeItemName = scopeItemName;
        }

        public void AppendRecord(LogEventInfo record)
        {
            lock (_summary)
            {
                _summary.TryGetValue(record.Level, out uint count);
                _summary[record.Level] = count + 1;
            }

            Trace.TraceInformation($"Health record {record.Level}: {record.Message} [{record.Target ?? _scopeItemName}]");
            try
            {
                var node = ACNodeFactory.CreateNode(Guid.NewGuid().ToString());
                node.Path = _logPath + "\\" + node.Name;
                node.SetAttribute("Time", DateTime.UtcNow.ToString("o"));
                node.SetAttribute("Level", record.Level.ToString());
                node.SetAttribute("Message", record.Message ?? string.Empty);
                node.SetAttribute("Target", record.Target ?? _scopeItemName ?? string.Empty);
                ConfigServerFactory.GetInstance().Store(node, EnumStoreMode.CreateAll);
            }
            catch (Exception ex)
            {
                Trace.TraceError("Unable to write the health record: " + ex);
            }
        }

        public IDictionary<LogEventLevel, uint> GetLogEventsSummary()
        {
            lock (_summary)
                return _summary.ToDictionary(p => p.Key, p => p.Value);
        }
    }

    public static class EventsHelper
    {
        public static LogEventInfo GetCommonErrorEvent(string message, string target) => new LogEventInfo(LogEventLevel.Error, message, target);
        public static LogEventInfo GetCommonErrorWithoutTargetEvent(string message) => new LogEventInfo(LogEventLevel.Error, message, null);
        public static LogEventInfo GetCommonWarningWithoutTargetEvent(string message) => new LogEventInfo(LogEventLevel.Warning, message, null);
        public static LogEventInfo GetCommonWarningEvent(string message, string target) => new LogEventInfo(LogEventLevel.Warning, message, target);
        /// <summary>A warning about no managed object (176: the folder whose managed object was not found).</summary>
        public static LogEventInfo GetCommonWarningWithoutMo(string message) => new LogEventInfo(LogEventLevel.Warning, message, null);
        public static LogEventInfo GetStartTaskEvent() => new LogEventInfo(LogEventLevel.Info, "Data collection task started.", null);
        public static LogEventInfo GetTaskCompletedWithErrorsEvent() => new LogEventInfo(LogEventLevel.Info, "Data collection task completed with errors.", null);
        public static LogEventInfo GetTaskCompletedWithWarningsEvent() => new LogEventInfo(LogEventLevel.Info, "Data collection task completed with warnings.", null);
        public static LogEventInfo GetTaskSuccessfullyCompletedEvent() => new LogEventInfo(LogEventLevel.Info, "Data collection task completed successfully.", null);
    }
}
