// Part of PENLib, missing from the tree and written from its callers (137 PENConfiguration,
// PenConfigurationForm): the account the notifier reads the directory with, and the control that
// edits it. Stored with the provider's configuration; the password only in its encrypted form
// (CryptedPassword, sessioninterfaces.EllaVanEncription).
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace PENLib
{
    public class Credentials
    {
        /// <summary>Use this account instead of the task's own.</summary>
        public bool UseCreds { get; set; }

        public string Login { get; set; } = string.Empty;

        public string CryptedPassword { get; set; } = string.Empty;

        [XmlIgnore]
        public string Password
        {
            get { return string.IsNullOrEmpty(CryptedPassword) ? string.Empty : sessioninterfaces.EllaVanEncription.Decrypt(CryptedPassword); }
            set { CryptedPassword = string.IsNullOrEmpty(value) ? string.Empty : sessioninterfaces.EllaVanEncription.Encrypt(value); }
        }
    }

    /// <summary>A check box "use this account", the account's name and its password.</summary>
    public class CredentialControl : UserControl
    {
        private readonly CheckBox useCreds = new CheckBox { Text = "Use this account", Location = new Point(3, 3), AutoSize = true };
        private readonly Label loginLabel = new Label { Text = "User name:", Location = new Point(3, 34), AutoSize = true };
        private readonly TextBox login = new TextBox { Location = new Point(90, 31), Width = 200 };
        private readonly Label passwordLabel = new Label { Text = "Password:", Location = new Point(3, 64), AutoSize = true };
        private readonly TextBox password = new TextBox { Location = new Point(90, 61), Width = 200, UseSystemPasswordChar = true };

        public CredentialControl()
        {
            Controls.AddRange(new Control[] { useCreds, loginLabel, login, passwordLabel, password });
            useCreds.CheckedChanged += delegate { login.Enabled = password.Enabled = useCreds.Checked; };
            login.Enabled = password.Enabled = false;
        }

        /// <summary>The account shown; reading it gives a new object holding what the fields hold.</summary>
        public Credentials Creds
        {
            get { return new Credentials { UseCreds = useCreds.Checked, Login = login.Text, Password = password.Text }; }
            set
            {
                Credentials creds = value ?? new Credentials();
                useCreds.Checked = creds.UseCreds;
                login.Text = creds.Login ?? string.Empty;
                password.Text = creds.Password;
            }
        }

        /// <summary>Puts the focus in the user name field (PenConfigurationForm, when it is empty).</summary>
        public void SelectPwfField()
        {
            login.Focus();
        }
    }
}
