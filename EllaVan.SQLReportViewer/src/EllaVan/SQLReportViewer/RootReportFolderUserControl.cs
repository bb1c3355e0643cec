// A type of namespace EllaVan.SQLReportViewer that the part declares but lost, written from its callers
// (NodeReportFolder shows it for the root of the report tree; ReportFolderView switches its tab and
// points it at the report server): the report folder page with a notice shown while the tree reloads.
using System.Drawing;
using System.Windows.Forms;

namespace EllaVan.SQLReportViewer
{
    public class RootReportFolderUserControl : ReportFolderUserControl
    {
        public enum ActiveTab
        {
            Browser,
            Progress
        }

        private readonly Label progress = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, Text = "Refreshing the reports...", Visible = false };
        private ActiveTab tab = ActiveTab.Browser;

        public RootReportFolderUserControl()
        {
            Controls.Add(progress);
            progress.BringToFront();
        }

        /// <summary>Browser shows the folder page; Progress covers it with the refresh notice.</summary>
        public ActiveTab Tab
        {
            get { return tab; }
            set
            {
                tab = value;
                progress.Visible = value == ActiveTab.Progress;
            }
        }
    }
}
