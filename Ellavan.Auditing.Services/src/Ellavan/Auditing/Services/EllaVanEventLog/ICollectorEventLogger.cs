using Ellavan.Auditing.Services.EllavanLogging;

namespace Ellavan.Auditing.Services.EllaVanEventLog
{
    /// <summary>
    /// Missing from the tree; written from its implementation (CollectorEventLogger) and callers:
    /// start and stop of a managed object's run, its records and its worst status. It is an ILogger too:
    /// 026 hands it where an ILogger is taken.
    /// </summary>
    public interface ICollectorEventLogger : ILogger
    {
        void LogStart();

        void LogStop();

        void LogRecord(ServiceRecord record);

        void UpdateStatus(Status ServiceRecordStatus);
    }
}
