// Part of EllaVanLib, missing from the tree and written from its caller (089 ELMUserControl): a small
// help picture that shows its text as a tooltip when the pointer rests on it.
using System.Windows.Forms;

namespace EllaVanLib.Controls
{
    public class HelpIcon : PictureBox
    {
        private readonly ToolTip toolTip = new ToolTip();
        private string toolTipText;

        public string ToolTipText
        {
            get { return toolTipText; }
            set
            {
                toolTipText = value;
                toolTip.SetToolTip(this, value);
            }
        }
    }
}
