// Part of FSCRLib, missing from the tree and written from its caller (092 FSUserControl, the NetApp
// filer settings button): the dialog for the account and paths by which a NetApp filer's audit log is
// read. A value marked IsDiff is not known to the page (it differs, or was never entered: the
// password); it stays so until the user types it, and the page keeps its stored value then.
using System;
using System.Windows.Forms;

namespace FSCRLib
{
    public class NetAppSettings : Form
    {
        private readonly TextBox login = new TextBox();
        private readonly TextBox password = new TextBox { UseSystemPasswordChar = true };
        private readonly TextBox fullPath = new TextBox();
        private readonly TextBox sharePath = new TextBox();
        private readonly Button verify = new Button { Text = "Verify" };

        public NetAppSettings()
        {
            Text = "NetApp Filer Settings";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            TableLayoutPanel table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoSize = true };
            AddRow(table, "Login:", login);
            AddRow(table, "Password:", password);
            AddRow(table, "Audit log full path:", fullPath);
            AddRow(table, "Audit log share path:", sharePath);
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
            buttons.Controls.AddRange(new Control[] { cancel, ok, verify });
            Controls.Add(table);
            Controls.Add(buttons);
            AcceptButton = ok;
            CancelButton = cancel;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            login.TextChanged += delegate { IsDiffLogin = false; };
            password.TextChanged += delegate { IsDiffPassword = false; };
            fullPath.TextChanged += delegate { IsDiffFullPath = false; };
            sharePath.TextChanged += delegate { IsDiffSharePath = false; };
        }

        private static void AddRow(TableLayoutPanel table, string caption, TextBox box)
        {
            box.Width = 260;
            table.Controls.Add(new Label { Text = caption, AutoSize = true, Anchor = AnchorStyles.Left });
            table.Controls.Add(box);
        }

        public bool IsDiffLogin { get; private set; } = true;
        public bool IsDiffPassword { get; private set; } = true;
        public bool IsDiffFullPath { get; private set; } = true;
        public bool IsDiffSharePath { get; private set; } = true;
        public string Login => login.Text;
        public string Password => password.Text;
        public string FullPath => fullPath.Text;
        public string SharePath => sharePath.Text;
        public DialogResult Result => DialogResult;

        /// <summary>Shows the stored values; a value marked IsDiff is shown empty.</summary>
        public void LoadConfig(string login, string fullPath, string sharePath, bool isDiffLogin, bool isDiffFullPath, bool isDiffSharePath)
        {
            this.login.Text = isDiffLogin ? string.Empty : login;
            this.fullPath.Text = isDiffFullPath ? string.Empty : fullPath;
            this.sharePath.Text = isDiffSharePath ? string.Empty : sharePath;
            IsDiffLogin = isDiffLogin;
            IsDiffFullPath = isDiffFullPath;
            IsDiffSharePath = isDiffSharePath;
            IsDiffPassword = true;
        }

        public void EnableVerifyButton(bool enable)
        {
            verify.Enabled = enable;
        }
    }
}
