// Part of EllaVan.SnapInLib, missing from the tree and written from its callers (156 SqlRolesMgrDlg): a
// dialog that asks for one name, and an error box with the error's details under it.
using System.Drawing;
using System.Windows.Forms;

namespace EllaVan.SnapInLib
{
    /// <summary>Asks for the name of a member to add (NewMember).</summary>
    public class UserInputForm : Form
    {
        private readonly TextBox member = new TextBox { Location = new Point(12, 32), Width = 300 };

        public UserInputForm()
        {
            Text = "Add member";
            ClientSize = new Size(324, 100);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(156, 66) };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(237, 66) };
            Controls.AddRange(new Control[] { new Label { Text = "User or group (DOMAIN\\name):", Location = new Point(12, 10), AutoSize = true }, member, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public string NewMember
        {
            get { return member.Text; }
        }
    }
}

namespace EllaVan.SnapInLib.Forms
{
    public static class ErrorBoxWithDetails
    {
        /// <summary>Shows message and, under it, the details of the error.</summary>
        public static DialogResult Show(string message, string details, string caption, IWin32Window owner)
        {
            return MessageBox.Show(owner, message + "\n\n" + details, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
