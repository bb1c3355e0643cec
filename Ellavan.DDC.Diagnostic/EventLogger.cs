// Part of Ellavan.DDC.Diagnostic, missing from the tree; written from its callers (084
// DataSourceProvider and DataDiscoveryWindowsService, and 072's SmartEventLogger, which wraps an
// IEventLogger).
using System;
using System.Diagnostics;
using Ellavan.CommonAPI.Interfaces;

namespace Ellavan.CommonAPI.Diagnostics
{
    /// <summary>
    /// Writes the data classification service's events to the Application event log. The source
    /// name and the message texts are chosen here: the tree holds none. Where the event log cannot
    /// be written (no rights, no event log) the message goes to the log writer instead.
    /// </summary>
    public class EventLogger : IEventLogger
    {
        private const string Source = "Ellavan Data Classification";
        private readonly ILogWriter _logWriter;

        public EventLogger(ILogWriter logWriter)
        {
            _logWriter = logWriter;
        }

        public void LogServiceStart()
        {
            Write("Service started.", EventLogEntryType.Information);
        }

        public void LogServiceStopped()
        {
            Write("Service stopped.", EventLogEntryType.Information);
        }

        public void LogServiceFailedToStart(string errorMessage)
        {
            Write("Service failed to start: " + errorMessage, EventLogEntryType.Error);
        }

        public void LogError(string errorMessage)
        {
            Write(errorMessage, EventLogEntryType.Error);
        }

        public void LogFailedCreateDataSource(string errorMessage)
        {
            Write("Failed to create data source: " + errorMessage, EventLogEntryType.Error);
        }

        private void Write(string message, EventLogEntryType type)
        {
            try
            {
                EventLog.WriteEntry(Source, message, type);
            }
            catch (Exception e)
            {
                _logWriter.TraceError("Event log not written (" + e.Message + "): " + message);
            }
        }
    }
}
