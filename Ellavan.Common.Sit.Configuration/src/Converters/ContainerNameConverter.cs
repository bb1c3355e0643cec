/*
 * Reads the ContainerName attribute of a container node, passing the node's own name as the
 * default for that read.
 */
using System;

using Ellavan.AuditCore;
using Ellavan.Common.Sit.Configuration.NodesReader;
using Ellavan.Common.Sit.Converter;

namespace Ellavan.Common.Sit.Configuration.Converters
{
    public class ContainerNameConverter : IConverter<IACNode, string>
    {
        public string Convert(IACNode containerNode)
        {
            return containerNode.GetAttributeString(NodeNames.Root.ManagedObjects.ContainerId.ContainerName, containerNode.Name);
        }
    }
}
