// Part of EllaVanLib, missing from the tree and written from its caller (156 AdvancedReportUploadForm):
// asks once for a user name and password after a server refused the connection.
using System.Drawing;
using System.Windows.Forms;

namespace EllaVanLib
{
    public class CredentialFormOnePass : Form
    {
        public TextBox ctrlUserName = new TextBox { Location = new Point(100, 62), Width = 220 };
        public TextBox ctrlPasswd = new TextBox { Location = new Point(100, 90), Width = 220, UseSystemPasswordChar = true };
        private readonly Label bottomLabel = new Label { Location = new Point(12, 120), AutoSize = true, Text = "The credentials are used for this connection only." };

        /// <param name="message">Why the credentials are asked for.</param>
        /// <param name="userName">The user name to start with.</param>
        public CredentialFormOnePass(string message, string userName)
        {
            ClientSize = new Size(336, 180);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ctrlUserName.Text = userName;
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(164, 146) };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(245, 146) };
            Controls.AddRange(new Control[]
            {
                new Label { Text = message, Location = new Point(12, 10), Size = new Size(312, 44) },
                new Label { Text = "User name:", Location = new Point(12, 65), AutoSize = true }, ctrlUserName,
                new Label { Text = "Password:", Location = new Point(12, 93), AutoSize = true }, ctrlPasswd,
                bottomLabel, ok, cancel
            });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>Whether the note under the fields is shown.</summary>
        public bool BtmLabel
        {
            get { return bottomLabel.Visible; }
            set { bottomLabel.Visible = value; }
        }

        /// <summary>Whether the form warns that the credentials given before were wrong.</summary>
        public bool WarnAboutWrongCreds { get; set; }
    }
}
