using Ellavan.AuditCore;
using Ellavan.Common.Sit.Configuration.RawConfigurationData;
using System.Collections.Generic;

namespace Ellavan.Common.Sit.Configuration.RawConfigurationData
{
    /// <summary>
    /// Common database node pair with all container nodes; both are null-checked, though the pair's
    /// own nodes may still be null.
    /// </summary>
    public class ContainersDatabaseConfigurationNode
    {
        public ContainersDatabaseConfigurationNode(CommonAndCollectorsNodesPair commonDatabaseConfigurationNode, ICollection<IACNode> containerNodes)
        {
            CommonDatabaseConfigurationNode = Throw.IfNullElseReturn<CommonAndCollectorsNodesPair>(commonDatabaseConfigurationNode, global::v.cv(632062950));
            ContainerNodes = Throw.IfNullElseReturn(containerNodes, global::v.cv(632067987));
        }

        public CommonAndCollectorsNodesPair CommonDatabaseConfigurationNode { get; }
        public ICollection<IACNode> ContainerNodes { get; }
    }
}
