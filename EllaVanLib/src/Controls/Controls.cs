// Part of EllaVanLib, missing from the tree and written from its callers (156 report filters and role
// dialog): a text box that takes digits only, and a horizontal rule.
using System.Drawing;
using System.Windows.Forms;

namespace EllaVanLib
{
    /// <summary>A text box that lets through digits, one sign and one decimal separator only.</summary>
    public class CNumericTextBox : TextBox
    {
        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            char c = e.KeyChar;
            string separator = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            bool ok = char.IsControl(c) || char.IsDigit(c)
                || (c == '-' && SelectionStart == 0 && !Text.Contains("-"))
                || (separator.IndexOf(c) >= 0 && !Text.Contains(separator));
            e.Handled = !ok;
            base.OnKeyPress(e);
        }
    }

    /// <summary>A one-pixel etched line across the control's width.</summary>
    public class HorizLine : Control
    {
        public HorizLine()
        {
            Height = 2;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.DrawLine(SystemPens.ControlDark, 0, 0, Width, 0);
            e.Graphics.DrawLine(SystemPens.ControlLightLight, 0, 1, Width, 1);
            base.OnPaint(e);
        }
    }
}

namespace EllaVanLib.Controls
{
    internal static class ControlsNamespace
    {
    }
}
