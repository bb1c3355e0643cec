/*
 * Defines converting a node to a byte array and a byte array back into a node.
 */
using Ellavan.AuditCore;
using Ellavan.Common.CoreNode;
using Ellavan.Common.CoreNode.Nodes;
using Ellavan.O365.Teams.Common.Logging;
using System;


namespace Ellavan.O365.Teams.Common.Utils
{
    public interface INodeSerializer
    {
        Byte[] Serialize(IACNode node);

        IACNode Deserialize(Byte[] buffer);
    }
}
