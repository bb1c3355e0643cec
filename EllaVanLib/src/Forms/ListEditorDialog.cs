// Part of EllaVanLib, missing from the tree: the list editor behind AD_Utils.EditList and the PEN
// group selection (137), one item a line.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace EllaVanLib.Forms
{
    public class ListEditorDialog : Form
    {
        private readonly TextBox text = new TextBox { Multiline = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill, AcceptsReturn = true };

        public ListEditorDialog(string caption, string hint, IEnumerable items)
        {
            Text = caption;
            Width = 420;
            Height = 320;
            StartPosition = FormStartPosition.CenterParent;
            text.Lines = items.Cast<object>().Select(i => i.ToString()).ToArray();
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Right };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Right };
            Panel buttons = new Panel { Dock = DockStyle.Bottom, Height = 30 };
            buttons.Controls.AddRange(new Control[] { ok, cancel });
            Controls.Add(text);
            Controls.Add(new Label { Text = hint, Dock = DockStyle.Top });
            Controls.Add(buttons);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>The lines that hold text, trimmed.</summary>
        public List<string> Items
        {
            get { return text.Lines.Select(l => l.Trim()).Where(l => l.Length > 0).ToList(); }
        }
    }
}
