/*
 * Maps container nodes to container keys by parsing each node name as a Guid; null nodes and null
 * names are skipped, while a non-Guid name makes the Guid constructor throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Ellavan.AuditCore;
using Ellavan.Common.Sit.Converter;
using Ellavan.Common.Sit.Keys;

namespace Ellavan.Common.Sit.Configuration.Converters
{
    public class ContainerKeyConverter : IConverter<ICollection<IACNode>, ICollection<ContainerKey>>
    {
        public ICollection<ContainerKey> Convert(ICollection<IACNode> containerNodes)
        {
            Throw.IfNull(containerNodes, "containerNodes");
            return containerNodes
                .Where(node => node?.Name != null)
                .Select((node) => new ContainerKey(new Guid(node.Name)))
                .ToList();
        }
    }
}
