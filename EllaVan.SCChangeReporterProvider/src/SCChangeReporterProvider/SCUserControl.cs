/*
 * Implements a management console settings page that loads the Change Reporter provider
 * configuration from the parent view's client proxy, shows it in checkboxes and a mail recipients
 * control, and writes each change back at once. Initialize stores the parent view and subscribes
 * to its Show event, so every Show runs LoadConfig. LoadConfig checks the licence: without one, it
 * hides the provider controls and shows a licence notice; with one, it fills CC from the proxy and
 * then the controls from CC. Checkbox, recipient, enable and re-sync changes update
 * CC.Configuration and then call SaveConfig. The Change Viewer and Re-sync buttons open dialogs
 * built from task info loaded by the proxy's managed object name.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using Microsoft.ManagementConsole;
using SCMLib;
using EllaVanLib;
using SCMLib.TaskInfo;
using EllaVan.SCChangeReporterProvider.Forms;
using EllaVan.ChangeReporterProviderInterfaces;
using sessioninterfaces;

namespace EllaVan.SCChangeReporterProvider
{
    /// <summary>
    /// Settings page for Change Reporter email and agent options. Without a valid licence, it shows
    /// only the licence notice.
    /// </summary>
    public class SCUserControl : EllavanUserControl, IFormViewControl
    {
        /// <summary>
        /// Raises MailRecipientsChangedEvent when recipients change, which this control answers
        /// with a save that does not run a full proxy update.
        /// </summary>
        private EllaVan.ChangeReporterProviderInterfaces.MailRecipientsUserControl mailRecipientsControl;

        private CheckBox cbEnableProvider;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label18;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.CheckBox useAgentsCheckBox;
        private System.Windows.Forms.LinkLabel licensedLinkLabel;
        private EllaVanLib.Controls.HelpIcon HelpIcon1;
        private System.Windows.Forms.Button changeViewerLink;
        private System.Windows.Forms.Label PanelMail2;
        private System.Windows.Forms.Label ConfigureAuto;
        private System.Windows.Forms.PictureBox pictureBox2;
        private System.Windows.Forms.Label PanelMail3;
        private System.Windows.Forms.Button resyncButton;
        private System.Windows.Forms.PictureBox pictureBox6;
        private System.Windows.Forms.Label LeftLine5;
        private System.Windows.Forms.Label LabelBasicAccount;
        private System.Windows.Forms.Label LabelName;
        private System.Windows.Forms.CheckBox useAuditingCheckBox;
        private System.Windows.Forms.Label LabelAuditPolicy;

        /// <summary>
        /// Replaced by a new dialog on each Re-sync click, so it holds only the most recent one.
        /// </summary>
        private ServerConfigurationSettings serverConfigurationSettings;
        /// <summary>
        /// Null until IFormViewControl.Initialize runs; every proxy read and write goes through it.
        /// </summary>
        private ProviderFormView ParentView;
        /// <summary>
        /// Holds the working configuration that the controls edit and SaveConfig serializes with
        /// Save; it lives as long as the control and is reloaded on each licensed Show.
        /// </summary>
        private SCConfigurator CC = new SCConfigurator();
        /// <summary>
        /// Used only on the save path that does not run a full proxy Update.
        /// </summary>
        private ScheduleTaskCommandLineCreator taskCommandLineCreator = new ScheduleTaskCommandLineCreator();

        public SCUserControl()
        {
            InitializeComponent();
            this.Dock = DockStyle.Fill;
            // Comes after InitializeComponent, which sets this tooltip to an empty string and
            // would otherwise overwrite it.
            this.HelpIcon1.ToolTipText = SCMLib.Properties.Resources.STR_AGENTS_TOOLTIP;
        }

        /// <summary>
        /// Leaves the headings and the licence link visible. Unchecking the enable checkbox here
        /// saves nothing, because that checkbox reacts to Click, not CheckedChanged.
        /// </summary>
        private void ConfigureMeForProviderType()
        { 
            this.mailRecipientsControl.Hide();
            this.cbEnableProvider.Checked = false;
            this.cbEnableProvider.Enabled = false;
            this.cbEnableProvider.Hide();
            this.useAgentsCheckBox.Hide();
            this.useAuditingCheckBox.Hide();
            this.HelpIcon1.Hide();
            this.changeViewerLink.Hide();
            this.PanelMail2.Hide();
            this.ConfigureAuto.Hide();
            this.PanelMail3.Hide();
            this.pictureBox2.Hide();
            this.pictureBox6.Hide();
            this.LabelBasicAccount.Hide();
            this.LabelName.Hide();
            this.LeftLine5.Hide();
            this.resyncButton.Hide();
            this.LabelAuditPolicy.Hide();
            this.label18.Hide();
            ShowLicenseLink();
        }

        /// <summary>
        /// Queries LicenseHelper(false) for each condition and picks one of three texts, each with
        /// its own link range and link data.
        /// </summary>
        private void ShowLicenseLink()
        {
            // Order matters: an old-generation licence that has also expired falls through to the
            // expired branch.
            if (SCMLib.Globals.LicenseHelper(false).IsOldLicenseGeneration && !SCMLib.Globals.LicenseHelper(false).IsLicenseExpiredSQLCR)
            {
                string demoLink = StringTable.LookupString(111604450);
                // Clearing comes before Add because this runs on every Show, and the designer
                // already adds a link at 167,22; adding an overlapping link would throw.
                this.licensedLinkLabel.Links.Clear();
                this.licensedLinkLabel.Text = EllaVanLib.LicenseHelper.GetOldLicenseGenerationText(false);
                // The offsets index into the text set just above and must be changed together with
                // that text. The link data is a URL the click handler opens with Process.Start.
                licensedLinkLabel.Links.Add(167, 22, string.Format(ConfigurationResources.GetText32(), demoLink));
            }
            else if (SCMLib.Globals.LicenseHelper(false).IsLicenseExpiredSQLCR)
            {
                this.licensedLinkLabel.Links.Clear();
                this.licensedLinkLabel.Text = ConfigurationResources.GetText26();
                // The offsets 93 and 15 index into the text set just above, so the two must be
                // changed together.
                this.licensedLinkLabel.Links.Add(93, 15, ConfigurationResources.GetText27());
            }
            else
            {
                this.licensedLinkLabel.Links.Clear();
                this.licensedLinkLabel.Text = ConfigurationResources.GetMessageText();
                // The offsets 72 and 15 index into the text set just above, so the two must be
                // changed together.
                this.licensedLinkLabel.Links.Add(72, 15, ConfigurationResources.GetText27());
            }

            this.licensedLinkLabel.Show();
        }

        public void LoadConfig()
        {
            // Runs on every Show, so a licence change takes effect the next time the view is
            // shown.
            bool licenseChecked = SCMLib.Globals.LicenseHelper(false).CheckLicense();

            if (licenseChecked == false)
            {
                // Returns before the provider configuration is read, so CC keeps whatever it held
                // before.
                ConfigureMeForProviderType();
                return;
            }

            // Must run before the panel is filled, since every control reads CC.Configuration.
            this.CC.Load(ParentView.ClientProxy.ProviderConfiguration);
            SetChangeReporterAgentPannel();
        }

        private void SetChangeReporterAgentPannel()
        {
            // The agents checkbox reacts to Click, so setting Checked here does not save anything.
            this.useAgentsCheckBox.Checked = this.CC.Configuration.UseAgents;
            // This checkbox listens to CheckedChanged, unlike the other two, which use Click.
            // Setting it here can fire its handler, which saves the configuration during load.
            this.useAuditingCheckBox.Checked = this.CC.Configuration.ConfigureAuditOnServers;
            cbEnableProvider.Checked = this.CC.Configuration.EnableProvider;
            SetMailRecipientAndBasicEmailAccountControls();
            // Runs after the Checked values are assigned, because it reads them to decide what is
            // enabled.
            ToggleMailRecipientsControl();
        }

        /// <summary>
        /// The enable checkbox's Click handler also calls this before it stores the new value in CC
        /// and calls SaveConfig(true), so controls follow the checkbox at once.
        /// </summary>
        private void ToggleMailRecipientsControl()
        {
            this.mailRecipientsControl.Enabled = cbEnableProvider.Checked;
            useAgentsCheckBox.Enabled = cbEnableProvider.Checked;
            // Auditing can be changed only while the provider is enabled and agents are on.
            useAuditingCheckBox.Enabled = cbEnableProvider.Checked && useAgentsCheckBox.Checked;
            HelpIcon1.Enabled = cbEnableProvider.Checked;
            changeViewerLink.Enabled = cbEnableProvider.Checked;
            PanelMail2.Enabled = cbEnableProvider.Checked;
            ConfigureAuto.Enabled = cbEnableProvider.Checked;
            PanelMail3.Enabled = cbEnableProvider.Checked;
            pictureBox2.Enabled = cbEnableProvider.Checked;
            pictureBox6.Enabled = cbEnableProvider.Checked;
            LabelBasicAccount.Enabled = cbEnableProvider.Checked;
            LabelName.Enabled = cbEnableProvider.Checked;
            LeftLine5.Enabled = cbEnableProvider.Checked;
            resyncButton.Enabled = cbEnableProvider.Checked;
            LabelAuditPolicy.Enabled = cbEnableProvider.Checked;
        }

        /// <summary>
        /// Runs on every licensed load and passes the recipients control the current configuration
        /// object, so it edits CC directly.
        /// </summary>
        private void SetMailRecipientAndBasicEmailAccountControls()
        {
            // This is a direct cast, so a Configuration that is not a MailRecipientsProvider
            // throws InvalidCastException.
            this.mailRecipientsControl.InitializeMailRecipientsProvider((MailRecipientsProvider)CC.Configuration, ConfigurationResources.GetText28());
     
            // Removing before adding keeps exactly one subscription across repeated Shows; without
            // it each Show would add another handler, and one change would save once per handler.
            this.mailRecipientsControl.MailRecipientsChangedEvent -= new MailRecipientsUserControl.MailRecipientsChanged(MailRecipientsChangedHandler);
            this.mailRecipientsControl.MailRecipientsChangedEvent += new MailRecipientsUserControl.MailRecipientsChanged(MailRecipientsChangedHandler);
        }

        /// <summary>
        /// Saves without a full update, so recipient edits only rewrite the configuration and the
        /// scheduled-task parameters.
        /// </summary>
        public void MailRecipientsChangedHandler()
        {
            SaveConfig(false);
        }

        /// <summary>
        /// Every change handler on this page ends here. When agents are turned off, the agents
        /// handler sets the auditing checkbox's Checked, whose CheckedChanged handler saves too, so
        /// one click can save twice.
        /// </summary>
        public void SaveConfig(bool needUpdateTasks)
        {
            try
            {
                // The configuration is written to the proxy first, so Update and
                // SaveSCCRParameters see the new values. Only COM errors are caught; any other
                // exception reaches the caller.
                ParentView.ClientProxy.ProviderConfiguration = CC.Save();

                // Passing true runs a full proxy Update, which the enable checkbox requests.
                // Passing false only saves the scheduled-task parameters.
                if (needUpdateTasks)
                {
                    ParentView.ClientProxy.Update();
                }
                else
                {
                    taskCommandLineCreator.SaveSCCRParameters(ParentView.ClientProxy);
                }
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                // The message box has this control as owner and shows the COM error's own message.
                MessageBox.Show(this, ex.Message, ProviderStrings.GetErrorCaption(), MessageBoxButtons.OK,
                    MessageBoxIcon.Exclamation);
            }
        }

        #region Overrides

        /// <summary>
        /// Performs additional custom processes when releasing unmanaged and optionally managed resources.
        /// </summary>
        /// <param name="disposing"><b>true</b> to release both managed and unmanaged resources; <b>false</b> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        private System.ComponentModel.IContainer components = null;

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SCUserControl));
            this.cbEnableProvider = new System.Windows.Forms.CheckBox();
            this.label12 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label18 = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.useAgentsCheckBox = new System.Windows.Forms.CheckBox();
            this.licensedLinkLabel = new System.Windows.Forms.LinkLabel();
            this.mailRecipientsControl = new EllaVan.ChangeReporterProviderInterfaces.MailRecipientsUserControl();
            this.HelpIcon1 = new EllaVanLib.Controls.HelpIcon();
            this.changeViewerLink = new System.Windows.Forms.Button();
            this.PanelMail2 = new System.Windows.Forms.Label();
            this.ConfigureAuto = new System.Windows.Forms.Label();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.PanelMail3 = new System.Windows.Forms.Label();
            this.resyncButton = new System.Windows.Forms.Button();
            this.pictureBox6 = new System.Windows.Forms.PictureBox();
            this.LeftLine5 = new System.Windows.Forms.Label();
            this.LabelBasicAccount = new System.Windows.Forms.Label();
            this.LabelName = new System.Windows.Forms.Label();
            this.useAuditingCheckBox = new System.Windows.Forms.CheckBox();
            this.LabelAuditPolicy = new System.Windows.Forms.Label();
            this.panel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.EllavanEMC)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox6)).BeginInit();
            this.SuspendLayout();
            // 
            // panel
            // 
            this.panel.AutoScroll = true;
            this.panel.AutoSize = true;
            this.panel.Controls.Add(this.LabelBasicAccount);
            this.panel.Controls.Add(this.LeftLine5);
            this.panel.Controls.Add(this.pictureBox6);
            this.panel.Controls.Add(this.pictureBox2);
            this.panel.Controls.Add(this.ConfigureAuto);
            this.panel.Controls.Add(this.PanelMail2);
            this.panel.Controls.Add(this.useAuditingCheckBox);
            this.panel.Controls.Add(this.HelpIcon1);
            this.panel.Controls.Add(this.useAgentsCheckBox);
            this.panel.Controls.Add(this.mailRecipientsControl);
            this.panel.Controls.Add(this.label18);
            this.panel.Controls.Add(this.label2);
            this.panel.Controls.Add(this.pictureBox1);
            this.panel.Controls.Add(this.LabelAuditPolicy);
            this.panel.Controls.Add(this.LabelName);
            this.panel.Controls.Add(this.resyncButton);
            this.panel.Controls.Add(this.PanelMail3);
            this.panel.Controls.Add(this.changeViewerLink);
            this.panel.Controls.Add(this.licensedLinkLabel);
            this.panel.Controls.Add(this.cbEnableProvider);
            this.panel.Controls.Add(this.label12);
            this.panel.Size = new System.Drawing.Size(828, 660);
            this.panel.Controls.SetChildIndex(this.label12, 0);
            this.panel.Controls.SetChildIndex(this.cbEnableProvider, 0);
            this.panel.Controls.SetChildIndex(this.licensedLinkLabel, 0);
            this.panel.Controls.SetChildIndex(this.changeViewerLink, 0);
            this.panel.Controls.SetChildIndex(this.PanelMail3, 0);
            this.panel.Controls.SetChildIndex(this.resyncButton, 0);
            this.panel.Controls.SetChildIndex(this.LabelName, 0);
            this.panel.Controls.SetChildIndex(this.EllavanEMC, 0);
            this.panel.Controls.SetChildIndex(this.license, 0);
            this.panel.Controls.SetChildIndex(this.LabelAuditPolicy, 0);
            this.panel.Controls.SetChildIndex(this.pictureBox1, 0);
            this.panel.Controls.SetChildIndex(this.label2, 0);
            this.panel.Controls.SetChildIndex(this.label18, 0);
            this.panel.Controls.SetChildIndex(this.mailRecipientsControl, 0);
            this.panel.Controls.SetChildIndex(this.useAgentsCheckBox, 0);
            this.panel.Controls.SetChildIndex(this.HelpIcon1, 0);
            this.panel.Controls.SetChildIndex(this.useAuditingCheckBox, 0);
            this.panel.Controls.SetChildIndex(this.PanelMail2, 0);
            this.panel.Controls.SetChildIndex(this.ConfigureAuto, 0);
            this.panel.Controls.SetChildIndex(this.pictureBox2, 0);
            this.panel.Controls.SetChildIndex(this.pictureBox6, 0);
            this.panel.Controls.SetChildIndex(this.LeftLine5, 0);
            this.panel.Controls.SetChildIndex(this.LabelBasicAccount, 0);
            // 
            // license
            // 
            this.license.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.license.Size = new System.Drawing.Size(425, 21);
            // 
            // cbEnableProvider
            // 
            this.cbEnableProvider.AutoSize = true;
            this.cbEnableProvider.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.cbEnableProvider.ForeColor = System.Drawing.Color.Black;
            this.cbEnableProvider.Location = new System.Drawing.Point(34, 133);
            this.cbEnableProvider.Name = "cbEnableProvider";
            this.cbEnableProvider.Size = new System.Drawing.Size(240, 19);
            this.cbEnableProvider.TabIndex = 20;
            this.cbEnableProvider.Text = "Allow Ellavan Change Reporter to send emails";
            this.cbEnableProvider.UseVisualStyleBackColor = true;
            this.cbEnableProvider.Click += new System.EventHandler((sender, e) => { 
                ToggleMailRecipientsControl();
                CC.Configuration.EnableProvider = this.cbEnableProvider.Checked;
                SaveConfig(true);
                    });
            // 
            // label12
            // 
            this.label12.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label12.ForeColor = System.Drawing.Color.Black;
            this.label12.Location = new System.Drawing.Point(82, 95);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(685, 30);
            this.label12.TabIndex = 5;
            this.label12.Text = "Provide recipients for Change Summary emails.";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Tahoma", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label2.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.label2.Location = new System.Drawing.Point(81, 61);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(336, 30);
            this.label2.TabIndex = 1;
            this.label2.Text = "Overall Settings";
            // 
            // label18
            // 
            this.label18.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label18.Location = new System.Drawing.Point(33, 169);
            this.label18.Name = "label18";
            this.label18.Size = new System.Drawing.Size(723, 2);
            this.label18.TabIndex = 2;
            this.label18.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(23, 67);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(48, 48);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBox1.TabIndex = 112;
            this.pictureBox1.TabStop = false;
            // 
            // useAgentsCheckBox
            // 
            this.useAgentsCheckBox.AutoSize = true;
            this.useAgentsCheckBox.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.useAgentsCheckBox.ForeColor = System.Drawing.Color.Black;
            this.useAgentsCheckBox.Location = new System.Drawing.Point(33, 409);
            this.useAgentsCheckBox.Name = "PanelMail";
            this.useAgentsCheckBox.Size = new System.Drawing.Size(219, 19);
            this.useAgentsCheckBox.TabIndex = 40;
            this.useAgentsCheckBox.Text = "Enable Agent-based reporting";
            this.useAgentsCheckBox.UseVisualStyleBackColor = true;
            this.useAgentsCheckBox.Click += new System.EventHandler((sender, e) => {
                this.CC.Configuration.UseAgents = this.useAgentsCheckBox.Checked;
                if (!this.CC.Configuration.UseAgents)
                {
                    this.CC.Configuration.ConfigureAuditOnServers = false;
                }

                this.useAuditingCheckBox.Enabled = this.CC.Configuration.UseAgents;
                this.useAuditingCheckBox.Checked = this.CC.Configuration.ConfigureAuditOnServers;
                    SaveConfig(false);
                    });
            // 
            // licensedLinkLabel
            // 
            this.licensedLinkLabel.AutoSize = true;
            this.licensedLinkLabel.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.licensedLinkLabel.ForeColor = System.Drawing.Color.Black;
            this.licensedLinkLabel.LinkArea = new System.Windows.Forms.LinkArea(167, 22);
            this.licensedLinkLabel.Location = new System.Drawing.Point(28, 138);
            this.licensedLinkLabel.Margin = new System.Windows.Forms.Padding(0);
            this.licensedLinkLabel.MaximumSize = new System.Drawing.Size(730, 0);
            this.licensedLinkLabel.Name = "serverStatusLink";
            this.licensedLinkLabel.Size = new System.Drawing.Size(0, 20);
            this.licensedLinkLabel.TabIndex = 115;
            this.licensedLinkLabel.TabStop = true;
            this.licensedLinkLabel.UseCompatibleTextRendering = true;
            this.licensedLinkLabel.Visible = false;
            this.licensedLinkLabel.LinkClicked += new LinkLabelLinkClickedEventHandler((sender, e) => {
                    if (e.Link.LinkData != null && e.Link.LinkData is string)
                        Process.Start((string)e.Link.LinkData);
                    });
            // 
            // mailRecipientsControl
            // 
            this.mailRecipientsControl.BackColor = System.Drawing.Color.White;
            this.mailRecipientsControl.Location = new System.Drawing.Point(29, 173);
            this.mailRecipientsControl.Name = "mailRecipientsControl";
            this.mailRecipientsControl.Size = new System.Drawing.Size(734, 204);
            this.mailRecipientsControl.TabIndex = 30;
            // 
            // HelpIcon1
            // 
            this.HelpIcon1.Image = ((System.Drawing.Image)(resources.GetObject("HelpIcon1.Image")));
            this.HelpIcon1.Location = new System.Drawing.Point(256, 409);
            this.HelpIcon1.Name = "HelpIcon1";
            this.HelpIcon1.Size = new System.Drawing.Size(16, 16);
            this.HelpIcon1.TabIndex = 45;
            this.HelpIcon1.TabStop = false;
            this.HelpIcon1.ToolTipText = "";
            // 
            // changeViewerLink
            // 
            this.changeViewerLink.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.changeViewerLink.Location = new System.Drawing.Point(621, 589);
            this.changeViewerLink.Name = "changeViewerLink";
            this.changeViewerLink.Size = new System.Drawing.Size(135, 24);
            this.changeViewerLink.TabIndex = 75;
            this.changeViewerLink.Text = "Change Viewer";
            this.changeViewerLink.UseVisualStyleBackColor = true;
            this.changeViewerLink.Click += new EventHandler(ShowChangeViewer);
            // 
            // PanelMail2
            // 
            this.PanelMail2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.PanelMail2.Location = new System.Drawing.Point(31, 549);
            this.PanelMail2.Name = "PanelMail2";
            this.PanelMail2.Size = new System.Drawing.Size(725, 2);
            this.PanelMail2.TabIndex = 71;
            this.PanelMail2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // ConfigureAuto
            // 
            this.ConfigureAuto.AutoSize = true;
            this.ConfigureAuto.Font = new System.Drawing.Font("Tahoma", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.ConfigureAuto.Location = new System.Drawing.Point(77, 568);
            this.ConfigureAuto.Name = "ConfigureAuto";
            this.ConfigureAuto.Size = new System.Drawing.Size(112, 20);
            this.ConfigureAuto.TabIndex = 70;
            this.ConfigureAuto.Text = "Configure Auto-Audit";
            // 
            // pictureBox2
            // 
            this.pictureBox2.Image = ((System.Drawing.Image)(ConfigurationResources.GetBitmapWarning()));
            this.pictureBox2.Location = new System.Drawing.Point(33, 571);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(32, 32);
            this.pictureBox2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBox2.TabIndex = 125;
            this.pictureBox2.TabStop = false;
            // 
            // PanelMail3
            // 
            this.PanelMail3.AutoSize = true;
            this.PanelMail3.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.PanelMail3.Location = new System.Drawing.Point(77, 598);
            this.PanelMail3.Name = "PanelMail3";
            this.PanelMail3.Size = new System.Drawing.Size(268, 15);
            this.PanelMail3.TabIndex = 72;
            this.PanelMail3.Text = "Ellavan Change Reporter must not be running.";
            // 
            // resyncButton
            // 
            this.resyncButton.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.resyncButton.Location = new System.Drawing.Point(621, 510);
            this.resyncButton.Name = "resyncButton";
            this.resyncButton.Size = new System.Drawing.Size(135, 24);
            this.resyncButton.TabIndex = 65;
            this.resyncButton.Text = "Re-sync";
            this.resyncButton.UseVisualStyleBackColor = true;
            this.resyncButton.Click += new EventHandler(ReSync);
            // 
            // pictureBox6
            // 
            this.pictureBox6.Image = ((System.Drawing.Image)(ConfigurationResources.GetBitmapHeader()));
            this.pictureBox6.Location = new System.Drawing.Point(33, 491);
            this.pictureBox6.Name = "pictureBox6";
            this.pictureBox6.Size = new System.Drawing.Size(32, 32);
            this.pictureBox6.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBox6.TabIndex = 128;
            this.pictureBox6.TabStop = false;
            // 
            // LeftLine5
            // 
            this.LeftLine5.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.LeftLine5.Location = new System.Drawing.Point(31, 472);
            this.LeftLine5.Name = "LeftLine5";
            this.LeftLine5.Size = new System.Drawing.Size(725, 2);
            this.LeftLine5.TabIndex = 61;
            this.LeftLine5.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // LabelBasicAccount
            // 
            this.LabelBasicAccount.AutoSize = true;
            this.LabelBasicAccount.Font = new System.Drawing.Font("Tahoma", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.LabelBasicAccount.ForeColor = System.Drawing.SystemColors.ControlText;
            this.LabelBasicAccount.Location = new System.Drawing.Point(77, 489);
            this.LabelBasicAccount.Name = "LabelBasicAccount";
            this.LabelBasicAccount.Size = new System.Drawing.Size(224, 20);
            this.LabelBasicAccount.TabIndex = 60;
            this.LabelBasicAccount.Text = "Agent Machines";
            // 
            // LabelName
            // 
            this.LabelName.AutoSize = true;
            this.LabelName.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.LabelName.Location = new System.Drawing.Point(77, 519);
            this.LabelName.Name = "LabelName";
            this.LabelName.Size = new System.Drawing.Size(280, 15);
            this.LabelName.TabIndex = 62;
            this.LabelName.Text = "Audit events on remote servers from Settings Overview";
            // 
            // useAuditingCheckBox
            // 
            this.useAuditingCheckBox.AutoSize = true;
            this.useAuditingCheckBox.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.useAuditingCheckBox.Location = new System.Drawing.Point(53, 434);
            this.useAuditingCheckBox.Name = "useAuditingCheckBox";
            this.useAuditingCheckBox.Size = new System.Drawing.Size(318, 19);
            this.useAuditingCheckBox.TabIndex = 50;
            this.useAuditingCheckBox.Text = "Automatically enable(repeat) auditing on an agent machine ";
            this.useAuditingCheckBox.UseVisualStyleBackColor = true;
            this.useAuditingCheckBox.CheckedChanged += new EventHandler((sender, e) => {
                    this.CC.Configuration.ConfigureAuditOnServers = this.useAuditingCheckBox.Checked;
                    SaveConfig(false);
                    });
            // 
            // LabelAuditPolicy
            // 
            this.LabelAuditPolicy.AutoSize = true;
            this.LabelAuditPolicy.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.LabelAuditPolicy.Location = new System.Drawing.Point(30, 376);
            this.LabelAuditPolicy.Name = "LabelAuditPolicy";
            this.LabelAuditPolicy.Size = new System.Drawing.Size(519, 15);
            this.LabelAuditPolicy.TabIndex = 110;
            this.LabelAuditPolicy.Text = "Auditing of changes performed on the servers";
            // 
            // SCUserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Name = "SCUserControl";
            this.ShowLicense = true;
            this.Size = new System.Drawing.Size(828, 660);
            this.panel.ResumeLayout(false);
            this.panel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.EllavanEMC)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox6)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
        #region IFormViewControl Members

        /// <summary>
        /// Casts directly to ProviderFormView, so a FormView of any other type throws
        /// InvalidCastException here.
        /// </summary>
        void IFormViewControl.Initialize(FormView view)
        {
            // ParentView must be set before Show fires, because LoadConfig and the button handlers
            // use its ClientProxy. The subscription reloads the configuration each time the view
            // is shown.
            ParentView = (ProviderFormView)view;
            //Initialize UserControl
            ParentView.Show += sender_show;

            this.LicenseClickSender = view;
        }

        #endregion

        /// <summary>
        /// Looks up the display name in the proxy's configurator MetaProviders, takes its
        /// ProviderOrder and maps that order to the enum value.
        /// </summary>
        public eSessionProvider GetProviderTypeEnum(string prov_display_name)
        {
            // The configurator object is cast directly, so a proxy holding another type throws
            // InvalidCastException.
            int ProvOrder = ((ChangeReporterConfigurator.ChangeReporterConfigurator)ParentView.ClientProxy.ChangeReporterConfigurator).MetaProviders[prov_display_name].ProviderOrder;
            return Shared_Methods.GetProviderEnumByOrder(ProvOrder);
        }

        /// <summary>
        /// Reloads licence state and configuration on every Show, so the page reflects changes made
        /// elsewhere.
        /// </summary>
        void sender_show(object sender, EventArgs e)
        {
            LoadConfig();
        }

        /// <summary>
        /// Called when the change viewer button is clicked
        /// </summary>
        private void ShowChangeViewer(object sender, EventArgs e)
        {
            // Loads task info fresh on each click instead of reusing CC, so the viewer sees what
            // is stored for the managed object.
            ChangeViewerForm changeViewerForm = new ChangeViewerForm(TaskInfoLoader.Load(ParentView.ClientProxy.ManagedObjectName));
            // Skips showing if the form disposed itself during construction.
            if (changeViewerForm == null || changeViewerForm.IsDisposed)
                return;
            changeViewerForm.ShowDialog();
        }

        private void ReSync(object sender, EventArgs e)
        {
            // The loaded task object is given to the dialog and, after OK, its Configuration is
            // copied into CC, so edits the dialog makes to that task reach the save.
            SCMLib.TaskInfo.Version2.CTaskInfo task = TaskInfoLoader.Load(ParentView.ClientProxy.ManagedObjectName);
            serverConfigurationSettings = new ServerConfigurationSettings(task, false);
            DialogResult res = serverConfigurationSettings.ShowDialog(this);

            // Only OK copies the task's configuration into CC and saves it; any other result
            // discards the dialog's changes.
            if (res == DialogResult.OK)
            {
                CC.Configuration.Configuration = task.Configuration;
                SaveConfig(false);
            }
        }

        /// <summary>
        /// Passes the link event arguments on as plain EventArgs; ReSync ignores both sender and
        /// arguments.
        /// </summary>
        private void EditConfigFile(object sender, LinkLabelLinkClickedEventArgs e)
        {
            ReSync(sender, e);
        }
    }
}
