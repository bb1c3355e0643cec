// Stands in for Microsoft.ManagementConsole.SnapIn, MmcListView/MmcListViewDescription, the actions
// pane's item collection and Microsoft.ManagementConsole.Advanced.Console/MessageBoxParameters (MMC 3.0
// SDK). Here one snap-in hosts the process's nodes (mmc.exe loads one per console); its console shows
// message boxes with WinForms. Called members only (089).
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.ManagementConsole
{
    public class SnapIn
    {
        private static SnapIn current;

        /// <summary>The snap-in that hosts the process's nodes.</summary>
        internal static SnapIn Current
        {
            get { return current ?? (current = new SnapIn()); }
        }

        /// <summary>The small images of the scope nodes, by their ImageIndex.</summary>
        public List<Icon> SmallImages { get; } = new List<Icon>();

        public Advanced.Console Console { get; } = new Advanced.Console();
    }

    /// <summary>A result-pane list view (the items are the scope node's children here).</summary>
    public class MmcListView : View
    {
    }

    public class MmcListViewDescription : ViewDescription
    {
    }

    public class ActionsPaneItemCollection : List<ActionsPaneItem>
    {
    }
}

namespace Microsoft.ManagementConsole.Advanced
{
    public class MessageBoxParameters
    {
        public string Caption { get; set; }
        public string Text { get; set; }
        public MessageBoxButtons Buttons { get; set; }
        public MessageBoxIcon Icon { get; set; }
    }

    public class Console
    {
        public DialogResult ShowDialog(MessageBoxParameters parameters)
        {
            return MessageBox.Show(parameters.Text, parameters.Caption, parameters.Buttons, parameters.Icon);
        }
    }
}
