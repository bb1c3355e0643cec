/*
 * Disposable accessor that returns the state-in-time reporting IACNode.
 */
using System;
using Ellavan.AuditCore;

namespace Ellavan.Spa.Common.Core.Configurations.Nodes
{
    public interface ISpaConfigurationNode : IDisposable
    {
        IACNode GetStateInTimeReportingNode();
    }
}
