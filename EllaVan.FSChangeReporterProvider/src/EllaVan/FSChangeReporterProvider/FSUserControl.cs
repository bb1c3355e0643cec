/*
 * Builds a management console page for editing file-system change monitoring settings and writes
 * each edit straight back to the provider's stored configuration. ProviderFormView takes the
 * client proxy from its scope node's Tag when initialised, and on every show calls
 * FSUserControl.LoadConfig. LoadConfig checks the licence first: an unlicensed provider gets a
 * stripped page with a licence link, while a licensed one has its configuration loaded into two
 * FSConfigurator instances and its controls filled by UpdateView. Most control handlers write one
 * setting into MyConfigurator.Configuration and call SaveConfig, which serialises it to the proxy,
 * except while UpdateView is running. Read-alert recipients go through the second configurator and
 * are copied back before saving, and options reserved for the full licence route to a one-time
 * message that disables them.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Microsoft.ManagementConsole;
using System.Web;

using EllaVan.ChangeReporterConfigurator;
using EllaVan.ChangeReporterProviderInterfaces;
using System.Drawing.Drawing2D;

namespace EllaVan.FSChangeReporterProvider
{
    /// <summary>
    /// Implementing IFormViewControl lets the console's FormView host this control and hand it the
    /// view through Initialize. ProviderFormView.OnShow casts its Control to this type, so the two
    /// classes are used only as a pair.
    /// </summary>
    public class FSUserControl : UserControl, IFormViewControl
    {
        private IContainer components;
        private System.Windows.Forms.CheckBox cbEnableProvider;
        private System.Windows.Forms.Label lb;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.PictureBox pictureBoxTop;
        private System.Windows.Forms.PictureBox mWrite;
        private EllaVan.ChangeReporterProviderInterfaces.MailRecipientsUserControl mailRecipientsUserControl;
        private System.Windows.Forms.CheckBox cbEnableAgent;
        private System.Windows.Forms.CheckBox cbUseShadowCopy;
        private System.Windows.Forms.LinkLabel provider_configuration_info;
        private EllaVan.ChangeReporterProviderInterfaces.MailRecipientsUserControl mailRecipientsUserControlReadEvents;
        private System.Windows.Forms.CheckBox cbFailedReads;
        private System.Windows.Forms.CheckBox cbReads;
        private System.Windows.Forms.CheckBox cbFailedCreations;
        private System.Windows.Forms.CheckBox cbCreations;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Button monitoring_configure_butt_wgt_events;
        private System.Windows.Forms.CheckBox cb_monMode;
        private System.Windows.Forms.Label sacl_help_link;
        private EllaVanLib.Controls.HelpIcon helpIcon1;
        private System.Windows.Forms.CheckBox cb_emailReportDispositionMode;

        /// <summary>
        /// Set in IFormViewControl.Initialize. LoadConfig, GetProviderTypeEnum and SaveConfig all
        /// dereference it to reach the client proxy, so none of them can run before the view has
        /// been handed over.
        /// </summary>
        private ProviderFormView myFormView;
        /// <summary>
        /// Gates the shadow-copy, processing-mode, failed-event options and the credentials button.
        /// Each gated handler calls ShowNoFullFeatureMessageBox instead of changing the
        /// configuration.
        /// </summary>
        private bool userHasFullLicense;
        /// <summary>
        /// True only between the start and end of UpdateView. SaveConfig checks it to skip saves
        /// raised while controls are being filled.
        /// </summary>
        private bool isUpdate;
        /// <summary>
        /// Once set, it stays true for the life of this control, so the restriction message and its
        /// control resets happen only on the first blocked action.
        /// </summary>
        private bool messageIsShow;
        /// <summary>
        /// The only configurator ever saved. Every handler edits its Configuration, and SaveConfig
        /// serialises it.
        /// </summary>
        private FSConfigurator MyConfigurator = new FSConfigurator();
        private FSConfigurator MyConfigurator2 = new FSConfigurator();

        public FSUserControl()
        {
            //
            // The InitializeComponent() call is required for Windows Forms designer support.
            //
            InitializeComponent();
            // Fill makes the page take the whole view. With AutoScroll set in InitializeComponent,
            // the 832 by 699 layout scrolls when the view is smaller.
            this.Dock = DockStyle.Fill;

            // The licence is read once at construction. A change of licence is not seen until a
            // new control is created.
            userHasFullLicense = Ellavan.ADA.Common.AD_Utils.IsFullVersion(AppResources.ResourceString10());
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing) 
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and places the controls and attaches their handlers. cbCreations gets Checked =
        /// true before its CheckedChanged handler is attached, so building the control raises no
        /// handler and calls no SaveConfig while myFormView is still null.
        /// provider_configuration_info starts hidden and is shown only by the unlicensed path.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FSUserControl));
            this.cbEnableProvider = new System.Windows.Forms.CheckBox();
            this.lb = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.pictureBoxTop = new System.Windows.Forms.PictureBox();
            this.mWrite = new System.Windows.Forms.PictureBox();
            this.mailRecipientsUserControl = new EllaVan.ChangeReporterProviderInterfaces.MailRecipientsUserControl();
            this.cbEnableAgent = new System.Windows.Forms.CheckBox();
            this.cbUseShadowCopy = new System.Windows.Forms.CheckBox();
            this.provider_configuration_info = new System.Windows.Forms.LinkLabel();
            this.mailRecipientsUserControlReadEvents = new EllaVan.ChangeReporterProviderInterfaces.MailRecipientsUserControl();
            this.cbFailedReads = new System.Windows.Forms.CheckBox();
            this.cbReads = new System.Windows.Forms.CheckBox();
            this.cbFailedCreations = new System.Windows.Forms.CheckBox();
            this.cbCreations = new System.Windows.Forms.CheckBox();
            this.label4 = new System.Windows.Forms.Label();
            this.monitoring_configure_butt_wgt_events = new System.Windows.Forms.Button();
            this.cb_monMode = new System.Windows.Forms.CheckBox();
            this.sacl_help_link = new System.Windows.Forms.Label();
            this.helpIcon1 = new EllaVanLib.Controls.HelpIcon();
            this.cb_emailReportDispositionMode = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxTop)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.mWrite)).BeginInit();
            this.SuspendLayout();
            // 
            // cbEnableProvider
            // 
            this.cbEnableProvider.AutoSize = true;
            this.cbEnableProvider.Font = new System.Drawing.Font("Tahoma", 9F);
            this.cbEnableProvider.ForeColor = System.Drawing.Color.Black;
            this.cbEnableProvider.Location = new System.Drawing.Point(81, 186);
            this.cbEnableProvider.Name = "cbEnableProvider";
            this.cbEnableProvider.Size = new System.Drawing.Size(209, 19);
            this.cbEnableProvider.TabIndex = 1;
            this.cbEnableProvider.Text = "Enable State-in-Time Data Collection";
            this.cbEnableProvider.UseVisualStyleBackColor = true;
            this.cbEnableProvider.CheckedChanged += new System.EventHandler(this.cbEnableProvider_CheckedChanged);
            // 
            // lb
            // 
            this.lb.Font = new System.Drawing.Font("Tahoma", 9F);
            this.lb.ForeColor = System.Drawing.Color.Black;
            this.lb.Location = new System.Drawing.Point(93, 147);
            this.lb.Name = "lb";
            this.lb.Size = new System.Drawing.Size(672, 19);
            this.lb.TabIndex = 110;
            this.lb.Text = "Configure settings for report of new and /or removed file system objects";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label1.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(51)))), ((int)(((byte)(153)))));
            this.label1.Location = new System.Drawing.Point(77, 124);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(205, 21);
            this.label1.TabIndex = 0;
            this.label1.Text = "File System Monitoring";
            // 
            // label3
            // 
            this.label3.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label3.Location = new System.Drawing.Point(149, 135);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(669, 2);
            this.label3.TabIndex = 108;
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // pictureBoxTop
            // 
            this.pictureBoxTop.Image = ((System.Drawing.Image)(resources.GetObject("pictureBoxTop.Image")));
            this.pictureBoxTop.Location = new System.Drawing.Point(0, 0);
            this.pictureBoxTop.Name = "pictureBoxTop";
            this.pictureBoxTop.Size = new System.Drawing.Size(832, 92);
            this.pictureBoxTop.TabIndex = 107;
            this.pictureBoxTop.TabStop = false;
            // 
            // mWrite
            // 
            this.mWrite.Image = ((System.Drawing.Image)(resources.GetObject("mWrite.Image")));
            this.mWrite.Location = new System.Drawing.Point(23, 118);
            this.mWrite.Name = "mWrite";
            this.mWrite.Size = new System.Drawing.Size(48, 48);
            this.mWrite.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.mWrite.TabIndex = 112;
            this.mWrite.TabStop = false;
            // 
            // mailRecipientsUserControl
            // 
            this.mailRecipientsUserControl.BackColor = System.Drawing.Color.White;
            this.mailRecipientsUserControl.Location = new System.Drawing.Point(81, 223);
            this.mailRecipientsUserControl.Name = "mailRecipientsUserControl";
            this.mailRecipientsUserControl.Size = new System.Drawing.Size(737, 150);
            this.mailRecipientsUserControl.TabIndex = 3;
            // 
            // cbEnableAgent
            // 
            this.cbEnableAgent.AutoSize = true;
            this.cbEnableAgent.Location = new System.Drawing.Point(86, 567);
            this.cbEnableAgent.Name = "cbEnableAgent";
            this.cbEnableAgent.Size = new System.Drawing.Size(191, 17);
            this.cbEnableAgent.TabIndex = 9;
            this.cbEnableAgent.Text = "Enable State-in-Time Data Capturing";
            this.cbEnableAgent.UseVisualStyleBackColor = true;
            this.cbEnableAgent.CheckedChanged += new System.EventHandler(this.cbEnableAgent_CheckedChanged);
            // 
            // cbUseShadowCopy
            // 
            this.cbUseShadowCopy.AutoSize = true;
            this.cbUseShadowCopy.Location = new System.Drawing.Point(86, 630);
            this.cbUseShadowCopy.Name = "cbUseShadowCopy";
            this.cbUseShadowCopy.Size = new System.Drawing.Size(402, 17);
            this.cbUseShadowCopy.TabIndex = 10;
            this.cbUseShadowCopy.Text = "Enable Change-in-Time Data Collection for Remote Systems (Experimental)";
            this.cbUseShadowCopy.UseVisualStyleBackColor = true;
            this.cbUseShadowCopy.CheckedChanged += new System.EventHandler(this.cbUseShadowCopy_CheckedChanged);
            // 
            // provider_configuration_info
            // 
            this.provider_configuration_info.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.provider_configuration_info.ForeColor = System.Drawing.Color.Black;
            this.provider_configuration_info.LinkArea = new System.Windows.Forms.LinkArea(40, 10);
            this.provider_configuration_info.Location = new System.Drawing.Point(81, 208);
            this.provider_configuration_info.Margin = new System.Windows.Forms.Padding(0);
            this.provider_configuration_info.Name = "provider_configuration_info";
            this.provider_configuration_info.Size = new System.Drawing.Size(648, 43);
            this.provider_configuration_info.TabIndex = 2;
            this.provider_configuration_info.TabStop = true;
            this.provider_configuration_info.Text = "EllaVan File System Change Reporter requires the use of a specialized agent to ge" +
    "t the time-knowledge of file system events (also known as \'State-in-Time\' core).";
            this.provider_configuration_info.UseCompatibleTextRendering = true;
            this.provider_configuration_info.Visible = false;
            this.provider_configuration_info.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.provider_configuration_info_LinkClicked);
            // 
            // mailRecipientsUserControlReadEvents
            // 
            this.mailRecipientsUserControlReadEvents.BackColor = System.Drawing.Color.White;
            this.mailRecipientsUserControlReadEvents.Location = new System.Drawing.Point(81, 367);
            this.mailRecipientsUserControlReadEvents.Name = "mailRecipientsUserControlReadEvents";
            this.mailRecipientsUserControlReadEvents.Size = new System.Drawing.Size(737, 152);
            this.mailRecipientsUserControlReadEvents.TabIndex = 4;
            // 
            // cbFailedReads
            // 
            this.cbFailedReads.AutoSize = true;
            this.cbFailedReads.Location = new System.Drawing.Point(304, 542);
            this.cbFailedReads.Name = "cbFailedReads";
            this.cbFailedReads.Size = new System.Drawing.Size(121, 17);
            this.cbFailedReads.TabIndex = 8;
            this.cbFailedReads.Text = "Failed read attempts";
            this.cbFailedReads.UseVisualStyleBackColor = true;
            this.cbFailedReads.CheckedChanged += new System.EventHandler(this.cbFailedReads_CheckedChanged);
            // 
            // cbReads
            // 
            this.cbReads.AutoSize = true;
            this.cbReads.Location = new System.Drawing.Point(304, 522);
            this.cbReads.Name = "cbReads";
            this.cbReads.Size = new System.Drawing.Size(109, 17);
            this.cbReads.TabIndex = 7;
            this.cbReads.Text = "File/folder reads";
            this.cbReads.UseVisualStyleBackColor = true;
            this.cbReads.CheckedChanged += new System.EventHandler(this.cbReads_CheckedChanged);
            // 
            // cbFailedCreations
            // 
            this.cbFailedCreations.AutoSize = true;
            this.cbFailedCreations.Location = new System.Drawing.Point(86, 542);
            this.cbFailedCreations.Name = "cbFailedCreations";
            this.cbFailedCreations.Size = new System.Drawing.Size(156, 17);
            this.cbFailedCreations.TabIndex = 6;
            this.cbFailedCreations.Text = "Failed creation attempts";
            this.cbFailedCreations.UseVisualStyleBackColor = true;
            this.cbFailedCreations.CheckedChanged += new System.EventHandler(this.cbFailedCreations_CheckedChanged);
            // 
            // cbCreations
            // 
            this.cbCreations.AutoSize = true;
            this.cbCreations.BackColor = System.Drawing.Color.White;
            this.cbCreations.Checked = true;
            this.cbCreations.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbCreations.FlatAppearance.BorderColor = System.Drawing.Color.White;
            this.cbCreations.FlatAppearance.CheckedBackColor = System.Drawing.Color.White;
            this.cbCreations.Location = new System.Drawing.Point(86, 522);
            this.cbCreations.Name = "cbCreations";
            this.cbCreations.Size = new System.Drawing.Size(144, 17);
            this.cbCreations.TabIndex = 5;
            this.cbCreations.Text = "File/folder creations, etc.";
            this.cbCreations.UseVisualStyleBackColor = false;
            this.cbCreations.CheckedChanged += new System.EventHandler(this.cbCreations_CheckedChanged);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(83, 658);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(163, 13);
            this.label4.TabIndex = 11;
            this.label4.Text = "Set the Monitoring Credentials";
            // 
            // monitoring_configure_butt_wgt_events
            // 
            this.monitoring_configure_butt_wgt_events.Location = new System.Drawing.Point(304, 653);
            this.monitoring_configure_butt_wgt_events.Name = "monitoring_configure_butt_wgt_events";
            this.monitoring_configure_butt_wgt_events.Size = new System.Drawing.Size(75, 23);
            this.monitoring_configure_butt_wgt_events.TabIndex = 12;
            this.monitoring_configure_butt_wgt_events.Text = "Set";
            this.monitoring_configure_butt_wgt_events.UseVisualStyleBackColor = true;
            this.monitoring_configure_butt_wgt_events.Click += new System.EventHandler(this.monitoring_configure_butt_wgt_events_Click);
            // 
            // cb_monMode
            // 
            this.cb_monMode.AutoSize = true;
            this.cb_monMode.CheckAlign = System.Drawing.ContentAlignment.TopLeft;
            this.cb_monMode.Location = new System.Drawing.Point(86, 588);
            this.cb_monMode.Name = "cb_monMode";
            this.cb_monMode.Size = new System.Drawing.Size(155, 17);
            this.cb_monMode.TabIndex = 113;
            this.cb_monMode.Text = AppResources.ResourceString05();
            this.cb_monMode.UseVisualStyleBackColor = true;
            this.cb_monMode.CheckedChanged += new System.EventHandler(this.cb_monMode_CheckedChanged);
            // 
            // sacl_help_link
            // 
            this.sacl_help_link.AutoSize = true;
            this.sacl_help_link.Location = new System.Drawing.Point(104, 610);
            this.sacl_help_link.Name = "sacl_help_link";
            this.sacl_help_link.Size = new System.Drawing.Size(476, 13);
            this.sacl_help_link.TabIndex = 114;
            this.sacl_help_link.Text = "How to Enable Auditing for the Targeted Network Objects to Monitor";
            this.sacl_help_link.Click += new System.EventHandler(this.sacl_help_link_Click);
            // 
            // helpIcon1
            // 
            this.helpIcon1.Image = ((System.Drawing.Image)(resources.GetObject("helpIcon1.Image")));
            this.helpIcon1.Location = new System.Drawing.Point(273, 567);
            this.helpIcon1.Name = "helpIcon1";
            this.helpIcon1.Size = new System.Drawing.Size(16, 16);
            this.helpIcon1.TabIndex = 115;
            this.helpIcon1.ToolTipText = resources.GetString("helpIcon1.ToolTipText");
            // 
            // cb_emailReportDispositionMode
            // 
            this.cb_emailReportDispositionMode.AutoSize = true;
            this.cb_emailReportDispositionMode.Location = new System.Drawing.Point(304, 567);
            this.cb_emailReportDispositionMode.Name = "cb_emailReportDispositionMode";
            this.cb_emailReportDispositionMode.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.cb_emailReportDispositionMode.Size = new System.Drawing.Size(200, 17);
            this.cb_emailReportDispositionMode.TabIndex = 116;
            this.cb_emailReportDispositionMode.Text = "Include change details in notifications";
            this.cb_emailReportDispositionMode.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.cb_emailReportDispositionMode.UseVisualStyleBackColor = true;
            this.cb_emailReportDispositionMode.CheckedChanged += new System.EventHandler(this.cb_emailReportDispositionMode_CheckedChanged);
            // 
            // FSUserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.cb_emailReportDispositionMode);
            this.Controls.Add(this.helpIcon1);
            this.Controls.Add(this.sacl_help_link);
            this.Controls.Add(this.cb_monMode);
            this.Controls.Add(this.monitoring_configure_butt_wgt_events);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.cbFailedReads);
            this.Controls.Add(this.cbReads);
            this.Controls.Add(this.cbFailedCreations);
            this.Controls.Add(this.cbCreations);
            this.Controls.Add(this.mailRecipientsUserControlReadEvents);
            this.Controls.Add(this.cbUseShadowCopy);
            this.Controls.Add(this.cbEnableAgent);
            this.Controls.Add(this.mailRecipientsUserControl);
            this.Controls.Add(this.mWrite);
            this.Controls.Add(this.cbEnableProvider);
            this.Controls.Add(this.lb);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.pictureBoxTop);
            this.Controls.Add(this.provider_configuration_info);
            this.Name = "FSUserControl";
            this.Size = new System.Drawing.Size(832, 699);
            this.Load += new System.EventHandler(this.MyUserControlLoad);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxTop)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.mWrite)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #region IFormViewControl Members
        /// <summary>
        /// FormView calls this to hand over its view. The cast assumes the view is always a
        /// ProviderFormView, which ClientProxy needs later.
        /// </summary>
        void Microsoft.ManagementConsole.IFormViewControl.Initialize(Microsoft.ManagementConsole.FormView view)
        {
            myFormView = (ProviderFormView)view;
        }
        #endregion
    
        /// <summary>
        /// Runs on every show of the view, so each appearance re-checks the licence and reloads the
        /// configuration from the proxy.
        /// </summary>
        public void LoadConfig()
        {
            // The licence is checked before anything is loaded. When it fails, both configurators
            // stay unloaded and UpdateView is never run.
            bool licenceValid = ADCRLib.Providers.LicenseHelperNMC.IsThisProviderLicensed(GetProviderTypeEnum(((EllaVan.ChangeReporterConfigurator.ProviderReference)myFormView.ClientProxy).ProviderName));

            // An unlicensed provider leaves the page showing only the header, title and licence
            // link.
            if (!licenceValid)
            {
                Impl_For_Unlicensed_Provider();
                return;
            }
            // Both configurators load the same stored configuration. MyConfigurator2 is used only
            // as the backing store for the read-alert recipients control.
            MyConfigurator.Load(this.myFormView.ClientProxy.ProviderConfiguration);
            // Both configurators read the same text. UpdateView later points MyConfigurator2's
            // MailAddresses at the read-alert list.
            MyConfigurator2.Load(this.myFormView.ClientProxy.ProviderConfiguration);
            // Runs only after both configurators are loaded, because it reads
            // MyConfigurator.Configuration and hands MyConfigurator2.Configuration to the
            // read-events control.
            this.UpdateView();
        }

        /// <summary>
        /// Resolves the provider enum through the display name's ProviderOrder in the
        /// configurator's metadata, not through the name itself.
        /// </summary>
        public sessioninterfaces.eSessionProvider GetProviderTypeEnum(string prov_display_name)
        {
            // The proxy's ChangeReporterConfigurator is cast to the concrete configurator to reach
            // MetaProviders. That collection is indexed by the display name passed in, which
            // LoadConfig takes from the proxy's ProviderName.
            int prov_order =((EllaVan.ChangeReporterConfigurator.ChangeReporterConfigurator)myFormView.ClientProxy.ChangeReporterConfigurator).MetaProviders[prov_display_name].ProviderOrder;
            return sessioninterfaces.Shared_Methods.GetProviderEnumByOrder(prov_order);
        }
        /// <summary>
        /// Hides every editing control and replaces the info text with a licence-status label.
        /// cbEnableProvider stays visible but is cleared and disabled.
        /// </summary>
        private void Impl_For_Unlicensed_Provider()
        {
            this.mailRecipientsUserControl.Hide();
            this.mailRecipientsUserControlReadEvents.Hide();
            cbEnableAgent.Hide();
            cbUseShadowCopy.Hide();
            cb_monMode.Hide();
            sacl_help_link.Hide();
            cb_emailReportDispositionMode.Hide();
            cbReads.Hide();
            cbCreations.Hide();
            cbFailedReads.Hide();
            cbFailedCreations.Hide();
            this.cbEnableProvider.Checked = false;
            this.cbEnableProvider.Enabled = false;
            label4.Hide();
            monitoring_configure_butt_wgt_events.Hide();
            helpIcon1.Hide();

            bool licenseFlag = false;
            sessioninterfaces.LicenseType licType;
            // The link text is always built for FSChReporter, whatever provider name the proxy
            // reports.
            licType = ADCRLib.Providers.LicenseHelperNMC.IsThisProviderLicensed(sessioninterfaces.eSessionProvider.FSChReporter, ref licenseFlag);
            // The returned LinkLabel serves only as a source: its text and its link list are
            // copied onto provider_configuration_info below.
            LinkLabel temp_link = sessioninterfaces.Shared_Methods.GetLinkLabel(licType, sessioninterfaces.eSessionProvider.FSChReporter);
            this.provider_configuration_info.Text = temp_link.Text;
            // This clears the link area set in the designer, so only the links of the licence
            // label remain clickable.
            this.provider_configuration_info.Links.Clear();
            foreach (LinkLabel.Link link in temp_link.Links)
            {
                this.provider_configuration_info.Links.Add(link);
            }
            this.provider_configuration_info.Show();
        }
        /// <summary>
        /// Persists MyConfigurator by assigning its Save output to the proxy's
        /// ProviderConfiguration, the same property LoadConfig reads, and then calling Update on
        /// the proxy.
        /// </summary>
        public void SaveConfig()
        {
            try
            {
                // UpdateView sets isUpdate, so changes made while the view is being filled are
                // never written back.
                if (!isUpdate)
                {
                    this.myFormView.ClientProxy.ProviderConfiguration = MyConfigurator.Save();
                    this.myFormView.ClientProxy.Update();
                }
            }
            catch (System.Runtime.InteropServices.COMException e)
            {
                // Only COM failures are reported here. Any other exception escapes to the caller.
                MessageBox.Show(this, e.Message, AppResources.ResourceString09(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }
        /// <summary>
        /// Copies every stored setting into its control. The order matters: the event options and
        /// enable flags are set first, recipients next, and the enabled state of dependent controls
        /// last, so that state reflects the final value of cbEnableProvider.
        /// </summary>
        private void UpdateView()
        {
            // While this flag is set, SaveConfig does nothing. Setting the check boxes below
            // raises their CheckedChanged handlers, and without the flag each one would save a
            // half-updated view back to the proxy.
            isUpdate = true;
            // Read once, so every control below is filled from the same configuration object.
            FSConfiguration configuration = this.MyConfigurator.Configuration;

            this.cbEnableAgent.Checked = configuration.UseAgent;
            this.cbUseShadowCopy.Checked = configuration.UseShadowCopy;
            // A checked box means instantaneous processing. Anything other than pmInstantaneous
            // shows as unchecked, matching cb_monMode_CheckedChanged, which writes pmContinuous
            // when the box is cleared.
            cb_monMode.Checked = (configuration.ProcMode == (FSCRLib.CTaskInfo.ProcessingMode.pmInstantaneous));
            // Only dsExtended shows as checked. Clearing the box writes dsDraft.
            cb_emailReportDispositionMode.Checked = (configuration.ReportDisposition == FSCRLib.EmailReportDisposition.dsExtended);
            // The event options are stored as CheckState rather than bool, and the handlers write
            // CheckState back.
            cbCreations.CheckState = configuration.Modification;
            cbFailedCreations.CheckState = configuration.FailedModification;
            cbReads.CheckState = configuration.Reads;
            cbFailedReads.CheckState = configuration.FailedReads;
            // If this changes the box's value, cbEnableProvider_CheckedChanged runs here. Its
            // SaveConfig is suppressed by isUpdate, but its update of EnableProvider still
            // applies.
            this.cbEnableProvider.Checked = configuration.EnableProvider;
            // Run on every UpdateView, so both recipients controls are re-pointed at the
            // configurations just loaded.
            InitializeMailRecipients();
            // Called directly because assigning Checked the value it already has raises no
            // CheckedChanged, so the enabled state of the dependent controls would otherwise not
            // follow the loaded setting.
            cbEnableProvider_Check();
            isUpdate = false;
        }

        /// <summary>
        /// The recipients control edits the MailAddresses of the configuration it is given.
        /// Read-alert recipients live in MailReadsAddresses, so a second configurator is used whose
        /// MailAddresses stands in for that list.
        /// </summary>
        private void InitializeMailRecipients()
        {
            // The change-alert control works on MyConfigurator's own configuration, so its edits
            // are already in the object that SaveConfig serialises.
            this.mailRecipientsUserControl.InitializeMailRecipientsProvider(MyConfigurator.Configuration, StringResources.ResourceString09());
            this.mailRecipientsUserControl.MailRecipientsChangedEvent += new MailRecipientsUserControl.MailRecipientsChanged(MailRecipientsChangedHandler);
            
            // This must run before the read-events control is initialised, so that control is
            // handed the read-alert list rather than the change-alert list loaded into
            // MyConfigurator2.
            _2nd_configuratorEventSource_RecipientsMailChanged();
            // Handed MyConfigurator2's configuration, whose MailAddresses now holds the read-alert
            // list. Its changes go through MailRecipientsChangedHandler2 so they can be copied
            // back.
            this.mailRecipientsUserControlReadEvents.InitializeMailRecipientsProvider(MyConfigurator2.Configuration, StringResources.ResourceString10());
            this.mailRecipientsUserControlReadEvents.MailRecipientsChangedEvent += new MailRecipientsUserControl.MailRecipientsChanged(MailRecipientsChangedHandler2);
        }

        /// <summary>
        /// Makes MyConfigurator2's MailAddresses hold MyConfigurator's MailReadsAddresses, the list
        /// the read-events control will display.
        /// </summary>
        private void _2nd_configuratorEventSource_RecipientsMailChanged()
        {
            this.MyConfigurator2.Configuration.MailAddresses = MyConfigurator.Configuration.MailReadsAddresses;
        }

        /// <summary>
        /// Only MyConfigurator is ever saved, so edits to the read-alert list are copied back into
        /// MailReadsAddresses before saving.
        /// </summary>
        public void MailRecipientsChangedHandler2()
        {
            // Copies in the opposite direction from
            // _2nd_configuratorEventSource_RecipientsMailChanged, and must run before the save
            // below so the saved configuration carries the edit.
            this.MyConfigurator.Configuration.MailReadsAddresses = MyConfigurator2.Configuration.MailAddresses;
            MailRecipientsChangedHandler();
        }

        /// <summary>
        /// Any recipients change is persisted at once. During UpdateView the save is skipped
        /// because isUpdate is set.
        /// </summary>
        public void MailRecipientsChangedHandler()
        {
            SaveConfig();
        }

        /// <summary>
        /// One chained assignment gives every dependent control the enabled state of
        /// cbEnableProvider. A control added to the page must be added here to follow that box.
        /// </summary>
        private void cbEnableProvider_Check()
        {
            // cbEnableProvider itself, the header controls and provider_configuration_info are not
            // in this chain, so they are unaffected by the box.
            this.cbEnableAgent.Enabled = 
                this.cbUseShadowCopy.Enabled = 
                this.cb_monMode.Enabled = 
                this.sacl_help_link.Enabled = 
                this.mailRecipientsUserControl.Enabled = 
                this.mailRecipientsUserControlReadEvents.Enabled =
                this.cbCreations.Enabled = 
                this.cbFailedCreations.Enabled = 
                this.cbReads.Enabled = 
                this.cbFailedReads.Enabled = 
                this.cb_emailReportDispositionMode.Enabled =
                this.label4.Enabled =
                this.monitoring_configure_butt_wgt_events.Enabled = cbEnableProvider.Checked;
        }

        /// <summary>
        /// Dependent controls are enabled or disabled first, then EnableProvider is stored and
        /// saved. When raised inside UpdateView, only the save is skipped.
        /// </summary>
        private void cbEnableProvider_CheckedChanged(object sender, EventArgs e)
        {
            cbEnableProvider_Check();
            this.MyConfigurator.Configuration.EnableProvider = this.cbEnableProvider.Checked;
            SaveConfig();
        }

        /// <summary>
        /// Example without a full licence: checking the box shows the message once, which also
        /// unchecks and disables it. UseShadowCopy stays false, and the configuration is saved.
        /// </summary>
        private void cbUseShadowCopy_CheckedChanged(object sender, EventArgs e)
        {
            // Without a full licence the configuration is left unchanged, but it is still saved.
            if (userHasFullLicense)
                this.MyConfigurator.Configuration.UseShadowCopy = this.cbUseShadowCopy.Checked;
            else
                ShowNoFullFeatureMessageBox();

            SaveConfig();
        }

        /// <summary>
        /// Called from every licence-gated handler and from the credentials button. After the first
        /// call it returns without doing anything.
        /// </summary>
        private void ShowNoFullFeatureMessageBox()
        {
            // This guard makes the message appear at most once for the life of this control. Later
            // unlicensed clicks still fall through to their own SaveConfig.
            if (!messageIsShow)
            {
                string msg = AppResources.ResourceString22();
                MessageBox.Show(this, msg, AppResources.ResourceString10(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);

                // The flag is set before unchecking the boxes because each Checked = false raises
                // a handler that calls back into this method. It is also set before any of the
                // other changes in this block.
                messageIsShow = true;
                // Each of these Checked = false assignments may raise its own handler, which calls
                // SaveConfig. Several saves can therefore happen inside this block, before the
                // caller's own save.
                cbUseShadowCopy.Checked = false;
                cb_monMode.Checked = false;
                cb_monMode.Enabled = false;
                cbUseShadowCopy.Enabled = false;
                cbFailedCreations.Checked = false;
                cbFailedReads.Checked = false;
                cbFailedCreations.Enabled = false;
                cbFailedReads.Enabled = false;
                // These reset the configuration only. The caller's SaveConfig is what persists
                // them.
                MyConfigurator.Configuration.UseShadowCopy = false;
                MyConfigurator.Configuration.UseAgent = false;
                this.monitoring_configure_butt_wgt_events.Enabled = false;
            }
        }
        /// <summary>
        /// Dispatches on the Name of the clicked link, which comes from the links copied in
        /// Impl_For_Unlicensed_Provider. A link whose name matches none of the three constants does
        /// nothing.
        /// </summary>
        private void provider_configuration_info_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            LinkLabelLinkClickedEventArgs args = e;
            // The licence link is deliberately ignored here. Only the support and site links open
            // a browser.
            if (args.Link.Name == ProductLicenses.String_GOTO_License)
                return;
            // Process.Start is given a web address, so the system's default handler opens it.
            if (e.Link.Name == ProductLicenses.String_GOTO_Forced_Offline_Help)
                System.Diagnostics.Process.Start(ProductLicenses.Web_Site_Support_Forced_Offline_licence);
            else if (e.Link.Name == ProductLicenses.String_GOTO_EllaVan_Site)
                System.Diagnostics.Process.Start(ProductLicenses.Web_Site_EllaVan);
        }
        
        /// <summary>
        /// Opens the credentials dialog pre-filled from the stored login, paths and their IsDiff
        /// flags. Only an OK result changes the configuration. Without a full licence, the dialog
        /// never opens.
        /// </summary>
        private void monitoring_configure_butt_wgt_events_Click(object sender, EventArgs e)
        {
            FSCRLib.NetAppSettings NetAppForm;
            
            if (userHasFullLicense)
            {
                try
                {
                    NetAppForm = new FSCRLib.NetAppSettings();
                    NetAppForm.LoadConfig(
                         MyConfigurator.Configuration.Login,
                         MyConfigurator.Configuration.FullPath,
                         MyConfigurator.Configuration.SharePath,
                         MyConfigurator.Configuration.IsDiffLogin,
                         MyConfigurator.Configuration.IsDiffFullPath,
                         MyConfigurator.Configuration.IsDiffSharePath
                        );
                    NetAppForm.EnableVerifyButton(false);
                    // Modal. The outcome is read from the dialog's Result property rather than
                    // from the value ShowDialog returns.
                    NetAppForm.ShowDialog();
                    if (NetAppForm.Result == DialogResult.OK)
                    {
                        // A value is copied from the dialog only when its IsDiff flag comes back
                        // false. Otherwise the stored value and flag are kept.
                        if (NetAppForm.IsDiffLogin == false)
                        {
                            MyConfigurator.Configuration.IsDiffLogin = NetAppForm.IsDiffLogin;
                            MyConfigurator.Configuration.Login = NetAppForm.Login;
                        }
                        if (NetAppForm.IsDiffFullPath == false)
                        {
                            MyConfigurator.Configuration.IsDiffFullPath = NetAppForm.IsDiffFullPath;
                            MyConfigurator.Configuration.FullPath = NetAppForm.FullPath;
                        }
                        if (NetAppForm.IsDiffSharePath == false)
                        {
                            MyConfigurator.Configuration.IsDiffSharePath = NetAppForm.IsDiffSharePath;
                            MyConfigurator.Configuration.SharePath = NetAppForm.SharePath;
                        }
                        if (NetAppForm.IsDiffPassword == false)
                        {
                            MyConfigurator.Configuration.IsDiffPassword = NetAppForm.IsDiffPassword;
                            MyConfigurator.Configuration.Password = NetAppForm.Password;
                        }

                        // The first save carries the password just entered. It is then blanked in
                        // memory with IsDiffPassword set, and saved again, so every later save
                        // from this page sends an empty password.
                        SaveConfig();
                        MyConfigurator.Configuration.Password = String.Empty;
                        MyConfigurator.Configuration.IsDiffPassword = true;
                        SaveConfig();
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from building, loading or showing the dialog, or from the
                    // saves that follow, ends here. It is written to the trace only, and the user
                    // sees no message.
                    System.Diagnostics.Trace.TraceError("Cannot open a credential dialog " + ex.Message);
                }
            }
            else
                ShowNoFullFeatureMessageBox();
        }

        /// <summary>
        /// Not licence-gated. ShowNoFullFeatureMessageBox can still reset UseAgent in the
        /// configuration without changing this box.
        /// </summary>
        private void cbEnableAgent_CheckedChanged(object sender, EventArgs e)
        {
            this.MyConfigurator.Configuration.UseAgent = this.cbEnableAgent.Checked;
            SaveConfig();
        }

        private void MyUserControlLoad(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Like the other gated handlers, an unlicensed click leaves FailedReads as stored. The
        /// save still runs and writes the configuration unchanged.
        /// </summary>
        private void cbFailedReads_CheckedChanged(object sender, EventArgs e)
        {
            if (userHasFullLicense)
                this.MyConfigurator.Configuration.FailedReads = this.cbFailedReads.CheckState;
            else
                ShowNoFullFeatureMessageBox();

            SaveConfig();
        }

        /// <summary>
        /// Unlike the failed-read option, this one is written regardless of licence. The box's
        /// CheckState is stored as is.
        /// </summary>
        private void cbReads_CheckedChanged(object sender, EventArgs e)
        {
            this.MyConfigurator.Configuration.Reads = this.cbReads.CheckState;
            SaveConfig();
        }

        /// <summary>
        /// Same gating as cbFailedReads_CheckedChanged, applied to FailedModification.
        /// </summary>
        private void cbFailedCreations_CheckedChanged(object sender, EventArgs e)
        {
            if (userHasFullLicense)
                this.MyConfigurator.Configuration.FailedModification = this.cbFailedCreations.CheckState;
            else
                ShowNoFullFeatureMessageBox();
            SaveConfig();
        }

        /// <summary>
        /// Stores CheckState rather than bool, matching UpdateView, which restores CheckState
        /// directly.
        /// </summary>
        private void cbCreations_CheckedChanged(object sender, EventArgs e)
        {
            this.MyConfigurator.Configuration.Modification = this.cbCreations.CheckState;
            SaveConfig();
        }

        /// <summary>
        /// Example: checked stores pmInstantaneous and cleared stores pmContinuous. UpdateView
        /// shows any stored mode other than pmInstantaneous as unchecked.
        /// </summary>
        private void cb_monMode_CheckedChanged(object sender, EventArgs e)
        {
            if (userHasFullLicense)
            {
                if (cb_monMode.Checked)
                    this.MyConfigurator.Configuration.ProcMode = FSCRLib.CTaskInfo.ProcessingMode.pmInstantaneous;
                else
                    this.MyConfigurator.Configuration.ProcMode = FSCRLib.CTaskInfo.ProcessingMode.pmContinuous;
            }
            else
                ShowNoFullFeatureMessageBox();
            
            SaveConfig();
        }

        private void sacl_help_link_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Example: checked stores dsExtended. Cleared stores dsDraft, which UpdateView then shows
        /// as unchecked, so the stored value and the box stay consistent.
        /// </summary>
        private void cb_emailReportDispositionMode_CheckedChanged(object sender, EventArgs e)
        {
            if (cb_emailReportDispositionMode.Checked)
                this.MyConfigurator.Configuration.ReportDisposition = FSCRLib.EmailReportDisposition.dsExtended;
            else
                this.MyConfigurator.Configuration.ReportDisposition = FSCRLib.EmailReportDisposition.dsDraft;
            SaveConfig();
        }
	}
	/// <summary>
	/// The console view that hosts FSUserControl. It supplies the client proxy that the control
	/// reads through myFormView.
	/// </summary>
	public class ProviderFormView : Microsoft.ManagementConsole.FormView
    {
        /// <summary>
        /// Null until OnInitialize runs. It is read only through ClientProxy.
        /// </summary>
        private IChangeReporterProviderClientProxy _myClientProxy;

        /// <summary>
        /// The base call comes first. The client proxy is then taken from the scope node's Tag,
        /// which ClientProxy returns.
        /// </summary>
        protected override void OnInitialize(AsyncStatus status)
        {
            base.OnInitialize(status);
            // Retrieve the object representing the console tree node
            // and get its Tag property which references the corresponding
            // client proxy object.
            _myClientProxy = (IChangeReporterProviderClientProxy)((Node)this.ScopeNode).Tag;
        }

        /// <summary>
        /// LoadConfig runs on every show, so the page is refilled from the proxy's current
        /// configuration each time it appears.
        /// </summary>
        protected override void OnShow()
        {
            ((FSUserControl)this.Control).LoadConfig();
        }

        /// <summary>
        /// Read-only. The control reads configuration from it and writes configuration back to it
        /// through SaveConfig.
        /// </summary>
        public IChangeReporterProviderClientProxy ClientProxy
        {
            get
            {
                return _myClientProxy;
            }
        }
    }
}
