// Stands in for Microsoft.ManagementConsole.NamespaceExtension and the snap-in registration attributes
// (MMC 3.0 SDK): an extension adds nodes under a node of another snap-in (its PrimaryNode), found by the
// node type named in ExtendsNodeType. Called members only; Attach does what mmc.exe does when the
// extended node is shown: it hands the extension that node and initializes it.
using System;

namespace Microsoft.ManagementConsole
{
    public class NamespaceExtension
    {
        public ScopeNode PrimaryNode { get; private set; }

        protected virtual void OnInitialize()
        {
        }

        public void Attach(ScopeNode primaryNode)
        {
            PrimaryNode = primaryNode;
            OnInitialize();
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class SnapInSettingsAttribute : Attribute
    {
        public SnapInSettingsAttribute(string snapInGuid)
        {
            SnapInGuid = snapInGuid;
        }

        public string SnapInGuid { get; private set; }

        public string DisplayName { get; set; }

        public string Description { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ExtendsNodeTypeAttribute : Attribute
    {
        public ExtendsNodeTypeAttribute(string nodeType)
        {
            NodeType = nodeType;
        }

        public string NodeType { get; private set; }
    }

    [Flags]
    public enum StandardVerbs
    {
        None = 0,
        Refresh = 1,
        Delete = 2,
        Rename = 4,
        Properties = 8
    }

    /// <summary>An entry of the actions pane; Tag is the caller's.</summary>
    public class ActionsPaneItem
    {
        public object Tag { get; set; }
    }

    public class Action : ActionsPaneItem
    {
        public Action()
        {
        }

        public Action(string displayName, string description)
        {
            DisplayName = displayName;
            Description = description;
        }

        public string DisplayName { get; set; }

        public string Description { get; set; }

        public event EventHandler<ActionEventArgs> Triggered;

        /// <summary>What mmc.exe does when the user clicks the action.</summary>
        public void Trigger()
        {
            if (Triggered != null)
                Triggered(this, new ActionEventArgs(this));
        }
    }

    public class ActionEventArgs : EventArgs
    {
        public ActionEventArgs(Action action)
        {
            Action = action;
        }

        public Action Action { get; private set; }
    }
}

namespace Microsoft.ManagementConsole.Advanced
{
    /// <summary>The console's wait cursor (imported by the snap-ins, no member called).</summary>
    public sealed class WaitCursor
    {
    }
}
