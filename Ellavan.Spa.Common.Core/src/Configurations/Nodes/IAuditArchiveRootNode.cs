/*
 * Disposable accessor that returns the active storage IACNode of the audit archive.
 */
using System;
using Ellavan.AuditCore;

namespace Ellavan.Spa.Common.Core.Configurations.Nodes
{
    public interface IAuditArchiveRootNode : IDisposable
    {
		IACNode GetActiveStorageNode();
	}
}
