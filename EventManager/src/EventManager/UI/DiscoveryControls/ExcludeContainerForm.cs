// Part of EventManager, missing from the tree and written from its caller ADUserControl: the window
// where the containers left out of an Active Directory source are listed. Its plainest working
// form: a list, a box to add a canonical name, and Remove, OK and Cancel.
using System.Windows.Forms;

namespace EventManager.UI.DiscoveryControls
{
    public class ExcludeContainerForm : Form
    {
        private readonly ListBox _list = new ListBox { Left = 10, Top = 10, Width = 360, Height = 150 };
        private readonly TextBox _tbContainer = new TextBox { Left = 10, Top = 168, Width = 270 };

        public ExcludeContainerForm(string domain, string userName, string password)
        {
            Text = "Exclude containers";
            Width = 400;
            Height = 270;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            var add = new Button { Text = "Add", Left = 290, Top = 166, Width = 80 };
            var remove = new Button { Text = "Remove", Left = 10, Top = 198, Width = 80 };
            var ok = new Button { Text = "OK", Left = 210, Top = 198, Width = 75, DialogResult = DialogResult.OK };
            var cancel = new Button { Text = "Cancel", Left = 295, Top = 198, Width = 75, DialogResult = DialogResult.Cancel };
            add.Click += (s, e) =>
            {
                var name = _tbContainer.Text.Trim();
                if (name.Length > 0 && !_list.Items.Contains(name)) _list.Items.Add(name);
                _tbContainer.Clear();
            };
            remove.Click += (s, e) => { if (_list.SelectedItem != null) _list.Items.Remove(_list.SelectedItem); };
            Controls.AddRange(new Control[] { _list, _tbContainer, add, remove, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public EllaVanLib.HashSet<string> ExcludeContainers
        {
            get
            {
                var result = new EllaVanLib.HashSet<string>();
                foreach (var item in _list.Items) result.Add(item.ToString());
                return result;
            }
            set
            {
                _list.Items.Clear();
                foreach (var item in value) _list.Items.Add(item);
            }
        }
    }
}
