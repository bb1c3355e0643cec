/*
 * Gives access to a collector's own IACNode and its child nodes, and to its item nodes either all
 * at once or filtered by item value.
 */
using System;
using System.Collections.Generic;
using Ellavan.AuditCore;

namespace Ellavan.Spa.Common.Core.Configurations.Nodes
{
    public interface ICollectorNode : IDisposable
    {
        IACNode GetNode();

        IACNode GetManagedObjectNode();        
        IACNode GetSpaConfigurationNode();
        IACNode GetStateInTimeReportingNode();
        /// <summary>
        /// Callers that omit the argument pass createIfNotExists as false.
        /// </summary>
        IACNode GetWorkstationNode(bool createIfNotExists = false);

        ICollection<IACNode> GetItemNodes();
        ICollection<IACNode> GetItemNodes(string itemValue);
    }
}
