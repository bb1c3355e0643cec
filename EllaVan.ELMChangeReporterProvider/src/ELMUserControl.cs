/*
 * Shows and edits one event-log provider's settings inside a management console form view. The
 * console must call Initialize with the form view first, because its client proxy supplies the
 * stored configuration, the managed object's names and the Update call. LoadConfig then checks the
 * licence. If the provider is not licensed, it hides the settings and shows a licence message.
 * Otherwise it loads the shared configurator and fills the controls. Edits to the enable checkbox,
 * agents checkbox, merging time and recipient list change that configurator and go through
 * SaveConfig, while the description checkbox writes a registry value for the managed object.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.IO.IsolatedStorage;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ELMLib;
using Microsoft.ManagementConsole;
using Microsoft.Win32;
using EllaVan.ChangeReporterConfigurator;
using EllaVan.ChangeReporterProviderInterfaces;
using EllaVanLib;
using EllaVanLib.Controls;
// using EllaVanLib.Utils;  (names nothing the file uses that the tree holds)
using sessioninterfaces;
using MailRecipientsProvider = EllaVan.ChangeReporterProviderInterfaces.MailRecipientsProvider;
using LicenseHelperNMC = ADCRLib.Providers.LicenseHelperNMC; // stands in ADCRLib

namespace EllaVan.ELMChangeReporterProvider
{
    /// <summary>
    /// Configuration page for the event-log provider in the console form view. Each control change
    /// writes the whole configuration back through the client proxy, except the description
    /// checkbox, which writes the registry directly.
    /// </summary>
    public class ELMUserControl : EllavanUserControl, IFormViewControl
    {
        private IContainer components;
        private CheckBox cbProviderEnabled;
        private Label lblConfigureProvider;
        private Label lblGlobalConfig;
        private Label headerLabel1;
        private PictureBox pictureBox1;
        private MailRecipientsUserControl receipientsList;
        private CheckBox chUseAgents;
        private LinkLabel lblLicenseError;
        private HelpIcon chsHelpIcon1;
        private Label label7;
        private PictureBox database_img;
        private LinkLabel lblChangeDB;
        private Label label48;
        private Button bt_OpenChangeDB;
        private Label label2;
        private PictureBox gpIcon;
        private LinkLabel chGPlinkLink;
        private Label label3;
        private Button bt_OpenGPOTool;
        private Label label4;
        private DateTimePicker dateTimePickerMergingTime;
        private CheckBox chkDescription;
        /// <summary>
        /// One configurator instance is shared by every handler. Load fills its Configuration, the
        /// handlers change fields on it, and Save serializes it whole, so each save carries all
        /// current settings, not just the edited one.
        /// </summary>
        private readonly ELMConfigurator ELMConfigurator = new ELMConfigurator();
        /// <summary>
        /// Assigned in Initialize. Every proxy access below goes through it, so none of the
        /// loading, saving or button handlers work before the console has called Initialize.
        /// </summary>
        private ProviderFormView m_FormView;
        /// <summary>
        /// Stays true until the stored configuration is on screen, so SaveConfig ignores the change
        /// events raised while the controls are filled. The unlicensed path never clears it, so
        /// nothing is saved there.
        /// </summary>
        private bool m_init = true;

        public ELMUserControl()
        {
            InitializeComponent();

            // Fill lets the page take the whole form view area; AutoScroll, set in
            // InitializeComponent, scrolls it when the view is smaller than the designed size.
            Dock = DockStyle.Fill;

            // Set after InitializeComponent, which leaves the tooltip empty.
            chsHelpIcon1.ToolTipText = ResourcesStrings.AgentsModeHelpIconMessage;
        }

        /// <summary>
        ///     Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        ///     Required method for Designer support - do not modify
        ///     the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ELMUserControl));
            this.cbProviderEnabled = new System.Windows.Forms.CheckBox();
            this.lblConfigureProvider = new System.Windows.Forms.Label();
            this.lblGlobalConfig = new System.Windows.Forms.Label();
            this.headerLabel1 = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.chUseAgents = new System.Windows.Forms.CheckBox();
            this.lblLicenseError = new System.Windows.Forms.LinkLabel();
            this.receipientsList = new EllaVan.ChangeReporterProviderInterfaces.MailRecipientsUserControl();
            this.chsHelpIcon1 = new EllaVanLib.Controls.HelpIcon();
            this.label7 = new System.Windows.Forms.Label();
            this.database_img = new System.Windows.Forms.PictureBox();
            this.lblChangeDB = new System.Windows.Forms.LinkLabel();
            this.label48 = new System.Windows.Forms.Label();
            this.bt_OpenChangeDB = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.gpIcon = new System.Windows.Forms.PictureBox();
            this.chGPlinkLink = new System.Windows.Forms.LinkLabel();
            this.label3 = new System.Windows.Forms.Label();
            this.bt_OpenGPOTool = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.dateTimePickerMergingTime = new System.Windows.Forms.DateTimePicker();
            this.chkDescription = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.database_img)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gpIcon)).BeginInit();
            this.SuspendLayout();
            //
            // cbProviderEnabled
            //
            this.cbProviderEnabled.AutoSize = true;
            this.cbProviderEnabled.Font = new System.Drawing.Font("Arial", 9F);
            this.cbProviderEnabled.ForeColor = System.Drawing.Color.Black;
            this.cbProviderEnabled.Location = new System.Drawing.Point(81, 144);
            this.cbProviderEnabled.Name = "cbProviderEnabled";
            this.cbProviderEnabled.Size = new System.Drawing.Size(186, 19);
            this.cbProviderEnabled.TabIndex = 3;
            this.cbProviderEnabled.Text = "Enable provider data collecting";
            this.cbProviderEnabled.UseVisualStyleBackColor = true;
            this.cbProviderEnabled.Click += new System.EventHandler((_o, _e) =>
            {
                ChangeProviderControls();
                ELMConfigurator.Configuration.EnableProvider = cbProviderEnabled.Checked;
                SaveConfig();
            });
            //
            // lblConfigureProvider
            //
            this.lblConfigureProvider.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lblConfigureProvider.ForeColor = System.Drawing.Color.Black;
            this.lblConfigureProvider.Location = new System.Drawing.Point(78, 105);
            this.lblConfigureProvider.Name = "lblConfigureProvider";
            this.lblConfigureProvider.Size = new System.Drawing.Size(725, 44);
            this.lblConfigureProvider.TabIndex = 2;
            this.lblConfigureProvider.Text = "This page allows you to configure this Change Reporter Provider";

            //
            // lblGlobalConfig
            //
            this.lblGlobalConfig.AutoSize = true;
            this.lblGlobalConfig.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lblGlobalConfig.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(51)))), ((int)(((byte)(153)))));
            this.lblGlobalConfig.Location = new System.Drawing.Point(77, 76);
            this.lblGlobalConfig.Name = "lblGlobalConfig";
            this.lblGlobalConfig.Size = new System.Drawing.Size(144, 21);
            this.lblGlobalConfig.TabIndex = 0;
            this.lblGlobalConfig.Text = "Provider Configuration";
            //
            // headerLabel1
            //
            this.headerLabel1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.headerLabel1.Location = new System.Drawing.Point(132, 89);
            this.headerLabel1.Margin = new System.Windows.Forms.Padding(3, 0, 18, 0);
            this.headerLabel1.MaximumSize = new System.Drawing.Size(1024, 2);
            this.headerLabel1.Name = "headerLabel1";
            this.headerLabel1.Size = new System.Drawing.Size(670, 2);
            this.headerLabel1.TabIndex = 1;
            this.headerLabel1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            //
            // pictureBox1
            //
            this.pictureBox1.Image = ((System.Drawing.Image) (ResourcesStrings.ProviderIcon));
            this.pictureBox1.Location = new System.Drawing.Point(23, 63);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(48, 48);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 112;
            this.pictureBox1.TabStop = false;
            //
            // chUseAgents
            //
            this.chUseAgents.AutoSize = true;
            this.chUseAgents.Font = new System.Drawing.Font("Arial", 9F);
            this.chUseAgents.ForeColor = System.Drawing.Color.Black;
            this.chUseAgents.Location = new System.Drawing.Point(81, 493);
            this.chUseAgents.Name = "chUseAgents";
            this.chUseAgents.Size = new System.Drawing.Size(212, 19);
            this.chUseAgents.TabIndex = 6;
            this.chUseAgents.Text = "Use agents for data collecting";
            this.chUseAgents.UseVisualStyleBackColor = true;
            this.chUseAgents.Click += OnChUseAgentsClick;
            //
            // lblLicenseError
            //
            this.lblLicenseError.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lblLicenseError.ForeColor = System.Drawing.Color.Black;
            this.lblLicenseError.LinkArea = new System.Windows.Forms.LinkArea(28, 10);
            this.lblLicenseError.Location = new System.Drawing.Point(81, 174);
            this.lblLicenseError.Margin = new System.Windows.Forms.Padding(0);
            this.lblLicenseError.Name = "lblLicenseError";
            this.lblLicenseError.Size = new System.Drawing.Size(730, 44);
            this.lblLicenseError.TabIndex = 5;
            this.lblLicenseError.TabStop = true;
            this.lblLicenseError.Text = "This Change Reporter Provider was not configured. Contact EllaVan support in orde" +
                                        "r to obtain a license.";
            this.lblLicenseError.UseCompatibleTextRendering = true;
            this.lblLicenseError.Visible = false;
            this.lblLicenseError.LinkClicked += OnLblLicenseErrorLinkClicked;
            //
            // receipientsList
            //
            this.receipientsList.BackColor = System.Drawing.Color.White;
            this.receipientsList.Location = new System.Drawing.Point(77, 168);
            this.receipientsList.Name = "receipientsList";
            this.receipientsList.Size = new System.Drawing.Size(734, 278);
            this.receipientsList.TabIndex = 4;
            //
            // chsHelpIcon1
            //
            this.chsHelpIcon1.Image = ((System.Drawing.Image) (resources.GetObject("chsHelpIcon1.Image")));
            this.chsHelpIcon1.Location = new System.Drawing.Point(296, 495);
            this.chsHelpIcon1.Name = "chsHelpIcon1";
            this.chsHelpIcon1.Size = new System.Drawing.Size(16, 16);
            this.chsHelpIcon1.TabIndex = 7;
            this.chsHelpIcon1.TabStop = false;
            this.chsHelpIcon1.ToolTipText = "";
            //
            // label7
            //
            this.label7.Font = new System.Drawing.Font("Arial", 9F);
            this.label7.Location = new System.Drawing.Point(78, 456);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(251, 23);
            this.label7.TabIndex = 8;
            this.label7.Text = "Daily merging time";
            //
            // database_img
            //
            this.database_img.Image = ((System.Drawing.Image) (ResourcesStrings.DatabaseIcon));
            this.database_img.Location = new System.Drawing.Point(77, 560);
            this.database_img.Name = "database_img";
            this.database_img.Size = new System.Drawing.Size(32, 32);
            this.database_img.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.database_img.TabIndex = 127;
            this.database_img.TabStop = false;
            //
            // lblChangeDB
            //
            this.lblChangeDB.AutoSize = true;
            this.lblChangeDB.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lblChangeDB.LinkArea = new System.Windows.Forms.LinkArea(0, 0);
            this.lblChangeDB.LinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(102)))), ((int)(((byte)(204)))));
            this.lblChangeDB.Location = new System.Drawing.Point(115, 560);
            this.lblChangeDB.Name = "lblChangeDB";
            this.lblChangeDB.Size = new System.Drawing.Size(82, 15);
            this.lblChangeDB.TabIndex = 126;
            this.lblChangeDB.Text = "Change Alerts";
            //
            // label48
            //
            this.label48.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label48.Location = new System.Drawing.Point(190, 568);
            this.label48.Name = "label48";
            this.label48.Size = new System.Drawing.Size(613, 2);
            this.label48.TabIndex = 125;
            this.label48.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            //
            // bt_OpenChangeDB
            //
            this.bt_OpenChangeDB.Location = new System.Drawing.Point(723, 584);
            this.bt_OpenChangeDB.Name = "bt_OpenChangeDB";
            this.bt_OpenChangeDB.Size = new System.Drawing.Size(80, 23);
            this.bt_OpenChangeDB.TabIndex = 124;
            this.bt_OpenChangeDB.Text = "Open";
            this.bt_OpenChangeDB.UseVisualStyleBackColor = true;
            this.bt_OpenChangeDB.Click += (_o, _e) =>
            {
                string dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                System.Diagnostics.Process exe = new System.Diagnostics.Process();
                exe.StartInfo.FileName = Path.Combine(dir, "ELMViewer.exe");
                exe.StartInfo.Arguments = "\"" + ((ProviderReference)m_FormView.ClientProxy).ManagedObjectDisplayName + "\"";
                exe.Start();
            };
            //
            // label2
            //
            this.label2.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label2.ForeColor = System.Drawing.Color.Black;
            this.label2.Location = new System.Drawing.Point(125, 584);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(541, 23);
            this.label2.TabIndex = 123;
            this.label2.Text = "View Change Reports from the Change Audit event log";
            //
            // gpIcon
            //
            this.gpIcon.Image = ((System.Drawing.Image) (resources.GetObject("gpIcon.Image")));
            this.gpIcon.Location = new System.Drawing.Point(77, 631);
            this.gpIcon.Name = "gpIcon";
            this.gpIcon.Size = new System.Drawing.Size(32, 32);
            this.gpIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.gpIcon.TabIndex = 132;
            this.gpIcon.TabStop = false;
            this.gpIcon.Visible = false;
            //
            // chGPlinkLink
            //
            this.chGPlinkLink.AutoSize = true;
            this.chGPlinkLink.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.chGPlinkLink.LinkArea = new System.Windows.Forms.LinkArea(0, 0);
            this.chGPlinkLink.LinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(102)))), ((int)(((byte)(204)))));
            this.chGPlinkLink.Location = new System.Drawing.Point(115, 631);
            this.chGPlinkLink.Name = "chGPlinkLink";
            this.chGPlinkLink.Size = new System.Drawing.Size(112, 15);
            this.chGPlinkLink.TabIndex = 131;
            this.chGPlinkLink.Text = "Who Has Access";
            this.chGPlinkLink.Visible = false;
            //
            // label3
            //
            this.label3.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label3.Location = new System.Drawing.Point(220, 639);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(583, 2);
            this.label3.TabIndex = 130;
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.label3.Visible = false;
            //
            // bt_OpenGPOTool
            //
            this.bt_OpenGPOTool.Location = new System.Drawing.Point(723, 655);
            this.bt_OpenGPOTool.Name = "bt_OpenGPOTool";
            this.bt_OpenGPOTool.Size = new System.Drawing.Size(80, 23);
            this.bt_OpenGPOTool.TabIndex = 129;
            this.bt_OpenGPOTool.Text = "Open";
            this.bt_OpenGPOTool.UseVisualStyleBackColor = true;
            this.bt_OpenGPOTool.Visible = false;
            this.bt_OpenGPOTool.Click += OnBtOpenGPOToolClick;
            //
            // label4
            //
            this.label4.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label4.ForeColor = System.Drawing.Color.Black;
            this.label4.Location = new System.Drawing.Point(125, 655);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(541, 23);
            this.label4.TabIndex = 128;
            this.label4.Text = "Select an object and find out which objects have been given permissions to access" +
                               " the selected object";
            this.label4.Visible = false;
            //
            // dateTimePickerMergingTime
            //
            this.dateTimePickerMergingTime.CustomFormat = "HH:mm";
            this.dateTimePickerMergingTime.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dateTimePickerMergingTime.Location = new System.Drawing.Point(335, 451);
            this.dateTimePickerMergingTime.Name = "dateTimePickerMergingTime";
            this.dateTimePickerMergingTime.ShowUpDown = true;
            this.dateTimePickerMergingTime.Size = new System.Drawing.Size(88, 20);
            this.dateTimePickerMergingTime.TabIndex = 9;
            this.dateTimePickerMergingTime.ValueChanged += OnDateTimePickerMergingTimeValueChanged;
            //
            // chkDescription
            //
            this.chkDescription.AutoSize = true;
            this.chkDescription.Font = new System.Drawing.Font("Arial", 9F);
            this.chkDescription.ForeColor = System.Drawing.Color.Black;
            this.chkDescription.Location = new System.Drawing.Point(81, 522);
            this.chkDescription.Name = "chkDescription";
            this.chkDescription.Size = new System.Drawing.Size(261, 19);
            this.chkDescription.TabIndex = 133;
            this.chkDescription.Text = "Show event descriptions in Change Reports";
            this.chkDescription.UseVisualStyleBackColor = true;
            this.chkDescription.CheckedChanged += (_o, _e) =>
            {
                RegistryKey regKey = elm_lib.GetMORegistryKey(m_FormView.ClientProxy.ManagedObjectName);
                regKey.SetValue("ShowDescription", chkDescription.Checked ? 1 : 0);
            };
            //
            // ELMUserControl
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.chkDescription);
            this.Controls.Add(this.gpIcon);
            this.Controls.Add(this.chGPlinkLink);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.bt_OpenGPOTool);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.database_img);
            this.Controls.Add(this.lblChangeDB);
            this.Controls.Add(this.label48);
            this.Controls.Add(this.bt_OpenChangeDB);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.dateTimePickerMergingTime);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.chsHelpIcon1);
            this.Controls.Add(this.receipientsList);
            this.Controls.Add(this.chUseAgents);
            this.Controls.Add(this.lblLicenseError);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.cbProviderEnabled);
            this.Controls.Add(this.lblConfigureProvider);
            this.Controls.Add(this.lblGlobalConfig);
            this.Controls.Add(this.headerLabel1);
            this.Name = "ELMUserControl";
            this.ShowLicense = true;
            this.Size = new System.Drawing.Size(818, 703);
            this.Controls.SetChildIndex(this.headerLabel1, 0);
            this.Controls.SetChildIndex(this.lblGlobalConfig, 0);
            this.Controls.SetChildIndex(this.lblConfigureProvider, 0);
            this.Controls.SetChildIndex(this.cbProviderEnabled, 0);
            this.Controls.SetChildIndex(this.pictureBox1, 0);
            this.Controls.SetChildIndex(this.lblLicenseError, 0);
            this.Controls.SetChildIndex(this.chUseAgents, 0);
            this.Controls.SetChildIndex(this.receipientsList, 0);
            this.Controls.SetChildIndex(this.chsHelpIcon1, 0);
            this.Controls.SetChildIndex(this.label7, 0);
            this.Controls.SetChildIndex(this.dateTimePickerMergingTime, 0);
            this.Controls.SetChildIndex(this.label2, 0);
            this.Controls.SetChildIndex(this.bt_OpenChangeDB, 0);
            this.Controls.SetChildIndex(this.label48, 0);
            this.Controls.SetChildIndex(this.lblChangeDB, 0);
            this.Controls.SetChildIndex(this.database_img, 0);
            this.Controls.SetChildIndex(this.label4, 0);
            this.Controls.SetChildIndex(this.bt_OpenGPOTool, 0);
            this.Controls.SetChildIndex(this.label3, 0);
            this.Controls.SetChildIndex(this.chGPlinkLink, 0);
            this.Controls.SetChildIndex(this.gpIcon, 0);
            this.Controls.SetChildIndex(this.chkDescription, 0);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.database_img)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gpIcon)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        #region IFormViewControl implementations

        void IFormViewControl.Initialize(FormView formView)
        {
            // The cast requires the console to pass a ProviderFormView; any other FormView throws
            // InvalidCastException here.
            m_FormView = (ProviderFormView) formView;
            LicenseClickSender = formView; //This is because of license
        }

        #endregion

        public eSessionProvider GetProviderTypeEnum(string prov_display_name)
        {
            // Looks the provider up by name in the configurator's MetaProviders collection, which
            // needs the proxy's configurator to be that concrete type, then maps its ProviderOrder
            // to the session enum.
            ProviderReference prov = ((EllaVan.ChangeReporterConfigurator.ChangeReporterConfigurator) m_FormView.ClientProxy.ChangeReporterConfigurator).MetaProviders[prov_display_name];
            return Shared_Methods.GetProviderEnumByOrder(prov.ProviderOrder);
        }

        private void ShowLicenseError()
        {
            // Hides every settings control so that only the headings, the disabled enable checkbox
            // and the licence message remain on the page.
            receipientsList.Hide();

            // Unchecked before being disabled so an unlicensed provider never shows collection as
            // on. Setting Checked raises no Click, so nothing is saved.
            cbProviderEnabled.Checked = false;
            cbProviderEnabled.Enabled = false;

            chUseAgents.Hide();
            chsHelpIcon1.Hide();

            dateTimePickerMergingTime.Hide();
            label7.Hide();

            database_img.Hide();
            lblChangeDB.Hide();

            label48.Hide();

            gpIcon.Hide();
            chGPlinkLink.Hide();

            label3.Hide();
            label4.Hide();
            bt_OpenGPOTool.Hide();

            label2.Hide();
            bt_OpenChangeDB.Hide();

            chkDescription.Hide();

            bool trial = false;

            // The licence type picks which ready-made label Shared_Methods returns; its text and
            // links are then copied into lblLicenseError.
            LicenseType license = LicenseHelperNMC.IsThisProviderLicensed(eSessionProvider.ELM, ref trial);
            LinkLabel lb = Shared_Methods.GetLinkLabel(license, eSessionProvider.ELM);
            string text = lb.Text;
            // Messages that mention support are rebuilt with this provider's display name and a
            // single link over the support text.
            if (text.Contains("EllaVan Support"))
            {
                // The text is replaced first because the link position is searched for in the new
                // text.
                lb.Text = string.Format(ResourcesStrings.InvalideLicenseMessageClient, ((ProviderReference)m_FormView.ClientProxy).ProviderDisplayName);
                // The link starts where the support text is found in the new message. If it starts
                // at 40 and is 12 characters long, the link covers characters 40 through 51.
                lb.LinkArea = new LinkArea(lb.Text.IndexOf(ResourcesStrings.NetWrxiSupport), ResourcesStrings.NetWrxiSupport.Length);
                lb.Links[0].Name = "lnkSupport";
                lblLicenseError.Text = lb.Text;

                // Removes the designer's default link (start 28, length 10) so only the links
                // copied from lb remain.
                lblLicenseError.Links.Clear();

                foreach (LinkLabel.Link link in lb.Links)
                {
                    // New Link objects carry the same start, length and data instead of reusing
                    // lb's instances.
                    LinkLabel.Link newlink = new LinkLabel.Link(link.Start, link.Length, link.LinkData);
                    lblLicenseError.Links.Add(newlink);
                }
            }
            else
            {
                // Other messages are shown as returned, with their links copied the same way as in
                // the branch above.
                lblLicenseError.Text = text;

                lblLicenseError.Links.Clear();

                foreach (LinkLabel.Link link in lb.Links)
                {
                    LinkLabel.Link newlink = new LinkLabel.Link(link.Start, link.Length, link.LinkData);
                    lblLicenseError.Links.Add(newlink);
                }
            }

            lblLicenseError.Show();
        }

        public void LoadConfig()
        {
            // The licence is checked before Load, so an unlicensed provider's configuration is
            // never read or displayed.
            bool licenced = LicenseHelperNMC.IsThisProviderLicensed(GetProviderTypeEnum(((ProviderReference)m_FormView.ClientProxy).ProviderName));

            if (!licenced)
            {
                ShowLicenseError();
                return;
            }

            // Load parses the proxy's stored configuration into the configurator's Configuration,
            // which DisplayConfiuration then reads field by field.
            ELMConfigurator.Load(m_FormView.ClientProxy.ProviderConfiguration);

            DisplayConfiuration();
        }

        private void DisplayConfiuration()
        {
            chUseAgents.Checked = ELMConfigurator.Configuration.UseAgents;
            // Assigning Checked raises CheckedChanged but not Click, so neither checkbox saves
            // here. That is also why ChangeProviderControls is called explicitly below.
            cbProviderEnabled.Checked = ELMConfigurator.Configuration.EnableProvider;

            DateTime min = dateTimePickerMergingTime.MinDate;
            DateTime MergingTime = ELMConfigurator.Configuration.MergingTime;

            // Only the time of day is used. It is added to the picker's MinDate so the value stays
            // inside the picker's range whatever date was stored. A stored 02:30 shows as MinDate
            // at 02:30.
            dateTimePickerMergingTime.Value = min.Add(MergingTime.TimeOfDay);

            // The description state comes from the managed object's settings through elm_lib, not
            // from the provider configuration. Assigning Checked raises CheckedChanged, whose
            // handler writes the value back to the registry.
            this.chkDescription.Checked = elm_lib.GetWriteDescriptionsState(m_FormView.ClientProxy.ManagedObjectName);


            // Binds the recipient list before the controls are enabled or disabled, so
            // ChangeProviderControls applies to the already bound list.
            DisplayRecipientsList();
            ChangeProviderControls();
            // Cleared last, after every control is filled, so only user edits reach SaveConfig.
            m_init = false;
        }

        /// <summary>
        /// Every control except the headings and the licence label follows the enable checkbox.
        /// </summary>
        private void ChangeProviderControls()
        {
            // Reads only the checkbox, so the enable Click handler can call this before copying
            // Checked into the configuration.
            chUseAgents.Enabled = cbProviderEnabled.Checked;
            receipientsList.Enabled = cbProviderEnabled.Checked;

            chsHelpIcon1.Enabled = cbProviderEnabled.Checked;
            label7.Enabled = cbProviderEnabled.Checked;
            dateTimePickerMergingTime.Enabled = cbProviderEnabled.Checked;

            gpIcon.Enabled = cbProviderEnabled.Checked;
            chGPlinkLink.Enabled = cbProviderEnabled.Checked;

            label3.Enabled = cbProviderEnabled.Checked;
            bt_OpenGPOTool.Enabled = cbProviderEnabled.Checked;

            database_img.Enabled = cbProviderEnabled.Checked;
            lblChangeDB.Enabled = cbProviderEnabled.Checked;

            label48.Enabled = cbProviderEnabled.Checked;
            bt_OpenChangeDB.Enabled = cbProviderEnabled.Checked;

            label2.Enabled = cbProviderEnabled.Checked;
            label4.Enabled = cbProviderEnabled.Checked;

            chkDescription.Enabled = cbProviderEnabled.Checked;
        }

        private void DisplayRecipientsList()
        {
            // The cast hands the list control the same Configuration object, so recipient edits
            // land in the data that SaveConfig serializes.
            receipientsList.InitializeMailRecipientsProvider((MailRecipientsProvider) ELMConfigurator.Configuration, ResourcesStrings.MailRecepientsHintVisible4Provider);
            // Each recipient change after this point triggers a full save through SaveConfig.
            receipientsList.MailRecipientsChangedEvent += MailRecipientsChangedHandler;
        }

        public void MailRecipientsChangedHandler()
        {
            SaveConfig();
        }

        public void SaveConfig()
        {
            // While m_init is true nothing is pushed to the proxy, but the handlers' changes to
            // the configurator still stay in memory.
            if (!m_init)
            {
                try
                {
                    // The whole configuration is serialized and pushed. Only COMException is
                    // caught and shown as a warning; other exceptions reach the caller.
                    m_FormView.ClientProxy.ProviderConfiguration = ELMConfigurator.Save();
                    m_FormView.ClientProxy.Update();
                }
                catch (COMException ex)
                {
                    // The configurator keeps the edited values after this warning, so the next
                    // successful save sends them too.
                    MessageBox.Show(this, ex.Message, Localization.AlreadyExist, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
        }

        private void OnChUseAgentsClick(object sender, EventArgs e)
        {
            // Click fires after the checkbox has toggled, so Checked already holds the new state.
            ELMConfigurator.Configuration.UseAgents = chUseAgents.Checked;
            SaveConfig();
        }

        private void OnLblLicenseErrorLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Any link in the label opens the same support page.
            System.Diagnostics.Process.Start("https://support.example/");
        }

        /// <summary>
        /// ValueChanged also fires when DisplayConfiuration assigns Value. In that case m_init
        /// blocks the save, but MergingTime is still rewritten as MinDate plus the stored time of
        /// day.
        /// </summary>
        private void OnDateTimePickerMergingTimeValueChanged(object sender, EventArgs e)
        {
            // Stores the full picker value; only its TimeOfDay is read back on load.
            ELMConfigurator.Configuration.MergingTime = dateTimePickerMergingTime.Value;
            SaveConfig();
        }

        private void OnBtOpenGPOToolClick(object sender, EventArgs e)
        {
            // The viewer is expected next to this assembly. The display name is quoted so a name
            // with spaces arrives as one argument.
            string dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            System.Diagnostics.Process exe = new System.Diagnostics.Process();
            exe.StartInfo.FileName = Path.Combine(dir, "ELMViewer.exe");
            exe.StartInfo.Arguments = "\"" + ((ProviderReference)m_FormView.ClientProxy).ManagedObjectDisplayName + "\"";
            // Start returns without waiting for the viewer, so the console page stays responsive
            // while it runs.
            exe.Start();
        }
    }
}
