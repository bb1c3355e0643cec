using EllaVan.ChangeReporterProviderInterfaces;
using EllaVan.PENProvider.PENConfiguration;
using PENLib;
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

internal sealed class PenConfigurationForm : Form
{
    private Button btEditBody;
    private Label constLabel1;
    private PictureBox logoPictBox;
    private Label constLabel;
    private TextBox lblFiltersUsers;
    private CheckBox cbxFilterByACName;
    private Button btnOk;
    private Button btCancel;
    private CheckBox chExpiredUsers;
    private CheckBox chEmptyEmail;
    private CheckBox chNeverExpire;
    private CheckBox chShowLogonPwdDays;
    private Label lblFiltersHint;
    private CredentialControl credCredentialControl;
    private CheckBox cbxIgnore;
    private CheckBox cbxTrackExpUsers;
    private readonly IChangeReporterProviderClientProxy m_iClientProxy;
    private readonly bool m_IsFullVersion;
    private readonly IContainer m_components;
    private readonly PENConfigurator m_PENConfigurator;

    public PenConfigurationForm(IChangeReporterProviderClientProxy i_iClientProxy, PENConfigurator i_PENConfigurator, PictureBox i_picLogo)
    {
        this.InitializeComponent();
        if (i_picLogo != null)
        {
            this.logoPictBox.Image = i_picLogo.Image;
        }
        else
        {
            this.logoPictBox.Image = DialogResources.GetIcon03().ToBitmap();
        }
        this.m_PENConfigurator = i_PENConfigurator;
        this.m_iClientProxy = i_iClientProxy;
        this.chShowLogonPwdDays.Checked = this.m_PENConfigurator.Configuration.bIgnoreNextLogonChangePwdUsers;
        this.chNeverExpire.Checked = this.m_PENConfigurator.Configuration.bIgnorePwdNeverExpUsers;
        this.chEmptyEmail.Checked = this.m_PENConfigurator.Configuration.bIgnoreUsersWithoutEmails;
        this.chExpiredUsers.Checked = this.m_PENConfigurator.Configuration.bIgnoreExpiredUsers;
        this.cbxTrackExpUsers.Checked = this.m_PENConfigurator.Configuration.TrackExpiringUsers;
        this.credCredentialControl.Creds = this.m_PENConfigurator.Configuration.credsCredentials;
        this.cbxIgnore.Checked = this.m_PENConfigurator.Configuration.isWorkOnlyWithFineGrandedPolicies;
        this.cbxFilterByACName.Checked = this.m_PENConfigurator.Configuration.bFilterByAccountName;
        string[] array = (string[]) this.m_PENConfigurator.Configuration.lstUsersWildcards.ToArray(typeof(string));
        this.lblFiltersUsers.Text = string.Join(",", array);
        this.m_IsFullVersion = EllaVanLib.AD_Utils.IsFullVersion(ResourceStrings.GetProductName());
    }

    protected override void Dispose(bool i_bDisposing)
    {
        if (i_bDisposing && (this.m_components != null))
        {
            this.m_components.Dispose();
        }
        base.Dispose(i_bDisposing);
    }

    private void InitializeComponent()
    {
        Credentials credentials = new Credentials();
        ComponentResourceManager resources = new ComponentResourceManager(typeof(PenConfigurationForm));
        this.btEditBody = new Button();
        this.constLabel1 = new Label();
        this.logoPictBox = new PictureBox();
        this.constLabel = new Label();
        this.lblFiltersUsers = new TextBox();
        this.cbxFilterByACName = new CheckBox();
        this.btnOk = new Button();
        this.btCancel = new Button();
        this.chExpiredUsers = new CheckBox();
        this.chEmptyEmail = new CheckBox();
        this.chNeverExpire = new CheckBox();
        this.chShowLogonPwdDays = new CheckBox();
        this.lblFiltersHint = new Label();
        this.cbxIgnore = new CheckBox();
        this.cbxTrackExpUsers = new CheckBox();
        this.credCredentialControl = new CredentialControl();
        ((ISupportInitialize) this.logoPictBox).BeginInit();
        base.SuspendLayout();
        this.btEditBody.Location = new Point(0x106, 0x2e);
        this.btEditBody.Name = "btEditBody";
        this.btEditBody.Size = new Size(0x4b, 0x17);
        this.btEditBody.TabIndex = 0x42;
        this.btEditBody.Text = "Edit Body...";
        this.btEditBody.UseVisualStyleBackColor = true;
        this.btEditBody.Click += new EventHandler(this.btEditBody_Click);
        this.constLabel1.AutoSize = true;
        this.constLabel1.Location = new Point(10, 0x33);
        this.constLabel1.Name = "constLabel1";
        this.constLabel1.Size = new Size(0x95, 13);
        this.constLabel1.TabIndex = 0x41;
        this.constLabel1.Text = "Specify access credentials:";
        this.logoPictBox.BackColor = SystemColors.Control;
        this.logoPictBox.Location = new Point(12, 11);
        this.logoPictBox.Name = "logoPictBox";
        this.logoPictBox.Size = new Size(0x20, 0x20);
        this.logoPictBox.TabIndex = 0x4b;
        this.logoPictBox.TabStop = false;
        this.constLabel.Location = new Point(50, 13);
        this.constLabel.Name = "constLabel";
        this.constLabel.Size = new Size(0x11b, 0x1c);
        this.constLabel.TabIndex = 0x40;
        this.constLabel.Text = "Active Directory Password Expiration Notifier configuration";
        this.lblFiltersUsers.Anchor = AnchorStyles.Bottom;
        this.lblFiltersUsers.Enabled = false;
        this.lblFiltersUsers.Location = new Point(0x95, 0xb7);
        this.lblFiltersUsers.Name = "lblFiltersUsers";
        this.lblFiltersUsers.Size = new Size(0xbc, 20);
        this.lblFiltersUsers.TabIndex = 0x48;
        this.lblFiltersUsers.LostFocus += delegate (object sender, EventArgs e) {
            this.m_PENConfigurator.Configuration.lstUsersWildcards = GetArrayList(this.lblFiltersUsers.Text);
        };
        this.cbxFilterByACName.Anchor = AnchorStyles.Bottom;
        this.cbxFilterByACName.Location = new Point(13, 0xbb);
        this.cbxFilterByACName.Name = "cbxFilterByACName";
        this.cbxFilterByACName.Size = new Size(0x90, 0x11);
        this.cbxFilterByACName.TabIndex = 0x47;
        this.cbxFilterByACName.Text = "Filter by Account Name";
        this.cbxFilterByACName.UseVisualStyleBackColor = true;
        this.cbxFilterByACName.CheckedChanged += delegate (object sender, EventArgs e) {
            bool filterByAccountName = this.cbxFilterByACName.Checked;
            this.lblFiltersHint.Enabled = filterByAccountName;
            this.lblFiltersUsers.Enabled = filterByAccountName;
        };
        this.btnOk.Anchor = AnchorStyles.Bottom;
        this.btnOk.Location = new Point(0xb5, 0x181);
        this.btnOk.Name = "btnOk";
        this.btnOk.Size = new Size(0x4b, 0x17);
        this.btnOk.TabIndex = 0x49;
        this.btnOk.Text = "&OK";
        this.btnOk.UseVisualStyleBackColor = true;
        this.btnOk.Click += new EventHandler(this.btnOk_Click);
        this.btCancel.Anchor = AnchorStyles.Bottom;
        this.btCancel.DialogResult = DialogResult.Cancel;
        this.btCancel.Location = new Point(0x106, 0x181);
        this.btCancel.Name = "btCancel";
        this.btCancel.Size = new Size(0x4b, 0x17);
        this.btCancel.TabIndex = 0x4a;
        this.btCancel.Text = "Cancel";
        this.btCancel.UseVisualStyleBackColor = true;
        this.btCancel.Click += new EventHandler(this.btCancel_Click);
        this.chExpiredUsers.Anchor = AnchorStyles.Bottom;
        this.chExpiredUsers.AutoSize = true;
        this.chExpiredUsers.Location = new Point(13, 0xa5);
        this.chExpiredUsers.Name = "chExpiredUsers";
        this.chExpiredUsers.Size = new Size(0x110, 0x11);
        this.chExpiredUsers.TabIndex = 0x46;
        this.chExpiredUsers.Text = "Ignore users with expired passwords";
        this.chExpiredUsers.UseVisualStyleBackColor = true;
        this.chEmptyEmail.Anchor = AnchorStyles.Bottom;
        this.chEmptyEmail.AutoSize = true;
        this.chEmptyEmail.Location = new Point(13, 0x8e);
        this.chEmptyEmail.Name = "chEmptyEmail";
        this.chEmptyEmail.Size = new Size(0xf1, 0x11);
        this.chEmptyEmail.TabIndex = 0x45;
        this.chEmptyEmail.Text = "Ignore users without emails";
        this.chEmptyEmail.UseVisualStyleBackColor = true;
        this.chNeverExpire.Anchor = AnchorStyles.Bottom;
        this.chNeverExpire.AutoSize = true;
        this.chNeverExpire.Location = new Point(13, 0x76);
        this.chNeverExpire.Name = "chNeverExpire";
        this.chNeverExpire.Size = new Size(0x12e, 0x11);
        this.chNeverExpire.TabIndex = 0x44;
        this.chNeverExpire.Text = "Ignore users with Password Never Expires option";
        this.chNeverExpire.UseVisualStyleBackColor = true;
        this.chShowLogonPwdDays.Anchor = AnchorStyles.Bottom;
        this.chShowLogonPwdDays.AutoSize = true;
        this.chShowLogonPwdDays.Location = new Point(13, 0x60);
        this.chShowLogonPwdDays.Name = "chShowLogonPwdDays";
        this.chShowLogonPwdDays.Size = new Size(0x153, 0x11);
        this.chShowLogonPwdDays.TabIndex = 0x43;
        this.chShowLogonPwdDays.Text = "Ignore users with Must Change Password at Next Logon attribute";
        this.chShowLogonPwdDays.UseVisualStyleBackColor = true;
        this.lblFiltersHint.Anchor = AnchorStyles.Bottom;
        this.lblFiltersHint.AutoSize = true;
        this.lblFiltersHint.Enabled = false;
        this.lblFiltersHint.Location = new Point(0x94, 0xd3);
        this.lblFiltersHint.Name = "lblFiltersHint";
        this.lblFiltersHint.Size = new Size(0x54, 13);
        this.lblFiltersHint.TabIndex = 0x4c;
        this.lblFiltersHint.Text = "(comma-separated)";
        this.cbxIgnore.Anchor = AnchorStyles.Bottom;
        this.cbxIgnore.AutoSize = true;
        this.cbxIgnore.Location = new Point(13, 360);
        this.cbxIgnore.Name = "cbxIgnore";
        this.cbxIgnore.Size = new Size(0x113, 0x11);
        this.cbxIgnore.TabIndex = 0x4e;
        this.cbxIgnore.Text = "Limit scope to objects with Fine-Grained Password Policies only";
        this.cbxIgnore.UseVisualStyleBackColor = true;
        this.cbxTrackExpUsers.AutoSize = true;
        this.cbxTrackExpUsers.Location = new Point(13, 0x4b);
        this.cbxTrackExpUsers.Name = "cbxTrackExpUsers";
        this.cbxTrackExpUsers.Size = new Size(0xe8, 0x11);
        this.cbxTrackExpUsers.TabIndex = 0x4f;
        this.cbxTrackExpUsers.Text = "Track password expiring users";
        this.cbxTrackExpUsers.UseVisualStyleBackColor = true;
        this.credCredentialControl.Anchor = AnchorStyles.Bottom;
        credentials.CryptedPassword = string.Empty;
        credentials.Login = string.Empty;
        credentials.Password = string.Empty;
        credentials.UseCreds = false;
        this.credCredentialControl.Creds = credentials;
        this.credCredentialControl.Location = new Point(13, 230);
        this.credCredentialControl.Name = "credCredentialControl";
        this.credCredentialControl.Size = new Size(0x145, 0x7c);
        this.credCredentialControl.TabIndex = 0x4d;
        base.AcceptButton = this.btnOk;
        base.AutoScaleDimensions = new SizeF(6f, 13f);
        base.AutoScaleMode = AutoScaleMode.Font;
        base.CancelButton = this.btCancel;
        base.ClientSize = new Size(0x15d, 420);
        base.Controls.Add(this.cbxTrackExpUsers);
        base.Controls.Add(this.cbxIgnore);
        base.Controls.Add(this.credCredentialControl);
        base.Controls.Add(this.lblFiltersHint);
        base.Controls.Add(this.btEditBody);
        base.Controls.Add(this.constLabel1);
        base.Controls.Add(this.logoPictBox);
        base.Controls.Add(this.constLabel);
        base.Controls.Add(this.lblFiltersUsers);
        base.Controls.Add(this.cbxFilterByACName);
        base.Controls.Add(this.btnOk);
        base.Controls.Add(this.btCancel);
        base.Controls.Add(this.chExpiredUsers);
        base.Controls.Add(this.chEmptyEmail);
        base.Controls.Add(this.chNeverExpire);
        base.Controls.Add(this.chShowLogonPwdDays);
        base.FormBorderStyle = FormBorderStyle.FixedDialog;
        base.Icon = (Icon) resources.GetObject("$this.Icon");
        base.Margin = new Padding(2);
        base.MaximizeBox = false;
        base.MinimizeBox = false;
        base.Name = "MainForm";
        base.ShowIcon = false;
        base.ShowInTaskbar = false;
        base.StartPosition = FormStartPosition.CenterParent;
        this.Text = "Active Directory Password Expiration Notifier Configuration";
        ((ISupportInitialize) this.logoPictBox).EndInit();
        base.ResumeLayout(false);
        base.PerformLayout();
    }

    private void OnButtonOkClick()
    {
        try
        {
            this.m_iClientProxy.ProviderConfiguration = this.m_PENConfigurator.Save();
            this.m_iClientProxy.Update();
        }
        catch (COMException exception)
        {
            MessageBox.Show(this, exception.Message, DialogResources.GetErrorTitle(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }
    }

    private static ArrayList GetArrayList(string text)
    {
        string[] items = text.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
        return new ArrayList(items);
    }

    private void btCancel_Click(object sender, EventArgs e)
    {
        base.Close();
    }

    private void btnOk_Click(object sender, EventArgs e)
    {
        if (this.credCredentialControl.Creds.UseCreds && string.IsNullOrEmpty(this.credCredentialControl.Creds.Login.Trim()))
        {
            MessageBox.Show("Please specify the user name.", ResourceStrings.GetMessageCaption(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            this.credCredentialControl.SelectPwfField();
            return;
        }
        this.m_PENConfigurator.Configuration.bIgnoreNextLogonChangePwdUsers = this.chShowLogonPwdDays.Checked;
        this.m_PENConfigurator.Configuration.bIgnorePwdNeverExpUsers = this.chNeverExpire.Checked;
        this.m_PENConfigurator.Configuration.bIgnoreUsersWithoutEmails = this.chEmptyEmail.Checked;
        this.m_PENConfigurator.Configuration.bIgnoreExpiredUsers = this.chExpiredUsers.Checked;
        this.m_PENConfigurator.Configuration.bFilterByAccountName = this.cbxFilterByACName.Checked;
        this.m_PENConfigurator.Configuration.lstUsersWildcards = GetArrayList(this.lblFiltersUsers.Text);
        this.m_PENConfigurator.Configuration.credsCredentials = this.credCredentialControl.Creds;
        this.m_PENConfigurator.Configuration.isWorkOnlyWithFineGrandedPolicies = this.cbxIgnore.Checked;
        this.m_PENConfigurator.Configuration.TrackExpiringUsers = this.cbxTrackExpUsers.Checked;
        this.OnButtonOkClick();
        base.Close();
    }

    private void btEditBody_Click(object sender, EventArgs e)
    {
        if (!this.m_IsFullVersion)
        {
            MessageBox.Show(ResourceStrings.GetFullVersionRequiredMessage(), ResourceStrings.GetMessageCaption(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            this.btEditBody.Enabled = false;
        }
        else
        {
            if (!File.Exists(this.m_PENConfigurator.Configuration.AdminReportTemplate))
            {
                File.WriteAllText(this.m_PENConfigurator.Configuration.AdminReportTemplate, ResourceStrings.GetDefaultTemplateText());
            }
            new EllaVanLib.CTemplateEditorDlg(this.m_PENConfigurator.Configuration.AdminReportTemplate).ShowDialog(this);
        }
    }
}
