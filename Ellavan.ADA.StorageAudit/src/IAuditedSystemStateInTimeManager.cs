/*
 * Declares start, stop, refresh, running-state and status-time operations for one audited system's
 * manager.
 */
namespace Ellavan.ADA.StorageAudit
{
    public interface IAuditedSystemStateInTimeManager
    {
        void Start();
        void Stop();
        void Refresh();
        bool IsRunning { get; }
        void UpdateStatusDateTime();
    }
}
