// Part of EllaVan.ChangeReporterConfigurator, missing from the tree and written from its callers (031).
using System.Diagnostics;

namespace EllaVan.ChangeReporterConfigurator
{
    public interface IEventLogger
    {
        void LogError(string format, params object[] args);
    }

    /// <summary>
    /// Writes to the Application event log under the product's source. Where the source cannot be
    /// written (no rights, no event log) the message goes to Trace instead.
    /// </summary>
    public sealed class EllavanEventLogger : IEventLogger
    {
        private const string Source = "Ellavan Auditor";

        public void LogError(string format, params object[] args)
        {
            var message = string.Format(format, args);
            try
            {
                EventLog.WriteEntry(Source, message, EventLogEntryType.Error);
            }
            catch (System.Exception e) when (e is System.Security.SecurityException || e is System.InvalidOperationException || e is System.ComponentModel.Win32Exception || e is System.ArgumentException)
            {
                Trace.TraceError("Event log not written ({0}): {1}", e.Message, message);
            }
        }
    }
}
