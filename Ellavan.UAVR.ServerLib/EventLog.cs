// Part of Ellavan.UAVR.ServerLib, missing from the tree and written from its caller (175
// MainService): the UAVR server's event log.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Ellavan.UAVR.Common.EventLog;

namespace Ellavan.UAVR.ServerLib.EventLog
{
    /// <summary>Writes entries to an event log under a source, registering the source first when needed.</summary>
    public class EventLogWrapper
    {
        readonly string logName;
        readonly string source;

        public EventLogWrapper(string logName, string source)
        {
            this.logName = logName;
            this.source = source;
        }

        public void WriteEntry(EventRecord record)
        {
            if (!System.Diagnostics.EventLog.SourceExists(source))
                System.Diagnostics.EventLog.CreateEventSource(source, logName);
            System.Diagnostics.EventLog.WriteEntry(source, record.Message, record.Type, record.EventId);
        }
    }

    /// <summary>
    /// Writes each record to the trace and to the event log; a record equal to one written within
    /// the skip interval is left out of the event log. A failing event log is traced, never thrown.
    /// </summary>
    public class EventLogWriter : ILogWriter
    {
        readonly EventLogWrapper eventLog;
        readonly TimeSpan skipDuplicationInterval;
        readonly Dictionary<string, DateTime> lastWritten = new Dictionary<string, DateTime>();

        public EventLogWriter(EventLogWrapper eventLog, TimeSpan skipDuplicationInterval)
        {
            this.eventLog = eventLog;
            this.skipDuplicationInterval = skipDuplicationInterval;
        }

        public void AppendRecord(EventRecord record)
        {
            Trace.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} EVENT {record}");
            var key = record.ToString();
            var now = DateTime.Now;
            lock (lastWritten)
            {
                if (lastWritten.TryGetValue(key, out var last) && now - last < skipDuplicationInterval)
                    return;
                lastWritten[key] = now;
            }

            try
            {
                eventLog.WriteEntry(record);
            }
            catch (Exception e)
            {
                Trace.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} WARN [EventLog] Unable to write to the event log: {e.Message}");
            }
        }
    }
}
