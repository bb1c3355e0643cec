/*
 * Disposable accessor that returns a collector's configuration IACNode.
 */
using System;
using Ellavan.AuditCore;

namespace Ellavan.Spa.Common.Core.Configurations.Nodes
{
    public interface ICollectorSettingsNode : IDisposable
    {
        IACNode GetConfigurationNode();
    }
}
