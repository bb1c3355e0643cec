/*
 * Extends the common collector and managed-object node interfaces and makes both disposable. The
 * collector node hands out IACNode sub-nodes for view scope, request configuration, app properties
 * and data classification; the managed-object node hands out the Spa Online collector node.
 */
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using Ellavan.AuditCore;
using System;

namespace Ellavan.O365.Spa.Core.Configurations.Nodes
{
    public interface ICollectorNode : Ellavan.Spa.Common.Core.Configurations.Nodes.ICollectorNode, IDisposable
    {
        IACNode GetViewScopeNode(bool createIfNotExists = false);
        IACNode GetRequestConfigurationNode();
        IACNode GetAppPropertiesNode();
        IACNode GetDataClassificationNode();
    }
    public interface IManagedObjectNode : Ellavan.Spa.Common.Core.Configurations.Nodes.IManagedObjectNode, IDisposable
    {
        IACNode GetSpaOnlineCollectorNode(bool isRequired);
    }
}
