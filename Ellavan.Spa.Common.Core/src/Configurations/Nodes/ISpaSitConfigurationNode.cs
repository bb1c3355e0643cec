/*
 * Disposable accessor that returns the risk assessment configuration IACNode.
 */
using System;
using Ellavan.AuditCore;

namespace Ellavan.Spa.Common.Core.Configurations.Nodes
{
    public interface ISpaSitConfigurationNode : IDisposable
    {
        IACNode GetRiskAssessmentConfigurationNode();
    }
}
