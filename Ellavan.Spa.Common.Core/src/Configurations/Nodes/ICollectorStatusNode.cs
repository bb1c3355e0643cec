/*
 * Reads and writes a collector's status, sets a separate default data collection status, and
 * exposes the underlying IACNode through a Try-prefixed getter.
 */
using System;
using Ellavan.AuditCore;
using Ellavan.AuditCore.Common;

namespace Ellavan.Spa.Common.Core.Configurations.Nodes
{
    public interface ICollectorStatusNode : IDisposable
    {
		CollectorStatus TryGetStatus();

        void SetStatus(CollectorStatus state);
        void SetDefaultDataCollectionStatus(DefaultDataCollectionCollectorStatus state);
        IACNode TryGetNode();
    }
}
