// Names and defaults of this assembly that its files use and the tree does not hold, written from
// their callers: the node the managed plans are kept under (beside the audited systems, as
// AuditCoreHelpers names the managed objects), the settings written when the service has none, and
// the writer StateInTimeManager2 reports a refused or failed command to.
using System;
using System.Diagnostics;
using Ellavan.Auditing.Services.EllavanLogging;

namespace Ellavan.ADA.StorageAudit
{
    internal static class RollBackSettings
    {
        public const string ManagedObjectPlansContainerName = "ManagedObjects";
    }

    /// <summary>
    /// The change log of one container's state-in-time job: each record goes to the trace, with
    /// the audited system and the container it belongs to.
    /// </summary>
    internal class ChangeLogWriter : ILogger
    {
        private readonly Guid auditedSystemId;
        private readonly string containerName;

        public ChangeLogWriter(Guid auditedSystemId, string containerName)
        {
            this.auditedSystemId = auditedSystemId;
            this.containerName = containerName;
        }

        public void LogRecord(ServiceRecord record)
        {
            string text = string.Format("{0} ({1}): {2}", containerName, auditedSystemId, record.Message);
            if ((record.Status & (Status.Error | Status.CriticalError)) != 0)
                Trace.TraceError(text);
            else if ((record.Status & Status.Warning) != 0)
                Trace.TraceWarning(text);
            else
                Trace.TraceInformation(text);
        }
    }
}

namespace Ellavan.ADA.StorageAudit.Settings
{
    internal static class SettingsDefaults
    {
        /// <summary>The managed plans' names are checked every five minutes (the interval is in milliseconds).</summary>
        public static AuditServiceSettings CreateAuditServiceSettings()
        {
            return new AuditServiceSettings { RenameStateInTimeScheduleInterval = 5 * 60 * 1000 };
        }
    }
}
