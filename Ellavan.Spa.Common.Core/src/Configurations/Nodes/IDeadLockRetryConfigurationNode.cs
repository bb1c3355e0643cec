/*
 * Disposable accessor that splits deadlock retry settings into a zero-session IACNode and a
 * historical-session IACNode.
 */
using System;
using Ellavan.AuditCore;
using Ellavan.AuditCore.Common;

namespace Ellavan.Spa.Common.Core.Configurations.Nodes
{
    public interface IDeadLockRetryConfigurationNode : IDisposable
    {
        IACNode GetZeroSessionSettingsNode();
        IACNode GetHistoricalSessionSettingsNode();
    }
}
