// Part of sessioninterfaces, missing from the tree and written from its callers (004 EventManager):
// the small "please wait" window shown while a job starts; its plainest working form.
using System.Windows.Forms;

namespace sessioninterfaces
{
    public class WaitingForm : Form
    {
        public WaitingForm()
        {
            Text = "Please wait";
            Width = 260;
            Height = 90;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            ControlBox = false;
            Controls.Add(new Label { Text = "Please wait...", Dock = DockStyle.Fill, TextAlign = System.Drawing.ContentAlignment.MiddleCenter });
        }

        /// <summary>The progress text the window shows (093, 027 session importers).</summary>
        public string DescriptionText
        {
            get { return Controls[0].Text; }
            set { Controls[0].Text = value; }
        }
    }
}
