// Part of sessioninterfaces' Shared_Methods (see SharedMethods.cs), written from its caller (027
// ADCRUserControl): the administrator's changes of a provider's settings, written to the Application
// event log. Where the log can't be written (no rights, no event log) the entry goes to Trace instead.
using System;
using System.Diagnostics;

namespace sessioninterfaces
{
    public static partial class Shared_Methods
    {
        private const string EventLogSource = "EllaVan Change Reporter";

        /// <summary>Notes that parameters of the provider on the managed object changed from oldValue to newValue.</summary>
        public static void RegisterActionAtEventLog(eSessionProvider provider, string managedObjectName, string parameters, string oldValue, string newValue)
        {
            string message = string.Format("{0} on {1}: {2} changed from '{3}' to '{4}'.", provider, managedObjectName, parameters, oldValue, newValue);
            try
            {
                EventLog.WriteEntry(EventLogSource, message, EventLogEntryType.Information);
            }
            catch (Exception e) when (e is System.Security.SecurityException || e is InvalidOperationException || e is System.ComponentModel.Win32Exception || e is ArgumentException)
            {
                Trace.TraceInformation("Event log not written ({0}): {1}", e.Message, message);
            }
        }
    }
}
