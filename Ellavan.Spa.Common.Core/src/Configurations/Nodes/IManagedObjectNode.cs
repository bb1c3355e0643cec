/*
 * Wraps a managed object's IACNode, its name and its credentials kind, and hands out its account,
 * app-account, root, emails, summary notification and reporting settings nodes.
 */
using System;
using Ellavan.AuditCore;
using Ellavan.AuditCore.Common;

namespace Ellavan.Spa.Common.Core.Configurations.Nodes
{
    public interface IManagedObjectNode : IDisposable
    {
        IACNode GetNode();
        CredentialsType GetCredentialsType();

        IACNode GetAccountInfoNode();
        IACNode GetAppAccountInfoNode();
        IACNode GetRootNode();
        IACNode GetEmailsNode();
        IACNode GetSummaryNotificationNode();
        IACNode GetReportingSettingsNode();

        string ManagedObjectName { get; }
    }
}
