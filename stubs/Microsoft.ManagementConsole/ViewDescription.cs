// Stands in for Microsoft.ManagementConsole.ViewDescription, FormViewDescription and the node collections
// (MMC 3.0 SDK): which view (and, for a form view, which control) a scope node shows, and the children of
// a node. Called members only.
using System;
using System.Collections.Generic;

namespace Microsoft.ManagementConsole
{
    public class ViewDescription
    {
        public string DisplayName { get; set; }

        public Type ViewType { get; set; }
    }

    public class FormViewDescription : ViewDescription
    {
        public Type ControlType { get; set; }
    }

    public class ViewDescriptionCollection : List<ViewDescription>
    {
        public int DefaultIndex { get; set; }
    }

    public class ScopeNodeCollection : List<ScopeNode>
    {
        private readonly ScopeNode owner;

        public ScopeNodeCollection()
        {
        }

        internal ScopeNodeCollection(ScopeNode owner)
        {
            this.owner = owner;
        }

        public new void Add(ScopeNode node)
        {
            node.Parent = owner;
            base.Add(node);
        }

        public new void Insert(int index, ScopeNode node)
        {
            node.Parent = owner;
            base.Insert(index, node);
        }
    }
}
