/*
 * Declares a startable and stoppable state-in-time manager with a running flag, refresh, updates
 * of its status timestamp and display state, and clearing of containers by Guid.
 */
namespace Ellavan.Spa.Common.Sit.Deprecated.StorageAudit
{
    using System;
    using System.Collections.Generic;

    public interface IAuditedSystemStateInTimeManager
    {
        void Start();

        void Stop();

        void Refresh();

        bool IsRunning { get; }

        void UpdateStatusDateTime();
       
        void UpdateDisplayState();

        void ClearContainers(IEnumerable<Guid> containers);
    }
}
