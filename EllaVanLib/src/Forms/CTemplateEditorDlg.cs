// Part of EllaVanLib, missing from the tree and written from its callers (137 PEN provider): the
// editor of a mail template file (HTML text). OK writes the text back to the file.
using System.IO;
using System.Windows.Forms;

namespace EllaVanLib
{
    public class CTemplateEditorDlg : Form
    {
        private readonly string file;
        private readonly TextBox text = new TextBox { Multiline = true, ScrollBars = ScrollBars.Both, WordWrap = false, Dock = DockStyle.Fill, AcceptsReturn = true, AcceptsTab = true };

        public CTemplateEditorDlg(string file)
        {
            this.file = file;
            Text = "Template: " + Path.GetFileName(file);
            Width = 640;
            Height = 480;
            text.Text = File.Exists(file) ? File.ReadAllText(file) : string.Empty;
            Button ok = new Button { Text = "OK", Dock = DockStyle.Right };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Right };
            ok.Click += delegate { Save(); DialogResult = DialogResult.OK; };
            Panel buttons = new Panel { Dock = DockStyle.Bottom, Height = 30 };
            buttons.Controls.AddRange(new Control[] { ok, cancel });
            Controls.Add(text);
            Controls.Add(buttons);
            CancelButton = cancel;
        }

        private void Save()
        {
            File.WriteAllText(file, text.Text);
        }
    }
}
