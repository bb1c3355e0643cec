// Stands in for Microsoft.ManagementConsole.ScopeNode (MMC 3.0 SDK): a node of the console's scope
// tree. Called members only.
using System.Collections.Generic;

namespace Microsoft.ManagementConsole
{
    /// <summary>The base of the console's nodes; Tag is the caller's (092 reads it through Node).</summary>
    public class Node
    {
        public object Tag { get; set; }
    }

    public class ScopeNode : Node
    {
        public ScopeNode()
        {
        }

        public ScopeNode(bool hideExpandIcon)
        {
        }

        public string DisplayName { get; set; }

        public ScopeNode Parent { get; internal set; }

        public ScopeNodeCollection Children
        {
            get { return children ?? (children = new ScopeNodeCollection(this)); }
        }

        private ScopeNodeCollection children;

        public ViewDescriptionCollection ViewDescriptions { get; } = new ViewDescriptionCollection();

        public StandardVerbs EnabledStandardVerbs { get; set; }

        public int ImageIndex { get; set; }

        public int SelectedImageIndex { get; set; }

        /// <summary>The snap-in the node belongs to (the process's one here).</summary>
        public SnapIn SnapIn
        {
            get { return SnapIn.Current; }
        }

        /// <summary>The texts of the node's other columns in its parent's list view.</summary>
        public List<string> SubItemDisplayNames { get; } = new List<string>();

        public ActionsPaneItemCollection ActionsPaneItems { get; } = new ActionsPaneItemCollection();

        protected virtual void OnExpand(AsyncStatus status)
        {
        }

        protected virtual void OnRefresh(AsyncStatus status)
        {
        }

        /// <summary>mmc.exe's Delete verb (089).</summary>
        protected virtual void OnDelete(SyncStatus status)
        {
        }

        /// <summary>mmc.exe's Rename verb (089).</summary>
        protected virtual void OnRename(string newText, SyncStatus status)
        {
        }

        /// <summary>What mmc.exe does when the user expands the node.</summary>
        public void Expand()
        {
            OnExpand(new AsyncStatus());
        }
    }
}
