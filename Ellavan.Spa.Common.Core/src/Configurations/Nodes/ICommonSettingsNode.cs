/*
 * Disposable accessor to the common-settings child nodes: short-term archive, email notifications,
 * audit archive and reporting settings.
 */
using System;
using Ellavan.AuditCore;

namespace Ellavan.Spa.Common.Core.Configurations.Nodes
{
    public interface ICommonSettingsNode : IDisposable
    {
        IACNode GetShortTermArchiveNode();
        IACNode GetEmailNotificationsNode();
        IACNode GetAuditArchiveNode();
        IACNode GetReportingSettingsNode();
    }
}
