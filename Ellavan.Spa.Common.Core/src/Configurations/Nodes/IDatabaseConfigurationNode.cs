/*
 * Disposable accessor to the database configuration's child nodes: the bulk import settings node
 * and the deadlock retry settings node.
 */
using System;
using Ellavan.Spa.Common.Core.Configurations.Models;
using Ellavan.AuditCore;
using Ellavan.AuditCore.Common;

namespace Ellavan.Spa.Common.Core.Configurations.Nodes
{
    public interface IDatabaseConfigurationNode : IDisposable
    {
        IACNode GetBulkImportConfigurationNode();
        IACNode GetDeadLockRetryConfigurationNode();
    }
}
