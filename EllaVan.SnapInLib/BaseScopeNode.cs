// Part of EllaVan.SnapInLib, missing from the tree and written from its callers (090 ESCRUserControl): a
// console scope node through which a view asks the console's nodes for an action (NotifyNodes); the
// nodes that handle actions listen to Notified.
using System;
using Microsoft.ManagementConsole;

namespace EllaVan.SnapInLib
{
    public enum ActionType
    {
        None,
        ViewSRSReports
    }

    public class NotifyEventArgs : EventArgs
    {
        public object Tag { get; set; }
        public ActionType Action { get; set; }
    }

    public class BaseScopeNode : ScopeNode
    {
        /// <summary>Raised on every node for each NotifyNodes call; the sender is the view that asked.</summary>
        public static event EventHandler<NotifyEventArgs> Notified;

        public void NotifyNodes(View sender, NotifyEventArgs e)
        {
            if (Notified != null)
                Notified(sender, e);
        }
    }
}
