// Part of EventManager, missing from the tree and written from its caller Program.ShowTasksWindow:
// the task window that EventManager.exe opens without arguments. Its plainest working form: the
// collection tasks it is handed, one a row; nothing else in the code reads from it.
using System.Collections.Generic;
using System.Windows.Forms;
using ELMLib;
using ELMLib.Configuration;

namespace EventManager.UI
{
    internal sealed class SingeUI : Form
    {
        public SingeUI(List<TaskInfo> tasks, ConfigServerCommonConfiguration taskStorage)
        {
            Text = "Event Manager";
            Width = 520;
            Height = 320;
            StartPosition = FormStartPosition.CenterScreen;
            var list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
            list.Columns.Add("Task", 200);
            list.Columns.Add("Repository", 300);
            foreach (var task in tasks)
                list.Items.Add(new ListViewItem(new[] { task.Profile, task.FullRepositoryPath }));
            var close = new Button { Text = "Close", Dock = DockStyle.Bottom, DialogResult = DialogResult.Cancel };
            Controls.Add(list);
            Controls.Add(close);
            CancelButton = close;
        }
    }
}
