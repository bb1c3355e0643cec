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
        ViewSRSReports,
        /// <summary>A provider page's message to the console's nodes (093: view the SQL reports).</summary>
        NWMessage,
        /// <summary>156: a report page changed the provider's settings; a report folder asks for a refresh.</summary>
        Update,
        Refresh,
        /// <summary>156: the report folder's settings were changed, or a reload was asked for.</summary>
        Modified,
        RefreshRequrested,
        /// <summary>156: the subscription list asks to edit or delete a subscription; the node's time was updated.</summary>
        Edit,
        Delete,
        Deleted,
        UpdateTime,
        /// <summary>027: the provider page's settings changed; its SRS reports dialog is asked for.</summary>
        UpdateConfiguration,
        AT_OPEN_SRSDIALOG,
        /// <summary>027: the quick report asks for the AD provider's data collection settings.</summary>
        EditForAD
    }

    public class NotifyEventArgs : EventArgs
    {
        public object Tag { get; set; }
        public ActionType Action { get; set; }
    }

    /// <summary>The handler of BaseScopeNode.Notify (156).</summary>
    public delegate void NotifyEventHandler(object sender, NotifyEventArgs e);

    public class BaseScopeNode : ScopeNode
    {
        /// <summary>Raised on every node, with Notified, for each NotifyNodes call (156 listens here).</summary>
        public static event NotifyEventHandler Notify;

        /// <summary>Raised on every node for each NotifyNodes call; the sender is the view that asked.</summary>
        public static event EventHandler<NotifyEventArgs> Notified;

        public BaseScopeNode()
        {
        }

        public BaseScopeNode(bool hideExpandIcon) : base(hideExpandIcon)
        {
        }

        /// <summary>The node's icon (156): the console shows it beside the node's name.</summary>
        public System.Drawing.Icon SmallIcon { get; private set; }

        public void AddSmallIcon(System.Drawing.Icon icon)
        {
            SmallIcon = icon;
        }

        /// <summary>Makes the node show one form view: viewType with a control of controlType (156).</summary>
        public void SetViewDescription(Type controlType, Type viewType)
        {
            ViewDescriptions.Clear();
            ViewDescriptions.Add(new FormViewDescription { DisplayName = DisplayName, ControlType = controlType, ViewType = viewType });
            ViewDescriptions.DefaultIndex = 0;
        }

        /// <summary>NotifyNodes for a sender that is not a view (156 ReportNode relays a view's or its own notice).</summary>
        public void NotifyNodes(object sender, NotifyEventArgs e)
        {
            if (Notified != null)
                Notified(sender, e);
            if (Notify != null)
                Notify(sender, e);
        }

        /// <summary>Shows a dialog of the node's console (156 report folder views).</summary>
        public System.Windows.Forms.DialogResult ShowDialog(System.Windows.Forms.Form form)
        {
            return form.ShowDialog();
        }

        public System.Windows.Forms.DialogResult ShowDialog(string text, string caption, System.Windows.Forms.MessageBoxButtons buttons, System.Windows.Forms.MessageBoxIcon icon)
        {
            return System.Windows.Forms.MessageBox.Show(text, caption, buttons, icon);
        }

        public void NotifyNodes(View sender, NotifyEventArgs e)
        {
            if (Notified != null)
                Notified(sender, e);
            if (Notify != null)
                Notify(sender, e);
        }
    }
}
