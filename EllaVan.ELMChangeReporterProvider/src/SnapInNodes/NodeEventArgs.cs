/*
 * Event arguments carrying a single scope node, passed in through the constructor.
 */
using System;
using Microsoft.ManagementConsole;

namespace EllaVan.ELMChangeReporterProvider.SnapInNodes
{
    public class NodeEventArgs : EventArgs
    {
        public ScopeNode Node;

        public NodeEventArgs(ScopeNode node)
        {
            Node = node;
        }
    }
}
