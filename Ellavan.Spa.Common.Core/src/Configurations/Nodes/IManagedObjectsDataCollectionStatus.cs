/*
 * Returns the status IACNode for one pair of collector id and managed object, taking a
 * createIfNotExists flag.
 */
using System;
using Ellavan.AuditCore;
using Ellavan.AuditCore.Common;

namespace Ellavan.Spa.Common.Core.Configurations.Nodes
{
    public interface IManagedObjectsDataCollectionStatus : IDisposable
    {
        IACNode GetStatusNode(string collectorId, string managedObject, bool createIfNotExists);
    }
}
