/*
 * Hosts the settings page for a provider that reports Active Directory changes, inside a
 * management-console form view. IFormViewControl.Initialize must run first, because most members
 * read myView. LoadConfig checks license and support, then fills the controls from the proxy's
 * configuration. Most handlers, including the designer-wired check box lambdas, change
 * configurator.Configuration and call SaveConfig, which serializes it back to the proxy.
 * Report-time edits are saved when the view shuts down, and the hours choice goes straight to a
 * registry setting.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using sessioninterfaces;
using EllaVanLib;
using ADCRLib;
using System.Diagnostics;
using Microsoft.ManagementConsole;
using ADCRLib.Controls.ProviderPageContols;
using ADCRLib.AdcrProviderPages;
using ADCRLib.Controls.AdvancedFormControls;
using ADCRLib.EllaVanRegistry;
using ADCRLib.Providers;
using TaskScheduler = EllaVanLib.TaskScheduler;
using EllaVan.ChangeReporterProviderInterfaces;

namespace EllaVan.ADChangeReporterProvider
{
    public partial class ADCRUserControl : EllavanUserControl, IFormViewControl
    {
        private IContainer components;
        private Label label3;
        private Label label2;
        private Label label1;
        private PictureBox pictureBox1;
        private MailRecipientsUserControl mailRecipientsUserControl1;
        private CheckBox checkBox1;
        private LinkLabel linkLabel1;
        private Panel panel1;
        /// <summary>
        /// Holds the in-memory configuration for the page. LoadConfig fills it from the proxy,
        /// handlers change its Configuration, and SaveConfig serializes it back.
        /// </summary>
        private ADCRConfigurator configurator = new ADCRConfigurator();
        private ChangeViewerUserControl changeViewerUserControl1;
        private RestoreWizardUserControl restoreWizardUserControl1;
        private AuditWizardUserControl auditWizardUserControl1;
        private EllaVanLib.Controls.HelpIcon helpIcon2;
        private Label label6;
        private ComboBox comboBox1;
        private EllaVanLib.Controls.HelpIcon helpIcon1;
        private Label label4;
        private DateTimePicker DailyReportTimeControl;
        private CheckBox checkBoxEnableAgents;
        private AdvancedOptionsUserControl advancedOptionsUserControl1;
        private Label label5;
        /// <summary>
        /// Set once in the constructor. It gates the agents check box and how UpdateEnableControls
        /// links controls to the provider check box.
        /// </summary>
        private bool bLicenseIsValid;
        private Process procWizard;
        private Process procCV;
        /// <summary>
        /// Set only by DailyReportTimeControl_ValueChanged. MyView_Shutdown reads it to decide
        /// whether to save, so report-time edits are not saved at once.
        /// </summary>
        public bool m_bWasChanged;
        /// <summary>
        /// While false, the hours combo box handler writes nothing. This stops the selection made
        /// in LoadSavedHours from being written back to the registry setting.
        /// </summary>
        public bool m_hoursWasChanged;

        private ProviderPageActionsHelper PageActionsHelper;
        private ProviderFormView myView;

        public ADCRUserControl()
        {
            InitializeComponent();
            // The event belongs to static shared data, so it keeps a reference to this control.
            // Dispose removes the handler for that reason.
            ADCRLib.AdcrProviderPages.CommonProviderData.TaskSettings.Updated += TaskSettingsUpdated;

            this.Dock = DockStyle.Fill;
            bLicenseIsValid = AD_Utils.IsFullVersion("EllaVan");
            helpIcon1.ToolTipText = Resources.HelpMessage;
            helpIcon2.ToolTipText = Resources.AgentsWorkInReadOnlyDescription;
        }

        private void TaskSettingsUpdated(object sender, EventArgs e)
        {
            // Forwards every update of the shared task settings to this view's proxy, so myView
            // must be set before any such update happens.
            myView.ClientProxy.UpdateProvider(sender, e);
        }

        protected override void Dispose(bool disposing)
        {
            // The handler is removed only on explicit disposal; finalizer calls have nothing to
            // remove.
            if (disposing)
                ADCRLib.AdcrProviderPages.CommonProviderData.TaskSettings.Updated -= TaskSettingsUpdated;
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ADCRUserControl));
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.mailRecipientsUserControl1 = new EllaVan.ChangeReporterProviderInterfaces.MailRecipientsUserControl();
            this.panel1 = new System.Windows.Forms.Panel();
            this.changeViewerUserControl1 = new ADCRLib.Controls.ProviderPageContols.ChangeViewerUserControl();
            this.restoreWizardUserControl1 = new ADCRLib.Controls.ProviderPageContols.RestoreWizardUserControl();
            this.auditWizardUserControl1 = new ADCRLib.Controls.ProviderPageContols.AuditWizardUserControl();
            this.helpIcon2 = new EllaVanLib.Controls.HelpIcon();
            this.label6 = new System.Windows.Forms.Label();
            this.comboBox1 = new System.Windows.Forms.ComboBox();
            this.helpIcon1 = new EllaVanLib.Controls.HelpIcon();
            this.label4 = new System.Windows.Forms.Label();
            this.DailyReportTimeControl = new System.Windows.Forms.DateTimePicker();
            this.checkBoxEnableAgents = new System.Windows.Forms.CheckBox();
            this.advancedOptionsUserControl1 = new ADCRLib.Controls.ProviderPageContols.AdvancedOptionsUserControl();
            this.label5 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // label2
            // 
            this.label2.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label2.ForeColor = System.Drawing.Color.Black;
            this.label2.Location = new System.Drawing.Point(93, 109);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(672, 44);
            this.label2.TabIndex = 103;
            this.label2.Text = "EllaVan Provider for Active Directory 7.2 tracks changes and undoes them. It incl" +
    "udes the native AD and Group Policy change auditing with the Full Featured capab" +
    "ilities";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label3.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(51)))), ((int)(((byte)(153)))));
            this.label3.Location = new System.Drawing.Point(77, 80);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(242, 21);
            this.label3.TabIndex = 102;
            this.label3.Text = "EllaVan Change Reporter for AD";
            // 
            // label1
            // 
            this.label1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label1.Location = new System.Drawing.Point(149, 91);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(669, 2);
            this.label1.TabIndex = 101;
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(23, 74);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(48, 48);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBox1.TabIndex = 100;
            this.pictureBox1.TabStop = false;
            // 
            // checkBox1
            // 
            this.checkBox1.AutoSize = true;
            this.checkBox1.Font = new System.Drawing.Font("Tahoma", 9F);
            this.checkBox1.ForeColor = System.Drawing.Color.Black;
            this.checkBox1.Location = new System.Drawing.Point(81, 156);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new System.Drawing.Size(240, 19);
            this.checkBox1.TabIndex = 106;
            this.checkBox1.Text = "Enable Active Directory Change Reporter";
            this.checkBox1.UseVisualStyleBackColor = true;
            this.checkBox1.Click += (ea, ev) =>
            {
                eSessionProvider prov = eSessionProvider.ADCR;
                string managedObjectName = Shared_Methods.ConvertEncodedManObjNameToNormal(myView.ClientProxy.ManagedObjectName);
                string parameters = "enable_provider";
                bool checkBoxValue = !checkBox1.Checked;
                string propMarked = checkBoxValue.ToString();
                string propUnmarked = checkBox1.Checked.ToString();

                Shared_Methods.RegisterActionAtEventLog(prov, managedObjectName, parameters, propMarked, propUnmarked);
                if (!checkBox1.Checked)
                {
                    string taskParameters = ((EllaVan.ChangeReporterConfigurator.ProviderReference)myView.ClientProxy).ScheduleTask.Parameters;
                    bool bSPMScheduled = taskParameters.Contains("/restart:SPM");
                    bool bADCRScheduled = taskParameters.Contains("/restart:ADCR");

                    if (bADCRScheduled || bSPMScheduled)
                    {
                        string sServicesCanBeRestarted = string.Format("{0} {1}", bADCRScheduled ? "ADCR" : string.Empty, bSPMScheduled ? "and SPM" : string.Empty).Trim();
                        if (sServicesCanBeRestarted.Substring(0, 3) == "and")
                        {
                            sServicesCanBeRestarted = sServicesCanBeRestarted.Replace("and ", string.Empty).Trim();
                        }
                        var dr = MessageBox.Show(this, string.Format(Resources.DisableProviderWarning, "EllaVan Change Reporter for AD", sServicesCanBeRestarted),
                                    Resources.WarningTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                        if (dr == DialogResult.No)
                        {
                            checkBox1.Checked = true;
                            return;
                        }
                    }
                }
                UpdateEnableControls();
                configurator.Configuration.EnableProvider = checkBox1.Checked;
                SaveConfig();
            };
            // 
            // linkLabel1
            // 
            this.linkLabel1.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.linkLabel1.ForeColor = System.Drawing.Color.Black;
            this.linkLabel1.Location = new System.Drawing.Point(102, 343);
            this.linkLabel1.Margin = new System.Windows.Forms.Padding(0);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Size = new System.Drawing.Size(735, 221);
            this.linkLabel1.TabIndex = 108;
            this.linkLabel1.Visible = false;
            this.linkLabel1.LinkClicked += (e, evargs) =>
            {
                if (evargs.Link.Name == "BuyLink")
                {
                    Shared_Methods.RunEllaVanSalesURL(((IChangeReporterWebPresenter)((EllaVan.ChangeReporterConfigurator.ProviderReference)myView.ClientProxy).ProviderInterfaces).WebCode);
                }
                if (evargs.Link.Name == "SSLink")
                {
                    Shared_Methods.RunEllaVanOrderSupportURL("?product=S");
                }
            };
            // 
            // mailRecipientsUserControl1
            // 
            this.mailRecipientsUserControl1.BackColor = System.Drawing.Color.White;
            this.mailRecipientsUserControl1.Location = new System.Drawing.Point(81, 191);
            this.mailRecipientsUserControl1.Name = "mailRecipientsUserControl1";
            this.mailRecipientsUserControl1.Size = new System.Drawing.Size(715, 218);
            this.mailRecipientsUserControl1.TabIndex = 105;
            this.mailRecipientsUserControl1.Load += (s, ev) => { };
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.label5);
            this.panel1.Controls.Add(this.changeViewerUserControl1);
            this.panel1.Controls.Add(this.restoreWizardUserControl1);
            this.panel1.Controls.Add(this.auditWizardUserControl1);
            this.panel1.Controls.Add(this.helpIcon2);
            this.panel1.Controls.Add(this.label6);
            this.panel1.Controls.Add(this.comboBox1);
            this.panel1.Controls.Add(this.helpIcon1);
            this.panel1.Controls.Add(this.label4);
            this.panel1.Controls.Add(this.DailyReportTimeControl);
            this.panel1.Controls.Add(this.checkBoxEnableAgents);
            this.panel1.Controls.Add(this.advancedOptionsUserControl1);
            this.panel1.Location = new System.Drawing.Point(46, 415);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(781, 480);
            this.panel1.TabIndex = 136;
            // 
            // changeViewerUserControl1
            // 
            this.changeViewerUserControl1.BackColor = System.Drawing.Color.White;
            this.changeViewerUserControl1.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.changeViewerUserControl1.Icon = ((System.Drawing.Image)(resources.GetObject("changeViewerUserControl1.Icon")));
            this.changeViewerUserControl1.Location = new System.Drawing.Point(30, 271);
            this.changeViewerUserControl1.Name = "changeViewerUserControl1";
            this.changeViewerUserControl1.Size = new System.Drawing.Size(745, 93);
            this.changeViewerUserControl1.TabIndex = 130;
            // 
            // restoreWizardUserControl1
            // 
            this.restoreWizardUserControl1.BackColor = System.Drawing.Color.White;
            this.restoreWizardUserControl1.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.restoreWizardUserControl1.Icon = ((System.Drawing.Image)(resources.GetObject("restoreWizardUserControl1.Icon")));
            this.restoreWizardUserControl1.Location = new System.Drawing.Point(30, 188);
            this.restoreWizardUserControl1.Name = "restoreWizardUserControl1";
            this.restoreWizardUserControl1.Size = new System.Drawing.Size(745, 85);
            this.restoreWizardUserControl1.TabIndex = 129;
            // 
            // auditWizardUserControl1
            // 
            this.auditWizardUserControl1.BackColor = System.Drawing.Color.Transparent;
            this.auditWizardUserControl1.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.auditWizardUserControl1.Icon = ((System.Drawing.Image)(resources.GetObject("auditWizardUserControl1.Icon")));
            this.auditWizardUserControl1.Location = new System.Drawing.Point(30, 113);
            this.auditWizardUserControl1.Name = "auditWizardUserControl1";
            this.auditWizardUserControl1.Size = new System.Drawing.Size(745, 66);
            this.auditWizardUserControl1.TabIndex = 128;
            // 
            // helpIcon2
            // 
            this.helpIcon2.Image = ((System.Drawing.Image)(resources.GetObject("helpIcon2.Image")));
            this.helpIcon2.Location = new System.Drawing.Point(307, 73);
            this.helpIcon2.Name = "helpIcon2";
            this.helpIcon2.Size = new System.Drawing.Size(16, 16);
            this.helpIcon2.TabIndex = 127;
            this.helpIcon2.TabStop = false;
            this.helpIcon2.ToolTipText = "Sets how often should be Daily Change Summaries (DCS)  generated for this task";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Font = new System.Drawing.Font("Tahoma", 9F);
            this.label6.Location = new System.Drawing.Point(34, 74);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(162, 15);
            this.label6.TabIndex = 126;
            this.label6.Text = "Run Wizards Remotely";
            // 
            // comboBox1
            // 
            this.comboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox1.Font = new System.Drawing.Font("Tahoma", 9F);
            this.comboBox1.FormattingEnabled = true;
            this.comboBox1.Items.AddRange(new object[] {
            "1",
            "2",
            "3",
            "4",
            "6",
            "8",
            "12",
            "24"});
            this.comboBox1.Location = new System.Drawing.Point(205, 71);
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.Size = new System.Drawing.Size(42, 23);
            this.comboBox1.TabIndex = 124;
            this.comboBox1.SelectedIndexChanged += (e, evargs) =>
                                                       {
                                                           if (m_hoursWasChanged)
                                                           {
                                                               string key = Path.Combine(Resources.ADCRS, myView.ClientProxy.ManagedObjectName);
                                                               int hours = 0;
                                                               Int32.TryParse(comboBox1.SelectedItem.ToString(), out hours);
                                                               DB_Utils.SetRegistryDBSetting(string.Empty,key, Resources.SaveLoadHours, hours);
                                                           }
                                                       };
            // 
            // helpIcon1
            // 
            this.helpIcon1.Image = ((System.Drawing.Image)(resources.GetObject("helpIcon1.Image")));
            this.helpIcon1.Location = new System.Drawing.Point(263, 3);
            this.helpIcon1.Name = "helpIcon1";
            this.helpIcon1.Size = new System.Drawing.Size(16, 16);
            this.helpIcon1.TabIndex = 115;
            this.helpIcon1.TabStop = false;
            this.helpIcon1.ToolTipText = "Sets how often should be Daily Change Summaries (DCS)  generated for this task";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label4.ForeColor = System.Drawing.Color.Black;
            this.label4.Location = new System.Drawing.Point(35, 40);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(217, 15);
            this.label4.TabIndex = 114;
            this.label4.Text = "Remind Daily Change Summary at";
            // 
            // DailyReportTimeControl
            // 
            this.DailyReportTimeControl.CustomFormat = "HH:mm";
            this.DailyReportTimeControl.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.DailyReportTimeControl.Location = new System.Drawing.Point(265, 38);
            this.DailyReportTimeControl.Name = "DailyReportTimeControl";
            this.DailyReportTimeControl.ShowUpDown = true;
            this.DailyReportTimeControl.Size = new System.Drawing.Size(75, 20);
            this.DailyReportTimeControl.TabIndex = 113;
            this.DailyReportTimeControl.ValueChanged += new System.EventHandler(DailyReportTimeControl_ValueChanged);
            // 
            // checkBoxEnableAgents
            // 
            this.checkBoxEnableAgents.AutoSize = true;
            this.checkBoxEnableAgents.Font = new System.Drawing.Font("Tahoma", 9F);
            this.checkBoxEnableAgents.ForeColor = System.Drawing.Color.Black;
            this.checkBoxEnableAgents.Location = new System.Drawing.Point(37, 3);
            this.checkBoxEnableAgents.Name = "checkBoxEnableAgents";
            this.checkBoxEnableAgents.Size = new System.Drawing.Size(219, 19);
            this.checkBoxEnableAgents.TabIndex = 104;
            this.checkBoxEnableAgents.Text = "Use agents for collecting AD statistics";
            this.checkBoxEnableAgents.UseVisualStyleBackColor = true;
            this.checkBoxEnableAgents.Click += (f, ev) =>
                         {
                             if (bLicenseIsValid)
                             {
                                 eSessionProvider prov = eSessionProvider.ADCR;
                                 string managedObjectName = Shared_Methods.ConvertEncodedManObjNameToNormal(myView.ClientProxy.ManagedObjectName);
                                 string parameters = "UseAgents";
                                 bool checkBoxValue = !checkBoxEnableAgents.Checked;
                                 string propValue = checkBoxValue.ToString();

                                 Shared_Methods.RegisterActionAtEventLog(prov, managedObjectName, parameters, propValue, checkBoxEnableAgents.Checked.ToString());

                                 configurator.Configuration.UseAgents = checkBoxEnableAgents.Checked;
                                 SaveConfig();
                                 
                                ChangeTask();
                             }
                             else
                             {
                                 checkBoxEnableAgents.Checked = false;
                                 checkBoxEnableAgents.Enabled = false;
                                 MessageBox.Show(Resources.LocalConfigurationIsNotAvailable, Resources.WarningTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                             }
                         };
            // 
            // advancedOptionsUserControl1
            // 
            this.advancedOptionsUserControl1.BackColor = System.Drawing.Color.White;
            this.advancedOptionsUserControl1.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.advancedOptionsUserControl1.Icon = ((System.Drawing.Image)(resources.GetObject("advancedOptionsUserControl1.Icon")));
            this.advancedOptionsUserControl1.Location = new System.Drawing.Point(30, 375);
            this.advancedOptionsUserControl1.Name = "advancedOptionsUserControl1";
            this.advancedOptionsUserControl1.Size = new System.Drawing.Size(745, 66);
            this.advancedOptionsUserControl1.TabIndex = 131;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(252, 75);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(42, 13);
            this.label5.TabIndex = 132;
            this.label5.Text = "hours";
            // 
            // ADCRUserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.checkBox1);
            this.Controls.Add(this.mailRecipientsUserControl1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.linkLabel1);
            this.Name = "ADCRUserControl";
            this.ShowLicense = true;
            this.Size = new System.Drawing.Size(686, 624);
            this.Controls.SetChildIndex(this.linkLabel1, 0);
            this.Controls.SetChildIndex(this.pictureBox1, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.label3, 0);
            this.Controls.SetChildIndex(this.label2, 0);
            this.Controls.SetChildIndex(this.mailRecipientsUserControl1, 0);
            this.Controls.SetChildIndex(this.checkBox1, 0);
            this.Controls.SetChildIndex(this.panel1, 0);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        void IFormViewControl.Initialize(FormView view)
        {            
            LicenseClickSender = view;
            myView = (ProviderFormView)view;
            // Hooked so that a pending report-time change is saved when the view closes.
            myView.Shutdown += new ProviderFormView.ShutdownHandler(MyView_Shutdown);
        }

        public eSessionProvider GetProviderTypeEnum(string prov_display_name)
        {
            // Finds the provider's metadata by display name and maps its ProviderOrder number to
            // the session provider enum.
            int order = ((EllaVan.ChangeReporterConfigurator.ChangeReporterConfigurator)myView.ClientProxy.ChangeReporterConfigurator).MetaProviders[prov_display_name].ProviderOrder;
            return Shared_Methods.GetProviderEnumByOrder(order);
        }
        #endregion

        /// <summary>
        /// Hides the recipients control and the options panel, then clears the provider check box
        /// and disables it. Both helpers return a separate LinkLabel, so its text and links are
        /// copied into linkLabel1. Each Link object is copied with its Name, because the
        /// LinkClicked handler chooses the buy or support action by "BuyLink" or "SSLink".
        /// </summary>
        private void UpdateControlsForInvalidLicense()
        {
            mailRecipientsUserControl1.Hide();
            panel1.Hide();
            checkBox1.Checked = false;
            checkBox1.Enabled = false;

            bool license_is_expired = false;
            LicenseType licType = LicenseHelperNMC.IsThisProviderLicensed(eSessionProvider.ADCR, ref license_is_expired);
            LinkLabel lblcom = new LinkLabel();

            // A finished trial gets its link filled in by reference from the support checker.
            // Every other license type gets a new label from GetLinkLabel.
            if (licType == LicenseType.INSTALLED_TRIAL_FINISHED)
                SupportLicenseChecker.GetLicenseNotValidLink(ref lblcom, (EllaVan.ChangeReporterConfigurator.ProviderReference)myView.ClientProxy);

            else
                lblcom = Shared_Methods.GetLinkLabel(licType, eSessionProvider.ADCR);

            linkLabel1.Text = lblcom.Text;
            linkLabel1.Links.Clear();
            foreach (LinkLabel.Link link in lblcom.Links)
            {
                linkLabel1.Links.Add(link);
            }
            linkLabel1.Show();
        }

        public void LoadConfig()
        {
            string tosupportfilepath = string.Empty;
            // Runs before the license check. tosupportfilepath is used only if support turns out
            // to be invalid.
            bool support_valid = SupportLicenseChecker.CheckBuildForValidSupport((EllaVan.ChangeReporterConfigurator.ProviderReference)myView.ClientProxy, out tosupportfilepath);
            // -- first, check if adcr is licensed
            {
                bool isnotexpired = LicenseHelperNMC.IsThisProviderLicensed(GetProviderTypeEnum(((EllaVan.ChangeReporterConfigurator.ProviderReference)myView.ClientProxy).ProviderName));
                // A license failure wins over a support failure. The support branch first applies
                // the same disabling, then replaces the link text with the support message. Either
                // return leaves the configuration unloaded and the wizard buttons unwired.
                if (!isnotexpired)
                {
                    this.UpdateControlsForInvalidLicense();
                    return;
                }

                else if (!support_valid)
                {
                    UpdateControlsForInvalidLicense();
                    SupportLicenseChecker.GetSupportNotValidLinkLabel(tosupportfilepath, ref linkLabel1);
                    linkLabel1.Show();
                    return;
                }

            }

            configurator.Load(myView.ClientProxy.ProviderConfiguration);
            var scheduleTask = ((EllaVan.ChangeReporterConfigurator.ProviderReference)myView.ClientProxy).ScheduleTask;
            // A scheduled task that is not disabled means the provider runs, so a stored
            // EnableProvider of false is corrected. The fix is made only in memory and is saved by
            // the next SaveConfig.
            if (scheduleTask.Flags != TaskScheduler.TaskFlags.TASK_FLAG_DISABLED && !configurator.Configuration.EnableProvider)
            {
                configurator.Configuration.EnableProvider = true;
            }

            // Order matters: controls are filled first, then the hours selection is restored with
            // its write-back suppressed, then the button handlers are attached once.
            LoadConfigFormViewClassic();
            LoadSavedHours();
            LoadMarkers();
        }

        public void SaveConfig()
        {
            // The wait cursor is put back after the proxy call. A COMException from it is shown as
            // a warning and does not propagate.
            Cursor cr = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                // The serialized configuration must be assigned before Update, which pushes it
                // through the proxy.
                myView.ClientProxy.ProviderConfiguration = configurator.Save();
                myView.ClientProxy.Update();
            }
            catch (System.Runtime.InteropServices.COMException exc)
            {
                MessageBox.Show(this, exc.Message, Resources.WarningTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            Cursor.Current = cr;

        }


        private void LoadConfigFormViewClassic()
        {
            // Without a full license the agents box is always shown unchecked, whatever value is
            // stored.
            if (bLicenseIsValid)
            {
                checkBoxEnableAgents.Checked = configurator.Configuration.UseAgents;
            }
            else
            {
                checkBoxEnableAgents.Checked = false;
            }
            checkBox1.Checked = configurator.Configuration.EnableProvider;

            // ReportingTime is stored as minutes after midnight. For example, 570 becomes a
            // TimeSpan of 09:30, and any fraction of a minute is dropped by the int cast.
            DailyReportTime = new TimeSpan(0, (int)configurator.Configuration.ReportingTime, 0);

            InitializeDailyReportMailRecipients();
            UpdateEnableControls();

        }



        private void InitializeDailyReportMailRecipients()
        {
            mailRecipientsUserControl1.InitializeMailRecipientsProvider(configurator.Configuration);
            // Each recipients change is logged and saved at once through
            // MailRecipientsChangedHandler.
            mailRecipientsUserControl1.MailRecipientsChangedEvent += MailRecipientsChangedHandler;

        }
        public void MailRecipientsChangedHandler()
        {
            // Logs empty old and new values, so the event records only that email parameters
            // changed.
            Shared_Methods.RegisterActionAtEventLog(eSessionProvider.ADCR,
                Shared_Methods.ConvertEncodedManObjNameToNormal(myView.ClientProxy.ManagedObjectName),
                "EmailParams", string.Empty, string.Empty);
            SaveConfig();
        }

        // Purpose: Changes service action
        private void ChangeTask()
        {
            // Called after the agents setting changes. The proxy goes in Tag with the
            // UpdateProvider action, and the shared task settings receive the request.
            UpdateEventArgs args = new UpdateEventArgs();
            args.Tag = myView.ClientProxy;
            args.UpdateActionReference = UpdateActionReference.UpdateProvider;
            ADCRLib.AdcrProviderPages.CommonProviderData.TaskSettings.Update(this, args);
        }



        private void UpdateEnableControls()
        {
            // With a valid license, the agents box, the options panel and the recipients follow
            // the provider check box. Without one, the agents box stays clickable but unchecked,
            // so a click reaches the handler that shows the warning and then disables it.
            if (bLicenseIsValid)
            {
                checkBoxEnableAgents.Enabled = checkBox1.Checked;
                panel1.Enabled = checkBox1.Checked;
                mailRecipientsUserControl1.Enabled = checkBox1.Checked;
            }
            else
            {
                checkBoxEnableAgents.Enabled = true;
                checkBoxEnableAgents.Checked = false;
            }

        }


        // Purpose: Open wizard window abd optionaly waits for it to close
        private void RunWizard(WizardType wtype, IntPtr owner, bool wait)
        {
            // Builds arguments such as "WizardType:AuditWizard ownerhwnd:1234" from GetArgument's
            // text and the owner window handle. A missing executable throws FileNotFoundException
            // before any process starts; both callers catch it and show it.
            ProcessStartInfo procInfo = new ProcessStartInfo();
            procInfo.WorkingDirectory = CommonSharedFunctions.get_path("EllaVan");
            procInfo.FileName = @"EllaVan_Change_Reporter_for_AD.exe";
            procInfo.Arguments = GetArgument(wtype) + "ownerhwnd:" + owner.ToString();
            if (!File.Exists(procInfo.WorkingDirectory + procInfo.FileName))
            {
                throw new FileNotFoundException(Resources.ChangeReporterWizardIsNotInstalled);
            }
            Process p = Process.Start(procInfo);
            // Both callers pass true, so the console's UI thread blocks until the wizard exits.
            if (wait)
            {
                p.WaitForExit();
            }
        }


        //Purpose: Represents Hours, Shown on Daily Report, as TimeSpan struct
        public TimeSpan DailyReportTime
        {
            set
            {
                // LCID 1033 is US English and gets a 12-hour format with AM/PM. Every other
                // culture gets 24-hour time.
                this.DailyReportTimeControl.CustomFormat = CultureInfo.CurrentCulture.LCID == 1033 ? "hh:mm tt" : "HH:mm";
                // Adds the time to a fixed date inside the picker's allowed range, so only the
                // time of day matters. For example, 09:30 is set as that date at 09:30, and the
                // getter returns 09:30. Assigning a different Value raises ValueChanged.
                DailyReportTimeControl.Value = DailyReportTimeControl.MinDate.AddYears(100).Add(value);
            }

            get
            {
                return DailyReportTimeControl.Value.TimeOfDay;
            }

        }
        //Purpose: Convert Wizard Type to command line argument
        private string GetArgument(WizardType wtype)
        {
            // The trailing space in each result separates it from the "ownerhwnd:" argument that
            // RunWizard appends.
            string result  = null;
            switch (wtype)
            {
                case WizardType.Audit:
                    {
                        result = "WizardType:AuditWizard ";
                        break;
                    }
                case WizardType.Restore:
                    {
                        result = "WizardType:RestoreWizard ";
                        break;
                    }

            }
            return result;
        }



        #region Add/Edit button click handlers


        private void DailyReportTimeControl_ValueChanged(object sender, EventArgs e)
        {
            // Stores the picked time as total minutes, so 14:05 is stored as 845. The flag defers
            // saving until MyView_Shutdown.
            configurator.Configuration.ReportingTime = DailyReportTime.TotalMinutes;
            m_bWasChanged = true;
        }


        #endregion

        #region --Events handler --

        private void MyView_Shutdown()
        {
            // The subscription node is notified on every shutdown, whether or not anything was
            // saved.
            if (m_bWasChanged)
                SaveConfig();
            myView.NotifySubscriptionNode();
        }

        #endregion

        private void UnitClick()
        {

            {
                // The old schema flag is kept so a change can be detected. The dialog starts from
                // the three current flags and copies them back only on OK. A schema change
                // rebuilds the omit store list under the normalized name and writes "1" to
                // NeedsRepopulated under the encoded name. SaveConfig runs even when the dialog is
                // cancelled.
                bool currentCollectSchemaSetting = configurator.Configuration.bCollectSchema;
                AdvancedADCRUserControl advanced = new AdvancedADCRUserControl(configurator.Configuration.bCollectConfiguration, configurator.Configuration.bCollectSchema,
                    configurator.Configuration.bSCOMIntegrationADCR);
                AdvancedForm form = new AdvancedForm(advanced);
                form.ShowDialog(this);
                if (form.DialogResult == DialogResult.OK)
                {
                    configurator.Configuration.bCollectConfiguration = advanced.bCollectConfiguration;
                    configurator.Configuration.bCollectSchema = advanced.bCollectSchema;
                    configurator.Configuration.bSCOMIntegrationADCR = advanced.bSCOMIntegration;

                    if (currentCollectSchemaSetting != advanced.bCollectSchema)
                    {
                        // own schema auditing setting chanded, modify own omit store list
                        string managedObjectName = Shared_Methods.ConvertEncodedManObjNameToNormal(myView.ClientProxy.ManagedObjectName);
                        ADCRLib.EllaVanLists.EllaVanListsFunctions.ModifyOmitStoreListForSchema(managedObjectName, advanced.bCollectSchema);

                        // Set 'OmitStoreList' 'NeedsRepopulated' in registry
                        RegistryMethods.SetRegistryKey(myView.ClientProxy.ManagedObjectName, string.Empty,
                            Resources.ADCRS, RegistryKeys.NeedsRepopulated.ToString(), "1");
                    }
                }

                SaveConfig();
            }
        }
        private void LoadSavedHours()
        {
            // Falls back to "24" when the setting is missing, empty or fails to load. The value is
            // a string, so it selects the combo box item whose text is equal to it.
            m_hoursWasChanged = false;
            string settingValue = "24";
            try
            {
                 string key = Path.Combine(Resources.ADCRS, myView.ClientProxy.ManagedObjectName);
                 var setting = DB_Utils.GetRegistryDBSetting(string.Empty, key, Resources.SaveLoadHours);
                 settingValue = Convert.ToString(setting);
                 if (string.IsNullOrEmpty(settingValue))
                     settingValue = "24";
            }
            catch
            {
                settingValue = "24";
            }
            comboBox1.SelectedItem = settingValue;
            // Turned on only after the selection is set, so from here on only user changes are
            // written to the registry setting.
            m_hoursWasChanged = true;
        }
        private void LoadMarkers()
        {
            // The flag makes sure the button handlers are attached once, even when LoadConfig runs
            // more than once.
            if (!bMarkerIsDetected)
            {
                PageActionsHelper = new ProviderPageActionsHelper(eSessionProvider.ADCR, ((EllaVan.ChangeReporterConfigurator.ProviderReference)myView.ClientProxy).ManagedObjectDisplayName);
                auditWizardUserControl1.RunAuditButtonClickedEvent += new ADCRLib.Controls.ProviderPageContols.AuditWizardUserControl.RunAuditButtonClicked
                    (
                                delegate()
                                {
                                    try
                                    {
                                        // Both wizard buttons block until the external wizard
                                        // exits. Any failure goes to the trace log and a message
                                        // box.
                                        RunWizard(WizardType.Audit, Process.GetCurrentProcess().MainWindowHandle, true);
                                    }
                                    catch (Exception exc)
                                    {
                                        Trace.TraceError("AD Change Reporter Configuration Wizard failed: {0}", exc);
                                        MessageBox.Show(this, exc.Message, Resources.Title, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    }

                                });


                restoreWizardUserControl1.RunRwButtonClickedEvent += new ADCRLib.Controls.ProviderPageContols.RestoreWizardUserControl.RunRwButtonClicked
                    (
                            delegate()
                            {
                                try
                                {
                                    RunWizard(WizardType.Restore, Process.GetCurrentProcess().MainWindowHandle, true);

                                }
                                catch (Exception exc)
                                {
                                    Trace.TraceError("AD Change Reporter Configuration Wizard failed: {0}", exc);
                                    MessageBox.Show(this, exc.Message, Resources.Title, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                }

                            });

                changeViewerUserControl1.RunChangeViewerButtonClickedEvent += new ADCRLib.Controls.ProviderPageContols.ChangeViewerUserControl.RunChangeViewerButtonClicked
                    (
                       () =>
                            {
                                // Opening the change viewer is delegated to the helper built above
                                // with the managed object's display name.
                                PageActionsHelper.RunChangeViewer();
                            }

                    );

                changeViewerUserControl1.LinkViewSRSClickedEvent += new ADCRLib.Controls.ProviderPageContols.ChangeViewerUserControl.LinkViewSRSClicked
                    (
                     () =>
                     {
                         // Asks the scope node to open the SRS dialog, with the proxy as the tag.
                         var e = new SnapInLib.NotifyEventArgs();
                         e.Tag = myView.ClientProxy;
                         e.Action = SnapInLib.ActionType.AT_OPEN_SRSDIALOG;
                         ((SnapInLib.BaseScopeNode)this.myView.ScopeNode).NotifyNodes(this.myView, e);
                     });

                advancedOptionsUserControl1.AdvancedOptionsButtomClickedEvent += new ADCRLib.Controls.ProviderPageContols.AdvancedOptionsUserControl.AdvancedOptionsButtomClicked(UnitClick);

                bMarkerIsDetected = true;
            }
        }

        /// <summary>
        /// Set by LoadMarkers after its first full run.
        /// </summary>
        private bool bMarkerIsDetected;
    }
}
