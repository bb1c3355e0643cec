// Part of SCMLib as the Windows Server change-reporter provider (139) knows it, missing from the tree and
// written from 139's calls: the control that picks the kinds of change a task reports (one check box
// each), the dialog that edits them for a saved task, and the control that shows a task's settings.
// Plainest working forms.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SCMLib.NMC;
using SCMLib.TaskInfo.Version2;

namespace SCMLib.Forms
{
    public class ServerConfigSettingsUserControl : UserControl
    {
        public delegate void CheckBoxStateChanged();

        public event CheckBoxStateChanged CheckBoxStateChangedEvent;

        private readonly FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, AutoScroll = true };
        private readonly Dictionary<ReportFlags, CheckBox> boxes = new Dictionary<ReportFlags, CheckBox>();

        public ServerConfigSettingsUserControl()
        {
            Controls.Add(panel);
        }

        /// <summary>Makes one check box per kind of change (once); readOnly shows them without letting them change.</summary>
        public void InitializeServerConfigSettingsUserControl(bool readOnly)
        {
            if (boxes.Count == 0)
            {
                foreach (ReportFlags flag in Enum.GetValues(typeof(ReportFlags)))
                {
                    CheckBox box = new CheckBox { Text = flag.ToString(), AutoSize = true };
                    box.CheckedChanged += delegate { if (CheckBoxStateChangedEvent != null) CheckBoxStateChangedEvent(); };
                    boxes.Add(flag, box);
                    panel.Controls.Add(box);
                }
            }
            foreach (CheckBox box in boxes.Values)
                box.Enabled = !readOnly;
        }

        public void InitializeCheckBoxState(Configuration configuration)
        {
            foreach (KeyValuePair<ReportFlags, CheckBox> pair in boxes)
                pair.Value.Checked = configuration.Audit[pair.Key];
        }

        public void SaveCheckBoxState(Configuration configuration)
        {
            foreach (KeyValuePair<ReportFlags, CheckBox> pair in boxes)
                configuration.Audit[pair.Key] = pair.Value.Checked;
        }

        public bool isAnyMIChecked()
        {
            foreach (CheckBox box in boxes.Values)
                if (box.Checked)
                    return true;
            return false;
        }
    }

    /// <summary>Shows a task's servers and the changes it reports.</summary>
    public class ChangeViewerUserControl : UserControl
    {
        private readonly ListBox settings = new ListBox { Dock = DockStyle.Fill };
        public Button btnGenerate = new Button { Text = "Show Settings", Dock = DockStyle.Bottom };

        public ChangeViewerUserControl()
        {
            Controls.Add(settings);
            Controls.Add(btnGenerate);
            btnGenerate.Click += delegate
            {
                MessageBox.Show(this, string.Join(Environment.NewLine, ListItems()), Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            };
        }

        /// <summary>False when there is no task to show (it was never saved).</summary>
        public bool InitializeData(CTaskInfo taskInfo)
        {
            settings.Items.Clear();
            if (taskInfo == null)
                return false;
            foreach (BaseEntry entry in taskInfo.EntryList)
                settings.Items.Add("Server: " + entry.Name);
            settings.Items.Add("Reports: " + new MonInfoRepresentation(taskInfo.Configuration));
            return true;
        }

        private string[] ListItems()
        {
            string[] items = new string[settings.Items.Count];
            settings.Items.CopyTo(items, 0);
            return items;
        }
    }
}

namespace SCMLib
{
    using SCMLib.Forms;

    /// <summary>Edits the kinds of change a saved task reports; OK writes them into the task's Configuration.</summary>
    public class ServerConfigurationSettings : Form
    {
        private readonly CTaskInfo task;
        private readonly ServerConfigSettingsUserControl settings = new ServerConfigSettingsUserControl { Dock = DockStyle.Fill };

        public ServerConfigurationSettings(CTaskInfo task, bool readOnly)
        {
            this.task = task;
            Text = "Server Configuration Settings";
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
            Controls.Add(settings);
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
            settings.InitializeServerConfigSettingsUserControl(readOnly);
            if (task != null)
                settings.InitializeCheckBoxState(task.Configuration);
            ok.Click += delegate
            {
                if (this.task != null)
                    settings.SaveCheckBoxState(this.task.Configuration);
            };
        }
    }
}
