// Part of EllaVanLib, missing from the tree and written from its callers (004 EventManager): the
// shell's browse-for-folder/computer dialog. Here it is the plainest working form: a box where
// the name is typed.
using System.Windows.Forms;

namespace EllaVanLib
{
    public enum BrowseFlags
    {
        None = 0,
        BrowseForComputer = 0x1000
    }

    /// <summary>Shell special folders the browser can start at.</summary>
    public enum CsIdl
    {
        Desktop = 0,
        Network = 0x12
    }

    public class FolderBrowser
    {
        public BrowseFlags Flags { get; set; }
        public string Title { get; set; }
        public string DirectoryPath { get; private set; }
        public string DisplayName { get; private set; }

        public DialogResult ShowDialog(IWin32Window owner, CsIdl root)
        {
            using (var form = new Form { Text = Title, Width = 360, Height = 130, FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent })
            {
                var box = new TextBox { Left = 10, Top = 10, Width = 320 };
                var ok = new Button { Text = "OK", Left = 170, Top = 45, DialogResult = DialogResult.OK };
                var cancel = new Button { Text = "Cancel", Left = 255, Top = 45, DialogResult = DialogResult.Cancel };
                form.Controls.AddRange(new Control[] { box, ok, cancel });
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                var result = form.ShowDialog(owner);
                DisplayName = box.Text.Trim();
                DirectoryPath = string.Empty;
                return result;
            }
        }
    }
}
