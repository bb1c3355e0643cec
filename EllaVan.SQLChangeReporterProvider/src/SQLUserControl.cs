/*
 * Provides the settings pane for the SQL change reporting provider inside a management console
 * form view. Initialize receives the form view. LoadConfig then either switches the pane to
 * read-only when the provider is unlicensed, or loads the provider configuration XML into two
 * configurators and copies it into the controls. Changes made through the checkboxes, recipient
 * lists and dialogs end in SaveConfig, which serializes _configurator back to the client proxy and
 * calls Update. _internalFlag suppresses those saves while ApplyConfig fills the controls.
 * Initialize must run before LoadConfig or SaveConfig, since both dereference _formView.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.ManagementConsole;
using EllaVan.ChangeReporterProviderInterfaces;
using SQLCRLib.ServerSessions.Version1;
using EllaVan.SQLChangeReporterProvider.Forms;
using System.Diagnostics;
using System.Runtime.InteropServices;
using sessioninterfaces;
using ADCRLib.Providers;

namespace EllaVan.SQLChangeReporterProvider
{
    /// <summary>
    /// Docks to fill its host and keeps the configuration only in its two configurators. All
    /// persistence goes through the form view's client proxy.
    /// </summary>
    public class SQLUserControl : UserControl, IFormViewControl
    {
        /// <summary>
        /// Set by Initialize and null until then, so LoadConfig and SaveConfig throw a
        /// NullReferenceException if called earlier.
        /// </summary>
        private ProviderFormView _formView;
        /// <summary>
        /// The configuration that SaveConfig serializes. The checkbox handlers, the rules dialog
        /// and the notifications dialog all write into its Configuration.
        /// </summary>
        private SQLConfigurator _configurator = new SQLConfigurator();
        /// <summary>
        /// Loaded from the same XML as _configurator. It is used only to feed the DML recipients
        /// control through its MailAddresses, and it is never saved itself.
        /// </summary>
        private SQLConfigurator _dmlProviderConfigurator = new SQLConfigurator();
        /// <summary>
        /// True while ApplyConfig fills the controls, so their change handlers do not write the
        /// configuration back halfway through.
        /// </summary>
        private bool _internalFlag;
        /// <summary>
        /// Opens the DML rules dialog for ShowNotificationsForm.
        /// </summary>
        private MailRecipientsHelper _addHelper = new MailRecipientsHelper();
        private IContainer components;

        public SQLUserControl()
        {
            InitializeComponent();
            Dock = DockStyle.Fill;
        }

        /// <summary>
        /// Initializes the control.
        /// </summary>
        /// <param name="e">Associated form view.</param>
        void IFormViewControl.Initialize(FormView e)
        {
            // The cast throws InvalidCastException if the host passes any FormView other than
            // ProviderFormView.
            _formView = (ProviderFormView)e;
        }

        /// <summary>
        /// Populates UI fields.
        /// </summary>
        public void LoadConfig()
        {
            // When the provider is unlicensed the pane turns read-only and returns before any
            // configuration is loaded.
            bool reg_SQL = LicenseHelperNMC.IsThisProviderLicensed(GetProviderTypeEnum(((EllaVan.ChangeReporterConfigurator.ProviderReference)_formView.ClientProxy).ProviderName));
            if (!reg_SQL)
            {
                SetReadOnlyMode();
                return;
            }

            // Loading the same XML a second time gives the DML recipients control its own
            // configurator, whose MailAddresses ApplyConfig then points at MailDMLAddresses.
            _configurator.Load(_formView.ClientProxy.ProviderConfiguration);
            _dmlProviderConfigurator.Load(_formView.ClientProxy.ProviderConfiguration);

            ApplyConfig();
        }

        /// <summary>
        /// Maps a provider display name to its session provider enum. It looks up the name's
        /// ProviderOrder in the configurator's MetaProviders, then converts that order through
        /// Shared_Methods.
        /// </summary>
        public eSessionProvider GetProviderTypeEnum(string prov_display_name)
        {
            int prov_order = ((EllaVan.ChangeReporterConfigurator.ChangeReporterConfigurator)_formView.ClientProxy.ChangeReporterConfigurator).MetaProviders[prov_display_name].ProviderOrder;
            return Shared_Methods.GetProviderEnumByOrder(prov_order);
        }

        /// <summary>
        /// Hides the notification and DML sections, unchecks and disables the main checkbox, and
        /// shows the licensing notice in their place.
        /// </summary>
        private void SetReadOnlyMode()
        {
            _linkLabelSDMLNotificationRecipients.Hide();
            _labelSDMLNotification.Hide();
            _mailRecipientsControlSDMLNotificationRecipients.Hide();
            _linkLabelDML.Hide();
            _lblDMLNotification.Hide();

            _checkBoxDML.Hide();
            _buttonDML.Hide();

            _mailRecipientsControlDML.Hide();
            _linkLabelDMLNotificationRecipients.Hide();
            _labelBehaviorSeparator.Hide();

            _labelDMLNotificationDescription.Hide();
            _buttonDMLNotifications.Hide();

            _imageSDML.Hide();
            _lblDMLDescription.Hide();
            _imageDML.Hide();

            _labelDML.Hide();
            _labelDMLNotification.Hide();
            _imageDMLNotificaiton.Hide();

            _checkBox.Checked = false;

            _checkBox.Enabled = false;

            bool lic_flag = false;
            // This always queries eSessionProvider.SQL rather than the enum derived from
            // ProviderName. The result only chooses the text and links of the licensing notice.
            LicenseType reg_err = LicenseHelperNMC.IsThisProviderLicensed(eSessionProvider.SQL, ref lic_flag);
            LinkLabel new_link_label = Shared_Methods.GetLinkLabel(reg_err, eSessionProvider.SQL);
            _linkLabelUnregistered.Text = new_link_label.Text;
            // Cleared first so the designer's LinkArea(40, 10) link does not remain next to the
            // copied links.
            _linkLabelUnregistered.Links.Clear();
            // Copies each link object from the generated label so that HandleLinkLabels can match
            // it by its Name.
            foreach (LinkLabel.Link link_el in new_link_label.Links)
            {
                _linkLabelUnregistered.Links.Add(link_el);
            }
            _linkLabelUnregistered.Show();
        }

        /// <summary>
        /// Saves custom user input and saves so it will be available on the next load.
        /// </summary>
        public void SaveConfig()
        {
            // Only COMException is caught and shown in a message box; any other exception
            // propagates to the caller.
            try
            {
                // Skips saving while ApplyConfig is still populating the controls.
                if (!_internalFlag)
                {
                    _formView.ClientProxy.ProviderConfiguration = _configurator.Save();
                    _formView.ClientProxy.Update();
                }
            }
            catch (COMException generalException)
            {
                MessageBox.Show(this, generalException.Message, Resources.SQLCRProviderName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }
        
        /// <summary>
        /// Applyes configuration to controls in UI.
        /// </summary>
        private void ApplyConfig()
        {
            // Must be set before any checkbox is assigned, because their CheckedChanged handlers
            // call SaveConfig.
            _internalFlag = true;

            // Assigned before ApplyEnabledOptions runs, so the enabled states below are computed
            // from the loaded value.
            _checkBox.Checked = _configurator.Configuration.EnableProvider;

            // initialize mail recipients
            _mailRecipientsControlSDMLNotificationRecipients.InitializeMailRecipientsProvider(_configurator.Configuration, Resources.SQLCRProviderName);
            // The main list saves directly on change, because it is initialized with
            // _configurator.Configuration itself.
            _mailRecipientsControlSDMLNotificationRecipients.MailRecipientsChangedEvent += MailRecipientsChangedHandler;

            // apply mail dml configuration to mail dml recipients box
            ApplyMailDMLConfiguration();
            // Initialized after ApplyMailDMLConfiguration, so the control starts from the shared
            // MailDMLAddresses list.
            _mailRecipientsControlDML.InitializeMailRecipientsProvider(_dmlProviderConfigurator.Configuration, Resources.SQLCRProviderName);
            _mailRecipientsControlDML.MailRecipientsChangedEvent += MailRecipientsChangedHandler2;

            // Handles XML that has no DMLConfig. It must come before _checkBoxDML is assigned,
            // because that checkbox's handler writes DMLConfig.Enabled.
            if (_configurator.Configuration.DMLConfig == null)
            {
                // A newly created DMLConfig gets the default rule set, and it is written out with
                // the next SaveConfig.
                _configurator.Configuration.DMLConfig = new DMLConfig();
                _configurator.Configuration.DMLConfig.Rules.AddRange(DMLConfig.GetDefaultRules());
            }

            _checkBoxDML.Checked = _configurator.Configuration.DMLConfig.Enabled;

            // CheckedChanged does not fire when a value is unchanged, so the enabled state is
            // applied explicitly here.
            ApplyEnabledOptions();
            // Cleared only at the end. If any step above throws, the flag stays true and later
            // SaveConfig calls write nothing.
            _internalFlag = false;
        }

        private void ApplyMailDMLConfiguration()
        {
            // Passes the DML list by reference. MailRecipientsChangedHandler2 copies it back in
            // case the provider replaced the list.
            _dmlProviderConfigurator.Configuration.MailAddresses = _configurator.Configuration.MailDMLAddresses;
        }

        /// <summary>
        /// Callback funciton for mail recipients initialization.
        /// </summary>
        public void MailRecipientsChangedHandler()
        {
            SaveConfig();
        }

        public void MailRecipientsChangedHandler2()
        {
            // Only _configurator is serialized, so DML recipient edits must be copied into
            // MailDMLAddresses before saving.
            _configurator.Configuration.MailDMLAddresses = _dmlProviderConfigurator.Configuration.MailAddresses;
            SaveConfig();
        }

        /// <summary>
        /// Updates state (Enabled / Disabled) for all controls in behavior pane.
        /// </summary>
        private void ApplyEnabledOptions()
        {
            _linkLabelSDMLNotificationRecipients.Enabled = _checkBox.Checked;
            _labelSDMLNotification.Enabled = _checkBox.Checked;
            _mailRecipientsControlSDMLNotificationRecipients.Enabled = _checkBox.Checked;
            _lblDMLDescription.Enabled = _checkBox.Checked;

            _linkLabelDML.Enabled = _checkBox.Checked;
            _lblDMLNotification.Enabled = _checkBox.Checked;
            _checkBoxDML.Enabled = _checkBox.Checked;
            _labelDML.Enabled = _checkBox.Checked;

            // The DML rule button, DML recipients and DML notification label need both reporting
            // and DML reporting switched on.
            _buttonDML.Enabled = _checkBox.Checked && _checkBoxDML.Checked;
            _mailRecipientsControlDML.Enabled = _checkBox.Checked && _checkBoxDML.Checked;
            _labelDMLNotification.Enabled = _checkBox.Checked && _checkBoxDML.Checked;

            // These notification controls depend only on the main checkbox, not on DML reporting.
            _linkLabelDMLNotificationRecipients.Enabled = _checkBox.Checked;
            _labelBehaviorSeparator.Enabled = _checkBox.Checked;
            _labelDMLNotificationDescription.Enabled = _checkBox.Checked;
            _buttonDMLNotifications.Enabled = _checkBox.Checked;
        }

        private void HandleLinkLabels(object sender, LinkLabelLinkClickedEventArgs eventArgs)
        {
            string linkLicense = "LicenseLink";
            // Only the link named "LicenseLink" opens the licensing page. Those links are copied
            // in SetReadOnlyMode.
            if (eventArgs.Link.Name == linkLicense)
            {
                // Process.Start hands the Resources.LicenseLink value to the shell, which opens it
                // with its default handler.
                Process.Start(Resources.LicenseLink);
            }
        }

        /// <summary>
        /// Shows notification setting window.
        /// </summary>
        private void ShowNotificationsForm(object sender, EventArgs eventArgs)
        {
            // The rules dialog edits DMLConfig directly, and the result is saved whatever the
            // dialog returns.
            _addHelper.ShowNotificationsForm(_configurator.Configuration.DMLConfig);
            SaveConfig();
        }

        /// <summary>
        /// Disposes the designer container when called with disposing true; base.Dispose releases
        /// the child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Builds the pane's controls and wires their handlers. The _checkBox, _checkBoxDML and
        /// Notifications button handlers each update the configuration and then call SaveConfig, so
        /// during ApplyConfig those saves are skipped by _internalFlag.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SQLUserControl));
            this._checkBox = new System.Windows.Forms.CheckBox();
            this._lblSynopsisDescription = new System.Windows.Forms.Label();
            this._labelSDMLDescription = new System.Windows.Forms.Label();
            this._imgSynopsis = new System.Windows.Forms.PictureBox();
            this._imgBehavior = new System.Windows.Forms.PictureBox();
            this._linkLabelUnregistered = new System.Windows.Forms.LinkLabel();
            this._buttonDML = new System.Windows.Forms.Button();
            this._linkLabelDML = new System.Windows.Forms.LinkLabel();
            this._checkBoxDML = new System.Windows.Forms.CheckBox();
            this._linkLabelSDMLNotificationRecipients = new System.Windows.Forms.LinkLabel();
            this._linkLabelDMLNotificationRecipients = new System.Windows.Forms.LinkLabel();
            this._labelBehaviorSeparator = new System.Windows.Forms.Label();
            this._buttonDMLNotifications = new System.Windows.Forms.Button();
            this._labelDMLNotificationDescription = new System.Windows.Forms.Label();
            this._lblDMLDescription = new System.Windows.Forms.Label();
            this._labelDML = new System.Windows.Forms.Label();
            this._labelDMLNotification = new System.Windows.Forms.Label();
            this._mailRecipientsControlDML = new EllaVan.ChangeReporterProviderInterfaces.MailRecipientsUserControl();
            this._mailRecipientsControlSDMLNotificationRecipients = new EllaVan.ChangeReporterProviderInterfaces.MailRecipientsUserControl();
            this._imageSDML = new System.Windows.Forms.PictureBox();
            this._imageDML = new System.Windows.Forms.PictureBox();
            this._imageDMLNotificaiton = new System.Windows.Forms.PictureBox();
            this._labelSDMLNotification = new System.Windows.Forms.Label();
            this._lblDMLNotification = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this._imgSynopsis)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._imgBehavior)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._imageSDML)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._imageDML)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._imageDMLNotificaiton)).BeginInit();
            this.SuspendLayout();
            // 
            // _checkBox
            // 
            this._checkBox.AutoSize = true;
            this._checkBox.Font = new System.Drawing.Font("Segoe UI", 9F);
            this._checkBox.ForeColor = System.Drawing.Color.Black;
            this._checkBox.Location = new System.Drawing.Point(23, 166);
            this._checkBox.Name = "_checkBox";
            this._checkBox.Size = new System.Drawing.Size(212, 19);
            this._checkBox.TabIndex = 5;
            this._checkBox.Text = "Enable reporting on SQL changes";
            this._checkBox.UseVisualStyleBackColor = true;
            this._checkBox.CheckedChanged += new System.EventHandler(delegate(object sender, EventArgs eventArgs)
            {
                this.ApplyEnabledOptions();
                _configurator.Configuration.EnableProvider = _checkBox.Checked;
                this.SaveConfig();
            });
            // 
            // _lblSynopsisDescription
            // 
            this._lblSynopsisDescription.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._lblSynopsisDescription.Font = new System.Drawing.Font("Segoe UI", 9F);
            this._lblSynopsisDescription.ForeColor = System.Drawing.Color.Black;
            this._lblSynopsisDescription.Location = new System.Drawing.Point(79, 136);
            this._lblSynopsisDescription.Name = "_lblSynopsisDescription";
            this._lblSynopsisDescription.Size = new System.Drawing.Size(747, 19);
            this._lblSynopsisDescription.TabIndex = 2;
            this._lblSynopsisDescription.Text = "Select the settings related to the Data Manipulation Language (DML) and notificati" +
                "ons for the events reported via the SQL provider.";
            // 
            // _labelSDMLDescription
            // 
            this._labelSDMLDescription.AutoSize = true;
            this._labelSDMLDescription.Font = new System.Drawing.Font("Segoe UI", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this._labelSDMLDescription.ForeColor = System.Drawing.SystemColors.ControlText;
            this._labelSDMLDescription.Location = new System.Drawing.Point(77, 107);
            this._labelSDMLDescription.Name = "_labelSDMLDescription";
            this._labelSDMLDescription.Size = new System.Drawing.Size(265, 25);
            this._labelSDMLDescription.TabIndex = 1;
            this._labelSDMLDescription.Text = "SQL Reporting Settings";
            // 
            // _imgSynopsis
            // 
            this._imgSynopsis.Image = global::EllaVan.SQLChangeReporterProvider.Resources.sqlBanner;
            this._imgSynopsis.Location = new System.Drawing.Point(0, 0);
            this._imgSynopsis.Name = "_imgSynopsis";
            this._imgSynopsis.Size = new System.Drawing.Size(828, 92);
            this._imgSynopsis.TabIndex = 107;
            this._imgSynopsis.TabStop = false;
            // 
            // _imgBehavior
            // 
            this._imgBehavior.Image = global::EllaVan.SQLChangeReporterProvider.Resources.settingsIcon;
            this._imgBehavior.Location = new System.Drawing.Point(23, 107);
            this._imgBehavior.Name = "_imgBehavior";
            this._imgBehavior.Size = new System.Drawing.Size(48, 48);
            this._imgBehavior.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this._imgBehavior.TabIndex = 112;
            this._imgBehavior.TabStop = false;
            // 
            // _linkLabelUnregistered
            // 
            this._linkLabelUnregistered.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this._linkLabelUnregistered.ForeColor = System.Drawing.Color.Black;
            this._linkLabelUnregistered.LinkArea = new System.Windows.Forms.LinkArea(40, 10);
            this._linkLabelUnregistered.Location = new System.Drawing.Point(20, 188);
            this._linkLabelUnregistered.Margin = new System.Windows.Forms.Padding(0);
            this._linkLabelUnregistered.Name = "_linkLabelUnregistered";
            this._linkLabelUnregistered.Size = new System.Drawing.Size(659, 20);
            this._linkLabelUnregistered.TabIndex = 7;
            this._linkLabelUnregistered.TabStop = true;
            this._linkLabelUnregistered.Text = "Note: This provider is not licensed to be used. Sign up to remove the limitations." +
                "";
            this._linkLabelUnregistered.UseCompatibleTextRendering = true;
            this._linkLabelUnregistered.Visible = false;
            this._linkLabelUnregistered.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.HandleLinkLabels);
            // 
            // _buttonDML
            // 
            this._buttonDML.Enabled = false;
            this._buttonDML.Location = new System.Drawing.Point(713, 533);
            this._buttonDML.Name = "_buttonDML";
            this._buttonDML.Size = new System.Drawing.Size(85, 23);
            this._buttonDML.TabIndex = 45;
            this._buttonDML.Text = "Rules...";
            this._buttonDML.UseVisualStyleBackColor = true;
            this._buttonDML.Click += new System.EventHandler(this.ShowNotificationsForm);
            // 
            // _linkLabelDML
            // 
            this._linkLabelDML.AutoSize = true;
            this._linkLabelDML.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold);
            this._linkLabelDML.LinkArea = new System.Windows.Forms.LinkArea(0, 0);
            this._linkLabelDML.LinkColor = System.Drawing.Color.FromArgb(0, 102, 204);
            this._linkLabelDML.Location = new System.Drawing.Point(71, 456);
            this._linkLabelDML.Name = "_linkLabelDML";
            this._linkLabelDML.Size = new System.Drawing.Size(156, 17);
            this._linkLabelDML.TabIndex = 31;
            this._linkLabelDML.Text = "Data Manipulation Language";
            // 
            // _checkBoxDML
            // 
            this._checkBoxDML.AutoSize = true;
            this._checkBoxDML.Location = new System.Drawing.Point(74, 510);
            this._checkBoxDML.Name = "_checkBoxDML";
            this._checkBoxDML.Size = new System.Drawing.Size(171, 17);
            this._checkBoxDML.TabIndex = 40;
            this._checkBoxDML.Text = "Report SQL DML operations";
            this._checkBoxDML.UseVisualStyleBackColor = true;
            this._checkBoxDML.CheckedChanged += new System.EventHandler(delegate(object sender, EventArgs eventArgs)
            {
                _configurator.Configuration.DMLConfig.Enabled = _checkBoxDML.Checked;
                _buttonDML.Enabled = _checkBoxDML.Checked;
                _mailRecipientsControlDML.Enabled = _checkBoxDML.Checked;
                _labelDMLNotification.Enabled = _checkBoxDML.Checked;
                this.SaveConfig();
            });
            // 
            // _linkLabelSDMLNotificationRecipients
            // 
            this._linkLabelSDMLNotificationRecipients.AutoSize = true;
            this._linkLabelSDMLNotificationRecipients.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this._linkLabelSDMLNotificationRecipients.LinkArea = new System.Windows.Forms.LinkArea(0, 0);
            this._linkLabelSDMLNotificationRecipients.LinkColor = System.Drawing.Color.FromArgb(0, 102, 204);
            this._linkLabelSDMLNotificationRecipients.Location = new System.Drawing.Point(71, 214);
            this._linkLabelSDMLNotificationRecipients.Name = "_linkLabelSDMLNotificationRecipients";
            this._linkLabelSDMLNotificationRecipients.Size = new System.Drawing.Size(202, 17);
            this._linkLabelSDMLNotificationRecipients.TabIndex = 11;
            this._linkLabelSDMLNotificationRecipients.Text = "Data Manipulation Auditing Reports";
            // 
            // _linkLabelDMLNotificationRecipients
            // 
            this._linkLabelDMLNotificationRecipients.AutoSize = true;
            this._linkLabelDMLNotificationRecipients.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold);
            this._linkLabelDMLNotificationRecipients.LinkArea = new System.Windows.Forms.LinkArea(0, 0);
            this._linkLabelDMLNotificationRecipients.LinkColor = System.Drawing.Color.FromArgb(0, 102, 204);
            this._linkLabelDMLNotificationRecipients.Location = new System.Drawing.Point(71, 750);
            this._linkLabelDMLNotificationRecipients.Name = "_linkLabelDMLNotificationRecipients";
            this._linkLabelDMLNotificationRecipients.Size = new System.Drawing.Size(164, 17);
            this._linkLabelDMLNotificationRecipients.TabIndex = 70;
            this._linkLabelDMLNotificationRecipients.Text = "DML Notification Recipients";
            // 
            // _labelBehaviorSeparator
            // 
            this._labelBehaviorSeparator.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._labelBehaviorSeparator.Location = new System.Drawing.Point(20, 732);
            this._labelBehaviorSeparator.Name = "_labelBehaviorSeparator";
            this._labelBehaviorSeparator.Size = new System.Drawing.Size(800, 2);
            this._labelBehaviorSeparator.TabIndex = 60;
            this._labelBehaviorSeparator.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // _buttonDMLNotifications
            // 
            this._buttonDMLNotifications.Location = new System.Drawing.Point(713, 772);
            this._buttonDMLNotifications.Name = "_buttonDMLNotifications";
            this._buttonDMLNotifications.Size = new System.Drawing.Size(85, 23);
            this._buttonDMLNotifications.TabIndex = 76;
            this._buttonDMLNotifications.Text = "Notifications...";
            this._buttonDMLNotifications.UseVisualStyleBackColor = true;
            this._buttonDMLNotifications.Click += new System.EventHandler(delegate(object sender, EventArgs eventArgs)
            {
                new AdvancedDialog(_configurator.Configuration.AdvancedConfig).ShowDialog();
                SaveConfig();
            });
            // 
            // _labelDMLNotificationDescription
            // 
            this._labelDMLNotificationDescription.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this._labelDMLNotificationDescription.ForeColor = System.Drawing.Color.Black;
            this._labelDMLNotificationDescription.Location = new System.Drawing.Point(71, 776);
            this._labelDMLNotificationDescription.Name = "_labelDMLNotificationDescription";
            this._labelDMLNotificationDescription.Size = new System.Drawing.Size(541, 18);
            this._labelDMLNotificationDescription.TabIndex = 75;
            this._labelDMLNotificationDescription.Text = "Configure Data Manipulation Language (DML) notification settings";
            // 
            // _lblDMLDescription
            // 
            this._lblDMLDescription.AutoSize = true;
            this._lblDMLDescription.Location = new System.Drawing.Point(71, 241);
            this._lblDMLDescription.Name = "_lblDMLDescription";
            this._lblDMLDescription.Size = new System.Drawing.Size(377, 13);
            this._lblDMLDescription.TabIndex = 12;
            this._lblDMLDescription.Text = "To notify someone when new auditing report is ready, add email address(es) here.";
            // 
            // _labelDML
            // 
            this._labelDML.AutoSize = true;
            this._labelDML.Location = new System.Drawing.Point(71, 483);
            this._labelDML.Name = "_labelDML";
            this._labelDML.Size = new System.Drawing.Size(229, 13);
            this._labelDML.TabIndex = 32;
            this._labelDML.Text = "Configure Data Manipulation Language (DML) settings.\r\n";
            // 
            // _labelDMLNotification
            // 
            this._labelDMLNotification.AutoSize = true;
            this._labelDMLNotification.Location = new System.Drawing.Point(91, 537);
            this._labelDMLNotification.Name = "_labelDMLNotification";
            this._labelDMLNotification.Size = new System.Drawing.Size(163, 13);
            this._labelDMLNotification.TabIndex = 41;
            this._labelDMLNotification.Text = "To configure advanced settings";
            // 
            // _mailRecipientsControlDML
            // 
            this._mailRecipientsControlDML.BackColor = System.Drawing.Color.White;
            this._mailRecipientsControlDML.Enabled = false;
            this._mailRecipientsControlDML.Location = new System.Drawing.Point(90, 553);
            this._mailRecipientsControlDML.Name = "_mailRecipientsControlDML";
            this._mailRecipientsControlDML.Size = new System.Drawing.Size(714, 173);
            this._mailRecipientsControlDML.TabIndex = 50;
            // 
            // _mailRecipientsControlSDMLNotificationRecipients
            // 
            this._mailRecipientsControlSDMLNotificationRecipients.BackColor = System.Drawing.Color.White;
            this._mailRecipientsControlSDMLNotificationRecipients.Location = new System.Drawing.Point(71, 257);
            this._mailRecipientsControlSDMLNotificationRecipients.Name = "_mailRecipientsControlSDMLNotificationRecipients";
            this._mailRecipientsControlSDMLNotificationRecipients.Size = new System.Drawing.Size(733, 173);
            this._mailRecipientsControlSDMLNotificationRecipients.TabIndex = 20;
            // 
            // _imageSDML
            // 
            this._imageSDML.Image = Images.sqlReportsIcon;
            this._imageSDML.Location = new System.Drawing.Point(23, 211);
            this._imageSDML.Name = "_imageSDML";
            this._imageSDML.Size = new System.Drawing.Size(32, 32);
            this._imageSDML.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this._imageSDML.TabIndex = 118;
            this._imageSDML.TabStop = false;
            // 
            // _imageDML
            // 
            this._imageDML.Image = Images.dmlIcon;
            this._imageDML.Location = new System.Drawing.Point(23, 453);
            this._imageDML.Name = "_imageDML";
            this._imageDML.Size = new System.Drawing.Size(32, 32);
            this._imageDML.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this._imageDML.TabIndex = 119;
            this._imageDML.TabStop = false;
            // 
            // _imageDMLNotificaiton
            // 
            this._imageDMLNotificaiton.Image = Images.dmlNotificationsIcon;
            this._imageDMLNotificaiton.Location = new System.Drawing.Point(23, 746);
            this._imageDMLNotificaiton.Name = "_imageDMLNotificaiton";
            this._imageDMLNotificaiton.Size = new System.Drawing.Size(32, 32);
            this._imageDMLNotificaiton.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this._imageDMLNotificaiton.TabIndex = 120;
            this._imageDMLNotificaiton.TabStop = false;
            // 
            // _labelSDMLNotification
            // 
            this._labelSDMLNotification.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._labelSDMLNotification.Location = new System.Drawing.Point(23, 196);
            this._labelSDMLNotification.Name = "_labelSDMLNotification";
            this._labelSDMLNotification.Size = new System.Drawing.Size(800, 2);
            this._labelSDMLNotification.TabIndex = 10;
            this._labelSDMLNotification.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // _lblDMLNotification
            // 
            this._lblDMLNotification.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._lblDMLNotification.ForeColor = System.Drawing.SystemColors.AppWorkspace;
            this._lblDMLNotification.Location = new System.Drawing.Point(20, 438);
            this._lblDMLNotification.Name = "_lblDMLNotification";
            this._lblDMLNotification.Size = new System.Drawing.Size(800, 2);
            this._lblDMLNotification.TabIndex = 30;
            this._lblDMLNotification.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // SQLUserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this._buttonDML);
            this.Controls.Add(this._imageDMLNotificaiton);
            this.Controls.Add(this._imageDML);
            this.Controls.Add(this._imageSDML);
            this.Controls.Add(this._labelDMLNotification);
            this.Controls.Add(this._labelDML);
            this.Controls.Add(this._lblDMLDescription);
            this.Controls.Add(this._labelDMLNotificationDescription);
            this.Controls.Add(this._buttonDMLNotifications);
            this.Controls.Add(this._linkLabelDMLNotificationRecipients);
            this.Controls.Add(this._labelBehaviorSeparator);
            this.Controls.Add(this._linkLabelSDMLNotificationRecipients);
            this.Controls.Add(this._labelSDMLNotification);
            this.Controls.Add(this._checkBoxDML);
            this.Controls.Add(this._mailRecipientsControlDML);
            this.Controls.Add(this._linkLabelDML);
            this.Controls.Add(this._lblDMLNotification);
            this.Controls.Add(this._linkLabelUnregistered);
            this.Controls.Add(this._mailRecipientsControlSDMLNotificationRecipients);
            this.Controls.Add(this._imgBehavior);
            this.Controls.Add(this._checkBox);
            this.Controls.Add(this._lblSynopsisDescription);
            this.Controls.Add(this._labelSDMLDescription);
            this.Controls.Add(this._imgSynopsis);
            this.Name = "SQLUserControl";
            this.Size = new System.Drawing.Size(828, 816);
            ((System.ComponentModel.ISupportInitialize)(this._imgSynopsis)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._imgBehavior)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._imageSDML)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._imageDML)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._imageDMLNotificaiton)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        /// <summary>
        /// Designer-created controls. SetReadOnlyMode hides most of them, and ApplyEnabledOptions
        /// enables or disables them from the two checkboxes.
        /// </summary>
        private CheckBox _checkBox;
        private Label _lblSynopsisDescription;
        private Label _labelSDMLDescription;
        private PictureBox _imgSynopsis;
        private PictureBox _imgBehavior;
        private LinkLabel _linkLabelUnregistered;
        private Button _buttonDML;
        private LinkLabel _linkLabelDML;
        private CheckBox _checkBoxDML;
        private LinkLabel _linkLabelSDMLNotificationRecipients;
        private LinkLabel _linkLabelDMLNotificationRecipients;
        private Label _labelBehaviorSeparator;
        private Button _buttonDMLNotifications;
        private Label _labelDMLNotificationDescription;
        private Label _lblDMLDescription;
        private Label _labelDML;
        private Label _labelDMLNotification;
        private MailRecipientsUserControl _mailRecipientsControlDML;
        private MailRecipientsUserControl _mailRecipientsControlSDMLNotificationRecipients;
        private PictureBox _imageSDML;
        private PictureBox _imageDML;
        private PictureBox _imageDMLNotificaiton;
        private Label _labelSDMLNotification;
        private Label _lblDMLNotification;
    }
}
