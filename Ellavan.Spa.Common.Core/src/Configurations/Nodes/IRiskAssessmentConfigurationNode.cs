/*
 * Disposable accessor to the proxy configuration IACNode of the risk assessment settings.
 */
using System;
using Ellavan.AuditCore;
using Ellavan.AuditCore.Common;

namespace Ellavan.Spa.Common.Core.Configurations.Nodes
{
    public interface IRiskAssessmentConfigurationNode : IDisposable
    {
        IACNode GetProxyConfigurationNode();
    }
}
