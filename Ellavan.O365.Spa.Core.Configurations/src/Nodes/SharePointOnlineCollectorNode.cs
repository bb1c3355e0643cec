/*
 * Defines only the collector node key, "WssCollector", under the name
 * SharePointOnlineCollectorNode.
 */
using Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes;

namespace Ellavan.O365.Spa.Core.Configurations.Interfaces.Nodes
{
    public static class SharePointOnlineCollectorNode
    {
        public static readonly string Name = "WssCollector";
    }
}
