/*
 * Disposable accessor that returns a collector's reporting-settings IACNode.
 */
using System;
using Ellavan.AuditCore;

namespace Ellavan.Spa.Common.Core.Configurations.Nodes
{
    public interface ICollectorMetaInformationNode : IDisposable
    {
        IACNode GetReportingSettingsNode();
    }
}
