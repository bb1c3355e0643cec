/*
 * Edits a password-expiration notification configuration for one managed directory object and
 * writes it back through a provider proxy. On Load, the configuration is read into the shared
 * m_PENConfigurator, and UpdateControlValues copies it into the controls. UpdateControlValues also
 * fixes the OU list, starts a background lookup of a group SID, creates the template files and
 * saves. After that, each control handler changes one field of m_PENConfigurator.Configuration and
 * calls StoreConfigurationToProvider, so the proxy holds the latest edits. Template editing and
 * the OU and group filters are gated on m_bIsFullVersion, and DisableRegAdvOptions locks those
 * controls once the gate is hit.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using EllaVan.ChangeReporterConfigurator;
using EllaVan.ChangeReporterProviderInterfaces;
using EllaVan.PENProvider.PENConfiguration;
using EllaVanLib;
using EllaVanLib.WizardFramework;
using PENLib;
using ProviderReference=EllaVan.ChangeReporterConfigurator.ProviderReference;

#endregion

namespace EllaVan.PENProvider.Forms
{
    /// <summary>
    /// Wizard page whose controls mirror m_PENConfigurator.Configuration; each edit is written
    /// through m_proxy right away rather than when the page is left.
    /// </summary>
    public class ProviderWizardPage : WizardPage
    {
        private Button butInspect;
        private TextBox textBoxNotifyAdmins;
        private TextBox textBoxNotUnlck;
        private TextBox textBoxNotRetrn;
        private TextBox textBoxNotPwd;
        private TextBox textBoxNotUser;
        private Label labelNotifyAdmins;
        private Label labelNotifyUser;
        private Button btnAdmTempBrowse;
        private Label label13;
        private Label label12;
        private Button btnNotUnlckBrowse;
        private Label label8;
        private Label label7;
        private Button btnNotRtrnBrowse;
        private RadioButton radioBtnPassList;
        private Label label6;
        private RadioButton radioBtnSpecif;
        private Button btnSpecBrowse;
        private Button buttonOU;
        private CheckBox checkBoxOU;
        private Label label5;
        private TextBox textBoxOU;
        private CheckBox checkBoxNotifyUser;
        private CheckBox checkBoxNotifyAdmins;
        private Button btnGroupsList;
        private CheckBox checkBoxGroup;
        private Button btnManagerTemplate;
        private CheckBox checkBoxNotifyManagers;
        /// <summary>
        /// Looks up a group SID off the UI thread. It is started once from UpdateControlValues and
        /// must not already be running, because RunWorkerAsync throws InvalidOperationException
        /// while it is busy.
        /// </summary>
        private BackgroundWorker m_bwRetrieveGroupName;
        private CheckBox checkBoxAccount;
        private TextBox textBoxAccountExpTemplate;
        private Button templateButAccountExp;
        private Label labelAccountExp;
        /// <summary>
        /// Provider proxy that is both the configuration source and its destination. It is also
        /// cast to ProviderReference and IChangeReporterProviderClientProxy2 to reach the managed
        /// object, so it must implement those types.
        /// </summary>
        private readonly IChangeReporterProviderClientProxy m_proxy;
        /// <summary>
        /// Single configuration object that every handler mutates and StoreConfigurationToProvider
        /// serializes.
        /// </summary>
        private readonly PENConfigurator m_PENConfigurator= new PENConfigurator();
        /// <summary>
        /// Computed once in the constructor; every gate in the click and check handlers reads this
        /// cached value.
        /// </summary>
        private readonly bool m_bIsFullVersion;
        /// <summary>
        /// True when the managed object is a domain or OU (see IsObjectLinkedToDomain). In that
        /// case the OU checkbox and button are hidden and the OU filter is forced on.
        /// </summary>
        private bool m_bFilterByOUControlsMigratedToStandardVersion;
        /// <summary>
        /// Guards MoveOUControlsUp so the group controls are shifted up at most once, even if
        /// UpdateControlValues runs again.
        /// </summary>
        private bool m_bOUControlsMigrated;
        private readonly WizardSheet m_wizardPages;
        /// <summary>
        /// Becomes true when DisableRegAdvOptions runs and is never reset.
        /// </summary>
        private Boolean m_bRegAdvOptionsDisabled= false;
        private IContainer components;

        public ProviderWizardPage(WizardSheet wizard, IChangeReporterProviderClientProxy clientProxy)
            : base(wizard)
        {
            m_wizardPages = wizard;
            m_proxy = clientProxy;
            Headline = DialogResources.GetDialogText02();
            // Evaluated before InitializeComponent and stored, so later gates do not query it
            // again.
            m_bIsFullVersion = EllaVanLib.AD_Utils.IsFullVersion(ResourceStrings.GetProductName());
            InitializeComponent();
            // These subscriptions must follow InitializeComponent, because that is where
            // m_bwRetrieveGroupName is created; before it the field is null.
            m_bwRetrieveGroupName.DoWork += m_bwRetrieveGroupName_DoWork;
            m_bwRetrieveGroupName.RunWorkerCompleted += m_bwRetrieveGroupName_RunWorkerCompleted;

            PENLib.Program.IsConsoleRun = true;
        }

        /// <summary>
        /// Delimiter used both to join checked mail addresses for textBoxOU and to split that box
        /// back into addresses, e.g. "a@x;b@y".
        /// </summary>
        public static string SEPARATOR = ";";
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Web Form Designer generated code

        /// <summary>
        /// Most controls start disabled, and EnableDisableControls later turns on only the groups
        /// whose checkbox or radio is set. The day boxes commit on LostFocus rather than on every
        /// keystroke, so a value is saved only when focus leaves the box.
        /// </summary>
        private void InitializeComponent()
        {
            this.butInspect = new System.Windows.Forms.Button();
            this.textBoxNotifyAdmins = new System.Windows.Forms.TextBox();
            this.textBoxNotUnlck = new System.Windows.Forms.TextBox();
            this.textBoxNotRetrn = new System.Windows.Forms.TextBox();
            this.textBoxNotPwd = new System.Windows.Forms.TextBox();
            this.textBoxNotUser = new System.Windows.Forms.TextBox();
            this.labelNotifyAdmins = new System.Windows.Forms.Label();
            this.labelNotifyUser = new System.Windows.Forms.Label();
            this.btnAdmTempBrowse = new System.Windows.Forms.Button();
            this.label13 = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.btnNotUnlckBrowse = new System.Windows.Forms.Button();
            this.label8 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.btnNotRtrnBrowse = new System.Windows.Forms.Button();
            this.radioBtnPassList = new System.Windows.Forms.RadioButton();
            this.label6 = new System.Windows.Forms.Label();
            this.radioBtnSpecif = new System.Windows.Forms.RadioButton();
            this.btnSpecBrowse = new System.Windows.Forms.Button();
            this.buttonOU = new System.Windows.Forms.Button();
            this.checkBoxOU = new System.Windows.Forms.CheckBox();
            this.label5 = new System.Windows.Forms.Label();
            this.textBoxOU = new System.Windows.Forms.TextBox();
            this.checkBoxNotifyUser = new System.Windows.Forms.CheckBox();
            this.checkBoxNotifyAdmins = new System.Windows.Forms.CheckBox();
            this.btnGroupsList = new System.Windows.Forms.Button();
            this.checkBoxGroup = new System.Windows.Forms.CheckBox();
            this.btnManagerTemplate = new System.Windows.Forms.Button();
            this.checkBoxNotifyManagers = new System.Windows.Forms.CheckBox();
            this.m_bwRetrieveGroupName = new System.ComponentModel.BackgroundWorker();
            this.checkBoxAccount = new System.Windows.Forms.CheckBox();
            this.textBoxAccountExpTemplate = new System.Windows.Forms.TextBox();
            this.templateButAccountExp = new System.Windows.Forms.Button();
            this.labelAccountExp = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // butInspect
            // 
            this.butInspect.Location = new System.Drawing.Point(412, 11);
            this.butInspect.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.butInspect.Name = "butInspect";
            this.butInspect.Size = new System.Drawing.Size(75, 23);
            this.butInspect.TabIndex = 3;
            this.butInspect.Text = StringDecoder.DecodeString(-2137957145);
            this.butInspect.UseVisualStyleBackColor = true;
            this.butInspect.Click += new System.EventHandler(this.InspectClick);
            // 
            // textBoxNotifyAdmins
            // 
            this.textBoxNotifyAdmins.Enabled = false;
            this.textBoxNotifyAdmins.Location = new System.Drawing.Point(304, 196);
            this.textBoxNotifyAdmins.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.textBoxNotifyAdmins.Name = "textBoxNotifyAdmins";
            this.textBoxNotifyAdmins.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.textBoxNotifyAdmins.Size = new System.Drawing.Size(38, 20);
            this.textBoxNotifyAdmins.TabIndex = 23;
            this.textBoxNotifyAdmins.Text = "10";
            this.textBoxNotifyAdmins.LostFocus += new System.EventHandler(this.notifyAdminsChanged);
            // 
            // textBoxNotUnlck
            // 
            this.textBoxNotUnlck.Enabled = false;
            this.textBoxNotUnlck.Location = new System.Drawing.Point(304, 167);
            this.textBoxNotUnlck.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.textBoxNotUnlck.Name = "textBoxNotUnlck";
            this.textBoxNotUnlck.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.textBoxNotUnlck.Size = new System.Drawing.Size(38, 20);
            this.textBoxNotUnlck.TabIndex = 19;
            this.textBoxNotUnlck.Text = "75";
            this.textBoxNotUnlck.LostFocus += new System.EventHandler(this.unlockedNotifyChanged);
            // 
            // textBoxNotRetrn
            // 
            this.textBoxNotRetrn.Enabled = false;
            this.textBoxNotRetrn.Location = new System.Drawing.Point(304, 138);
            this.textBoxNotRetrn.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.textBoxNotRetrn.Name = "textBoxNotRetrn";
            this.textBoxNotRetrn.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.textBoxNotRetrn.Size = new System.Drawing.Size(38, 20);
            this.textBoxNotRetrn.TabIndex = 15;
            this.textBoxNotRetrn.Text = "90";
            this.textBoxNotRetrn.LostFocus += new System.EventHandler(this.returturnNotifyChanged);
            // 
            // textBoxNotPwd
            // 
            this.textBoxNotPwd.Enabled = false;
            this.textBoxNotPwd.Location = new System.Drawing.Point(304, 61);
            this.textBoxNotPwd.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.textBoxNotPwd.Name = "textBoxNotPwd";
            this.textBoxNotPwd.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.textBoxNotPwd.Size = new System.Drawing.Size(38, 20);
            this.textBoxNotPwd.TabIndex = 7;
            this.textBoxNotPwd.LostFocus += new System.EventHandler(this.pwdChangedNotifyChanged);
            // 
            // textBoxNotUser
            // 
            this.textBoxNotUser.Enabled = false;
            this.textBoxNotUser.Location = new System.Drawing.Point(304, 108);
            this.textBoxNotUser.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.textBoxNotUser.Name = "textBoxNotUser";
            this.textBoxNotUser.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.textBoxNotUser.Size = new System.Drawing.Size(38, 20);
            this.textBoxNotUser.TabIndex = 11;
            this.textBoxNotUser.Text = "90";
            this.textBoxNotUser.LostFocus += new System.EventHandler(this.userNotifyChanged);
            // 
            // labelNotifyAdmins
            // 
            this.labelNotifyAdmins.AutoSize = true;
            this.labelNotifyAdmins.Enabled = false;
            this.labelNotifyAdmins.Location = new System.Drawing.Point(28, 64);
            this.labelNotifyAdmins.Name = "labelNotifyAdmins";
            this.labelNotifyAdmins.Size = new System.Drawing.Size(242, 13);
            this.labelNotifyAdmins.TabIndex = 6;
            this.labelNotifyAdmins.Text = "User should be notified 10 days before it expires";
            // 
            // labelNotifyUser
            // 
            this.labelNotifyUser.AutoSize = true;
            this.labelNotifyUser.Enabled = false;
            this.labelNotifyUser.Location = new System.Drawing.Point(345, 64);
            this.labelNotifyUser.Name = "labelNotifyUser";
            this.labelNotifyUser.Size = new System.Drawing.Size(62, 13);
            this.labelNotifyUser.TabIndex = 8;
            this.labelNotifyUser.Text = "days";
            // 
            // btnAdmTempBrowse
            // 
            this.btnAdmTempBrowse.Enabled = false;
            this.btnAdmTempBrowse.Location = new System.Drawing.Point(412, 191);
            this.btnAdmTempBrowse.Name = "btnAdmTempBrowse";
            this.btnAdmTempBrowse.Size = new System.Drawing.Size(75, 23);
            this.btnAdmTempBrowse.TabIndex = 25;
            this.btnAdmTempBrowse.Text = "Edit";
            this.btnAdmTempBrowse.UseVisualStyleBackColor = true;
            this.btnAdmTempBrowse.Click += new System.EventHandler(this.btnAdmTempBrowse_Click);
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Enabled = false;
            this.label13.Location = new System.Drawing.Point(345, 196);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(29, 13);
            this.label13.TabIndex = 24;
            this.label13.Text = "days";
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Enabled = false;
            this.label12.Location = new System.Drawing.Point(40, 196);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(199, 13);
            this.label12.TabIndex = 22;
            this.label12.Text = "Administrators should be notified 10 days before password expires";
            // 
            // btnNotUnlckBrowse
            // 
            this.btnNotUnlckBrowse.Enabled = false;
            this.btnNotUnlckBrowse.Location = new System.Drawing.Point(412, 162);
            this.btnNotUnlckBrowse.Name = "btnNotUnlckBrowse";
            this.btnNotUnlckBrowse.Size = new System.Drawing.Size(75, 23);
            this.btnNotUnlckBrowse.TabIndex = 21;
            this.btnNotUnlckBrowse.Text = "Edit";
            this.btnNotUnlckBrowse.UseVisualStyleBackColor = true;
            this.btnNotUnlckBrowse.Click += new System.EventHandler(this.btnNotUnlckBrowse_Click);
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Enabled = false;
            this.label8.Location = new System.Drawing.Point(345, 167);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(29, 13);
            this.label8.TabIndex = 20;
            this.label8.Text = "days";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Enabled = false;
            this.label7.Location = new System.Drawing.Point(40, 167);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(216, 13);
            this.label7.TabIndex = 18;
            this.label7.Text = "Users should be notified 10 days before password expires";
            // 
            // btnNotRtrnBrowse
            // 
            this.btnNotRtrnBrowse.Enabled = false;
            this.btnNotRtrnBrowse.Location = new System.Drawing.Point(412, 133);
            this.btnNotRtrnBrowse.Name = "btnNotRtrnBrowse";
            this.btnNotRtrnBrowse.Size = new System.Drawing.Size(75, 23);
            this.btnNotRtrnBrowse.TabIndex = 17;
            this.btnNotRtrnBrowse.Text = "Edit";
            this.btnNotRtrnBrowse.UseVisualStyleBackColor = true;
            this.btnNotRtrnBrowse.Click += new System.EventHandler(this.btnNotRtrnBrowse_Click);
            // 
            // radioBtnPassList
            // 
            this.radioBtnPassList.AutoSize = true;
            this.radioBtnPassList.Enabled = false;
            this.radioBtnPassList.Location = new System.Drawing.Point(24, 136);
            this.radioBtnPassList.Name = "radioBtnPassList";
            this.radioBtnPassList.Size = new System.Drawing.Size(216, 17);
            this.radioBtnPassList.TabIndex = 14;
            this.radioBtnPassList.Text = "Use expired password list from \"Notification Parameters\"";
            this.radioBtnPassList.UseVisualStyleBackColor = true;
            this.radioBtnPassList.CheckedChanged += new System.EventHandler(this.showHidePassListCntrls);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Enabled = false;
            this.label6.Location = new System.Drawing.Point(345, 138);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(29, 13);
            this.label6.TabIndex = 16;
            this.label6.Text = "days";
            // 
            // radioBtnSpecif
            // 
            this.radioBtnSpecif.AutoSize = true;
            this.radioBtnSpecif.Checked = true;
            this.radioBtnSpecif.Enabled = false;
            this.radioBtnSpecif.Location = new System.Drawing.Point(24, 106);
            this.radioBtnSpecif.Name = "radioBtnSpecif";
            this.radioBtnSpecif.Size = new System.Drawing.Size(201, 17);
            this.radioBtnSpecif.TabIndex = 10;
            this.radioBtnSpecif.TabStop = true;
            this.radioBtnSpecif.Text = "Use the same number of days for all users";
            this.radioBtnSpecif.UseVisualStyleBackColor = true;
            this.radioBtnSpecif.CheckedChanged += new System.EventHandler(this.showHideSpecifCntrls);
            // 
            // btnSpecBrowse
            // 
            this.btnSpecBrowse.Enabled = false;
            this.btnSpecBrowse.Location = new System.Drawing.Point(412, 103);
            this.btnSpecBrowse.Name = "btnSpecBrowse";
            this.btnSpecBrowse.Size = new System.Drawing.Size(75, 23);
            this.btnSpecBrowse.TabIndex = 13;
            this.btnSpecBrowse.Text = "Edit";
            this.btnSpecBrowse.UseVisualStyleBackColor = true;
            this.btnSpecBrowse.Click += new System.EventHandler(this.btnSpecBrowse_Click);
            // 
            // buttonOU
            // 
            this.buttonOU.Enabled = false;
            this.buttonOU.Location = new System.Drawing.Point(386, 246);
            this.buttonOU.Name = "buttonOU";
            this.buttonOU.Size = new System.Drawing.Size(102, 23);
            this.buttonOU.TabIndex = 27;
            this.buttonOU.Text = "Edit OU List";
            this.buttonOU.UseVisualStyleBackColor = true;
            this.buttonOU.Click += new System.EventHandler(this.buttonOU_Click);
            // 
            // checkBoxOU
            // 
            this.checkBoxOU.AutoSize = true;
            this.checkBoxOU.Enabled = true;
            this.checkBoxOU.Location = new System.Drawing.Point(11, 250);
            this.checkBoxOU.Name = "checkBoxOU";
            this.checkBoxOU.Size = new System.Drawing.Size(181, 17);
            this.checkBoxOU.TabIndex = 26;
            this.checkBoxOU.Text = "Notify users from specified OUs:";
            this.checkBoxOU.UseVisualStyleBackColor = true;
            this.checkBoxOU.CheckedChanged += new System.EventHandler(this.checkBoxOU_CheckedChanged);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Enabled = false;
            this.label5.Location = new System.Drawing.Point(345, 111);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(62, 13);
            this.label5.TabIndex = 12;
            this.label5.Text = "days";
            // 
            // textBoxOU
            // 
            this.textBoxOU.Enabled = false;
            this.textBoxOU.Location = new System.Drawing.Point(185, 13);
            this.textBoxOU.Name = "textBoxOU";
            this.textBoxOU.Size = new System.Drawing.Size(223, 20);
            this.textBoxOU.TabIndex = 2;
            this.textBoxOU.LostFocus += new System.EventHandler(this.textBoxOU_LostFocus);
            // 
            // checkBoxNotifyUser
            // 
            this.checkBoxNotifyUser.AutoSize = true;
            this.checkBoxNotifyUser.Enabled = true;
            this.checkBoxNotifyUser.Location = new System.Drawing.Point(11, 83);
            this.checkBoxNotifyUser.Name = "checkBoxNotifyUser";
            this.checkBoxNotifyUser.Size = new System.Drawing.Size(84, 17);
            this.checkBoxNotifyUser.TabIndex = 9;
            this.checkBoxNotifyUser.Text = "Send e-mail notifications to user";
            this.checkBoxNotifyUser.UseVisualStyleBackColor = true;
            this.checkBoxNotifyUser.CheckedChanged += new System.EventHandler(this.checkBoxNotifyUser_CheckedChanged);
            // 
            // checkBoxNotifyAdmins
            // 
            this.checkBoxNotifyAdmins.AutoSize = true;
            this.checkBoxNotifyAdmins.BackColor = System.Drawing.SystemColors.Control;
            this.checkBoxNotifyAdmins.Enabled = true;
            this.checkBoxNotifyAdmins.ForeColor = System.Drawing.Color.Black;
            this.checkBoxNotifyAdmins.Location = new System.Drawing.Point(11, 15);
            this.checkBoxNotifyAdmins.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.checkBoxNotifyAdmins.Name = "checkBoxNotifyAdmins";
            this.checkBoxNotifyAdmins.Size = new System.Drawing.Size(163, 17);
            this.checkBoxNotifyAdmins.TabIndex = 1;
            this.checkBoxNotifyAdmins.Text = "Send immediate and daily digest notifications to specified e-mail:";
            this.checkBoxNotifyAdmins.UseVisualStyleBackColor = false;
            this.checkBoxNotifyAdmins.CheckedChanged += new System.EventHandler(this.checkBoxNotifyAdmins_CheckedChanged);
            // 
            // btnGroupsList
            // 
            this.btnGroupsList.Enabled = false;
            this.btnGroupsList.Location = new System.Drawing.Point(386, 275);
            this.btnGroupsList.Name = "btnGroupsList";
            this.btnGroupsList.Size = new System.Drawing.Size(102, 23);
            this.btnGroupsList.TabIndex = 29;
            this.btnGroupsList.Text = "Edit Groups List";
            this.btnGroupsList.UseVisualStyleBackColor = true;
            this.btnGroupsList.Click += new System.EventHandler(this.btnGroupsList_Click);
            // 
            // checkBoxGroup
            // 
            this.checkBoxGroup.AutoSize = true;
            this.checkBoxGroup.Enabled = false;
            this.checkBoxGroup.Location = new System.Drawing.Point(11, 279);
            this.checkBoxGroup.Name = "checkBoxGroup";
            this.checkBoxGroup.Size = new System.Drawing.Size(123, 17);
            this.checkBoxGroup.TabIndex = 28;
            this.checkBoxGroup.Text = "Notify users from groups in Notification field:";
            this.checkBoxGroup.UseVisualStyleBackColor = true;
            this.checkBoxGroup.CheckedChanged += new System.EventHandler(this.checkBoxGroup_CheckedChanged);
            // 
            // btnManagerTemplate
            // 
            this.btnManagerTemplate.Location = new System.Drawing.Point(412, 39);
            this.btnManagerTemplate.Name = "btnManagerTemplate";
            this.btnManagerTemplate.Size = new System.Drawing.Size(75, 22);
            this.btnManagerTemplate.TabIndex = 5;
            this.btnManagerTemplate.Text = StringDecoder.DecodeString(-2137957293);
            this.btnManagerTemplate.UseVisualStyleBackColor = true;
            this.btnManagerTemplate.Click += new System.EventHandler(this.btnManagerTemplate_Click);
            // 
            // checkBoxNotifyManagers
            // 
            this.checkBoxNotifyManagers.AutoSize = true;
            this.checkBoxNotifyManagers.Location = new System.Drawing.Point(11, 43);
            this.checkBoxNotifyManagers.Name = "checkBoxNotifyManagers";
            this.checkBoxNotifyManagers.Size = new System.Drawing.Size(191, 17);
            this.checkBoxNotifyManagers.TabIndex = 4;
            this.checkBoxNotifyManagers.Text = StringDecoder.DecodeString(-2137963708);
            this.checkBoxNotifyManagers.UseVisualStyleBackColor = true;
            this.checkBoxNotifyManagers.CheckedChanged += new System.EventHandler(this.checkBoxNotifyManagers_CheckedChanged);
            // 
            // checkBoxAccount
            // 
            this.checkBoxAccount.AutoSize = true;
            this.checkBoxAccount.Location = new System.Drawing.Point(11, 227);
            this.checkBoxAccount.Name = "checkBoxAccount";
            this.checkBoxAccount.Size = new System.Drawing.Size(294, 17);
            this.checkBoxAccount.TabIndex = 52;
            this.checkBoxAccount.Text = "Notify account owners about account expiration";
            this.checkBoxAccount.UseVisualStyleBackColor = true;
            this.checkBoxAccount.CheckedChanged += new System.EventHandler(this.checkBoxAccount_CheckedChanged);
            // 
            // textBoxAccountExpTemplate
            // 
            this.textBoxAccountExpTemplate.Enabled = false;
            this.textBoxAccountExpTemplate.Location = new System.Drawing.Point(304, 225);
            this.textBoxAccountExpTemplate.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.textBoxAccountExpTemplate.Name = "textBoxAccountExpTemplate";
            this.textBoxAccountExpTemplate.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.textBoxAccountExpTemplate.Size = new System.Drawing.Size(38, 20);
            this.textBoxAccountExpTemplate.TabIndex = 49;
            this.textBoxAccountExpTemplate.Text = "90";
            this.textBoxAccountExpTemplate.LostFocus += new System.EventHandler(this.textBoxAccountExpTemplate_LostFocus);
            // 
            // templateButAccountExp
            // 
            this.templateButAccountExp.Enabled = false;
            this.templateButAccountExp.Location = new System.Drawing.Point(412, 220);
            this.templateButAccountExp.Name = "templateButAccountExp";
            this.templateButAccountExp.Size = new System.Drawing.Size(75, 23);
            this.templateButAccountExp.TabIndex = 51;
            this.templateButAccountExp.Text = "Edit";
            this.templateButAccountExp.UseVisualStyleBackColor = true;
            this.templateButAccountExp.Click += new System.EventHandler(this.accountExpBrowse_Click);
            // 
            // labelAccountExp
            // 
            this.labelAccountExp.AutoSize = true;
            this.labelAccountExp.Enabled = false;
            this.labelAccountExp.Location = new System.Drawing.Point(345, 228);
            this.labelAccountExp.Name = "labelAccountExp";
            this.labelAccountExp.Size = new System.Drawing.Size(62, 13);
            this.labelAccountExp.TabIndex = 50;
            this.labelAccountExp.Text = "days";
            // 
            // ProviderWizardPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.Controls.Add(this.checkBoxAccount);
            this.Controls.Add(this.textBoxAccountExpTemplate);
            this.Controls.Add(this.templateButAccountExp);
            this.Controls.Add(this.labelAccountExp);
            this.Controls.Add(this.checkBoxNotifyManagers);
            this.Controls.Add(this.btnManagerTemplate);
            this.Controls.Add(this.btnGroupsList);
            this.Controls.Add(this.checkBoxGroup);
            this.Controls.Add(this.butInspect);
            this.Controls.Add(this.textBoxNotifyAdmins);
            this.Controls.Add(this.textBoxNotUnlck);
            this.Controls.Add(this.textBoxNotRetrn);
            this.Controls.Add(this.textBoxNotPwd);
            this.Controls.Add(this.textBoxNotUser);
            this.Controls.Add(this.labelNotifyAdmins);
            this.Controls.Add(this.labelNotifyUser);
            this.Controls.Add(this.btnAdmTempBrowse);
            this.Controls.Add(this.label13);
            this.Controls.Add(this.label12);
            this.Controls.Add(this.btnNotUnlckBrowse);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.btnNotRtrnBrowse);
            this.Controls.Add(this.radioBtnPassList);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.radioBtnSpecif);
            this.Controls.Add(this.btnSpecBrowse);
            this.Controls.Add(this.buttonOU);
            this.Controls.Add(this.checkBoxOU);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.textBoxOU);
            this.Controls.Add(this.checkBoxNotifyUser);
            this.Controls.Add(this.checkBoxNotifyAdmins);
            this.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.Name = "ProviderWizardPage";
            this.Size = new System.Drawing.Size(504, 325);
            this.Load += new System.EventHandler(this.ProviderWizardPage_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Raised on the thread that called RunWorkerAsync, which here is the UI thread inside
        /// Load. The group list is replaced by at most one SID: the looked-up one, or nothing if
        /// the lookup failed or returned an empty string.
        /// </summary>
        private void m_bwRetrieveGroupName_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Raised on the thread that started the worker, here the UI thread, so the control and
            // the configuration can be set directly.
            checkBoxGroup.Enabled = true;
            m_PENConfigurator.Configuration.lstGroups.Clear();
            // Error is checked first because reading RunWorkerCompletedEventArgs.Result rethrows
            // when the worker ended with an exception.
            string savedGroupSid = e.Error == null ? e.Result as string : null;
            if (!String.IsNullOrEmpty(savedGroupSid))
                m_PENConfigurator.Configuration.lstGroups.Add(savedGroupSid);
            // Saves here because this runs after UpdateControlValues has already saved, so the
            // group change would otherwise not reach the proxy.
            StoreConfigurationToProvider();
        }

        /// <summary>
        /// Runs on a pool thread, so it touches no controls. The argument is the display name cut
        /// at its first '/', and the result is the SID of that domain's "Domain Users" group.
        /// </summary>
        private void m_bwRetrieveGroupName_DoWork(object sender, DoWorkEventArgs e)
        {
            e.Result = AD_Utils.GetGroupSID(e.Argument as string, "Domain Users");
        }
        #endregion

        public WizardSheet wizard
        {
            get { return m_wizardPages; }
        }
        /// <summary>
        /// Loads the proxy's configuration, then replaces the wildcard list with the single entry
        /// "*PASSWORD*" on every load, whatever was saved. The domain/OU flag is computed before
        /// UpdateControlValues because that method branches on it.
        /// </summary>
        private void LoadConfigurationFromProvider()
        {
            m_PENConfigurator.Load(m_proxy.ProviderConfiguration);
            m_PENConfigurator.Configuration.lstUsersWildcards = new ArrayList();
            m_PENConfigurator.Configuration.lstUsersWildcards.Add(@"*PASSWORD*");
            m_bFilterByOUControlsMigratedToStandardVersion = IsObjectLinkedToDomain();

            UpdateControlValues();
        }

        /// <summary>
        /// The type name is compared after ToLower, so "Domain", "domain" and "OrganizationalUnit"
        /// all match; any other type returns false. The casts throw InvalidCastException if the
        /// proxy or its managed object is another type.
        /// </summary>
        private bool IsObjectLinkedToDomain()
        {
            ProviderReference providerReference = (ProviderReference)m_proxy;
            ManagedObject mo = (ManagedObject)providerReference.ManagedObject;
            if (mo.TypeName.ToLower() == "domain" || mo.TypeName.ToLower() == "organizationalunit") return true;

            return false;
        }

        /// <summary>
        /// Serializes the whole configuration on each call. Only COMException is caught and shown
        /// as a warning; other exceptions from Save or the setter propagate to the calling handler.
        /// </summary>
        private void StoreConfigurationToProvider()
        {
            try
            {
                m_proxy.ProviderConfiguration = m_PENConfigurator.Save();
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                MessageBox.Show(this, ex.Message, DialogResources.GetErrorTitle(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Pushes configuration into controls, then forces the OU list, starts the group lookup,
        /// assigns template paths and saves. Setting Checked on the radios and checkboxes raises
        /// their CheckedChanged handlers, so several saves happen during this method.
        /// </summary>
        private void UpdateControlValues()
        {
            string sMailAddrList = GetMailAddrList();
            // textBoxOU holds the ';'-joined list of checked mail addresses, not OU names.
            textBoxOU.Text = sMailAddrList;
            textBoxNotPwd.Text = m_PENConfigurator.Configuration.DayExpPeriodAdmNotify.ToString();
            radioBtnSpecif.Checked = m_PENConfigurator.Configuration.bSingleUsrExp;
            radioBtnPassList.Checked = !m_PENConfigurator.Configuration.bSingleUsrExp;
            // A four-element array fills four boxes by index: 0 textBoxNotUser, 1 textBoxNotRetrn,
            // 2 textBoxNotUnlck, 3 textBoxNotifyAdmins. Any other length shows only element 0, and
            // the other boxes keep their designer defaults.
            if (m_PENConfigurator.Configuration._nDayExpPeriodNotify.Length == 4)
            {
                textBoxNotUser.Text = m_PENConfigurator.Configuration._nDayExpPeriodNotify[0].ToString();
                textBoxNotRetrn.Text = m_PENConfigurator.Configuration._nDayExpPeriodNotify[1].ToString();
                textBoxNotUnlck.Text = m_PENConfigurator.Configuration._nDayExpPeriodNotify[2].ToString();
                textBoxNotifyAdmins.Text = m_PENConfigurator.Configuration._nDayExpPeriodNotify[3].ToString();
            }
            else
            {
                // Requires a non-empty array; with length zero, indexing element 0 throws
                // IndexOutOfRangeException.
                textBoxNotUser.Text = m_PENConfigurator.Configuration._nDayExpPeriodNotify[0].ToString();
            }
            checkBoxNotifyAdmins.Checked = m_PENConfigurator.Configuration.bNotifyAdmins;
            checkBoxNotifyUser.Checked = m_PENConfigurator.Configuration.bNotifyUser;
            // In the standard version, a saved true value here fires checkBoxOU_CheckedChanged,
            // which unchecks the box, saves false, shows a warning and calls DisableRegAdvOptions.
            // The same happens for checkBoxGroup on the next line.
            checkBoxOU.Checked = m_PENConfigurator.Configuration.bFilterByOU;
            checkBoxGroup.Checked = m_PENConfigurator.Configuration.bFilterByGroup;
            checkBoxNotifyManagers.Checked = m_PENConfigurator.Configuration.bNotifyManagers;

            labelNotifyAdmins.Enabled = true;
            labelNotifyUser.Enabled = true;
            textBoxNotPwd.Enabled = true;
            // EnableDisableControls only switches controls on for set options, so it relies on the
            // designer having left everything else disabled.
            EnableDisableControls();

            ProviderReference prov = (ProviderReference)m_proxy;
            ManagedObject mo = (ManagedObject)prov.ManagedObject;
            string sDisplayName = mo.DisplayName;
            // Keeps the part before the first '/', e.g. "example.local/Sales" becomes
            // "example.local". A slash at index 0 is not cut, because the test is > 0.
            int nSlashIndex = sDisplayName.IndexOf('/');
            if (nSlashIndex > 0)
                sDisplayName = sDisplayName.Remove(nSlashIndex);

            // For a domain or OU object, the OU controls are hidden and the filter is forced to
            // that object's full display name. Otherwise the OU list becomes the domain part plus
            // "/users", e.g. "example.local/users".
            if (m_bFilterByOUControlsMigratedToStandardVersion)
            {
                checkBoxOU.Visible = false;
                buttonOU.Visible = false;
                if (!m_bOUControlsMigrated) MoveOUControlsUp();

                m_PENConfigurator.Configuration.bIsOU = true;
                m_PENConfigurator.Configuration.bFilterByOU = true;

                m_PENConfigurator.Configuration.lstOUs.Clear();
                m_PENConfigurator.Configuration.lstOUs.Add(mo.DisplayName);
            }
            else
            {
                m_PENConfigurator.Configuration.lstOUs.Clear();
                m_PENConfigurator.Configuration.lstOUs.Add(sDisplayName + '/' + "users");
            }
            // The group checkbox stays disabled until m_bwRetrieveGroupName_RunWorkerCompleted
            // re-enables it, so the group list cannot be edited while the lookup is replacing it.
            checkBoxGroup.Enabled = false;
            m_bwRetrieveGroupName.RunWorkerAsync(sDisplayName);

            // Assigns template file paths in the configuration before the final save below, so the
            // saved configuration points at the per-object folder.
            PrepareTemplateFiles();

            checkBoxAccount.Checked = m_PENConfigurator.Configuration.BSingleAccountExp;
            textBoxAccountExpTemplate.Text = m_PENConfigurator.Configuration.nDayAccountExpPeriod.ToString();
            SingleNotification(checkBoxAccount.Checked);

            // Persists the forced OU values, template paths and account settings set above;
            // without this call they would live only in memory until the next handler saves.
            StoreConfigurationToProvider();
        }

        /// <summary>
        /// dy is the gap between the bottoms of the two buttons. With buttonOU at y 246 and
        /// btnGroupsList at y 275, both 23 high, dy is 29, so btnGroupsList moves to 246 and
        /// checkBoxGroup from 279 to 250, filling the hidden OU row.
        /// </summary>
        private void MoveOUControlsUp()
        {
            int dy = btnGroupsList.Bottom - buttonOU.Bottom;

            MoveControlU(btnGroupsList, 0, -dy);
            MoveControlU(checkBoxGroup, 0, -dy);

            m_bOUControlsMigrated = true;
        }

        /// <summary>
        /// Location returns a Point copy, so the new position must be assigned back; changing the
        /// copy would not move the control.
        /// </summary>
        private void MoveControlU(Control controlToMove, int dx, int dy)
        {
            Point point = controlToMove.Location;
            controlToMove.Location = new Point(point.X + dx, point.Y + dy);
        }
        /// <summary>
        /// Derives enabled states from current checkbox and radio values. Manager and account
        /// controls get the exact checked state, but the admin, user, OU and group groups are only
        /// ever turned on here, never off.
        /// </summary>
        private void EnableDisableControls()
        {
            btnManagerTemplate.Enabled = checkBoxNotifyManagers.Checked;
            SingleNotificationAccount(checkBoxAccount.Checked);
            checkBoxAccount.Enabled = true;
            if (checkBoxNotifyAdmins.Checked)
            {
                textBoxOU.Enabled = true;
                butInspect.Enabled = true;
            }
            if (checkBoxNotifyUser.Checked)
            {
                radioBtnPassList.Enabled = true;
                radioBtnSpecif.Enabled = true;

                // Only one set of day boxes is active: the single-value row for radioBtnSpecif, or
                // the three pass-list rows for radioBtnPassList.
                if (radioBtnSpecif.Checked)
                {
                    textBoxNotUser.Enabled = true;
                    label5.Enabled = true;
                    btnSpecBrowse.Enabled = true;
                }
                else if (radioBtnPassList.Checked)
                {
                    textBoxNotRetrn.Enabled = true;
                    label6.Enabled = true;
                    btnNotRtrnBrowse.Enabled = true;
                    label12.Enabled = true;
                    textBoxNotifyAdmins.Enabled = true;
                    label13.Enabled = true;
                    btnAdmTempBrowse.Enabled = true;
                    label8.Enabled = true;
                    textBoxNotUnlck.Enabled = true;
                    label7.Enabled = true;
                    btnNotUnlckBrowse.Enabled = true;
                }
            }
            if (checkBoxOU.Checked)
            {
                buttonOU.Enabled = true;
            }
            if (checkBoxGroup.Checked)
            {
                btnGroupsList.Enabled = true;
            }
        }

        private void DisableAllControls()
        {
            checkBoxNotifyAdmins.Enabled = false;
            textBoxOU.Enabled = false;
            butInspect.Enabled = false;
            checkBoxNotifyUser.Enabled = false;
            radioBtnPassList.Enabled = false;
            radioBtnSpecif.Enabled = false;

            textBoxNotUser.Enabled = false;
            label5.Enabled = false;
            btnSpecBrowse.Enabled = false;
            textBoxNotRetrn.Enabled = false;
            label6.Enabled = false;
            btnNotRtrnBrowse.Enabled = false;
            label12.Enabled = false;
            textBoxNotifyAdmins.Enabled = false;
            label13.Enabled = false;
            btnAdmTempBrowse.Enabled = false;
            label8.Enabled = false;
            textBoxNotUnlck.Enabled = false;
            label7.Enabled = false;
            btnNotUnlckBrowse.Enabled = false;

            checkBoxOU.Enabled = false;
            buttonOU.Enabled = false;
            checkBoxGroup.Enabled = false;
            btnGroupsList.Enabled = false;
            labelNotifyAdmins.Enabled = false;
            labelNotifyUser.Enabled = false;
            textBoxNotPwd.Enabled = false;
            checkBoxNotifyManagers.Enabled = false;
            btnManagerTemplate.Enabled = false;
            checkBoxAccount.Enabled = false;
            SingleNotificationAccount(false);
        }

        /// <summary>
        /// Returns only addresses whose Checked is true, joined with SEPARATOR. For example,
        /// checked "a@x" and "b@y" with unchecked "c@z" give "a@x;b@y"; no checked addresses give
        /// an empty string.
        /// </summary>
        private string GetMailAddrList()
        {
            string sMailAddrList = SEPARATOR;
            List<MailAddress> lst = m_PENConfigurator.Configuration.MailAddresses.FindAll(IsChecked);

            return String.Join(sMailAddrList, lst.ConvertAll<string>(delegate(MailAddress ma) { return ma.Mail; }).ToArray());
        }
        private static bool IsChecked(MailAddress ma)
        {
            return ma.Checked;
        }

        /// <summary>
        /// Builds a per-object folder named after the managed object and creates it if absent. It
        /// then points every template path in the configuration into that folder: one admin, four
        /// user, four SMS, one manager and one account-expiration template. UserReportTemplates and
        /// UserSMSReportTemplates must hold at least four slots.
        /// </summary>
        private void PrepareTemplateFiles()
        {
            IChangeReporterProviderClientProxy2 proxy = (IChangeReporterProviderClientProxy2)m_proxy;
            string objectName = ((ManagedObject)proxy.ManagedObject).Name;
            string folder = HelperFunc.GetPath(StringDecoder.DecodeString(-2137957623));
            folder = Path.Combine(folder, StringDecoder.DecodeString(-2137957514));
            folder = Path.Combine(folder, objectName);
            if (!Directory.Exists(folder))
                Directory.CreateDirectory(folder);

            var config = m_PENConfigurator.Configuration;
            config.AdminReportTemplate = Path.Combine(folder, StringDecoder.DecodeString(-2137957562));

            int[] userTemplateIds = { -2137957722, -2137957754, -2137957658, -2137957690 };
            // User template indices 0..3 are the files opened by btnSpecBrowse, btnNotRtrnBrowse,
            // btnNotUnlckBrowse and btnAdmTempBrowse respectively.
            for (int n = 0; n < userTemplateIds.Length; n++)
                config.UserReportTemplates[n] = Path.Combine(folder, StringDecoder.DecodeString(userTemplateIds[n]));

            // Default text is written only for files that do not exist yet, so templates the user
            // has already edited are kept on later loads.
            CreateTemplateIfMissing(config.AdminReportTemplate, ResourceStrings.GetDefaultTemplateText());
            for (int n = 0; n < userTemplateIds.Length; n++)
                CreateTemplateIfMissing(config.UserReportTemplates[n], ResourceStrings.GetLocalizedText20());

            int[] smsTemplateIds = { -2137957850, -2137957885, -2137957792, -2137957811 };
            for (int n = 0; n < smsTemplateIds.Length; n++)
                config.UserSMSReportTemplates[n] = Path.Combine(folder, StringDecoder.DecodeString(smsTemplateIds[n]));
            for (int n = 0; n < smsTemplateIds.Length; n++)
                CreateTemplateIfMissing(config.UserSMSReportTemplates[n], ResourceStrings.GetLocalizedText12());

            config.ManagerReportTemplate = Path.Combine(folder, StringDecoder.DecodeString(-2137957974));
            CreateTemplateIfMissing(config.ManagerReportTemplate, ResourceStrings.GetLocalizedText05());

            config.AccountExpTemplate = Path.Combine(folder, StringDecoder.DecodeString(-2137958008));
            CreateTemplateIfMissing(config.AccountExpTemplate, ResourceStrings.GetLocalizedText01());
        }

        /// <summary>
        /// Writes text only when no file exists at path; an existing file, even an empty one, is
        /// left untouched.
        /// </summary>
        private static void CreateTemplateIfMissing(string path, string text)
        {
            if (!File.Exists(path))
                File.WriteAllText(path, text);
        }

        #region Event Handlers
        /// <summary>
        /// Public hook that only saves; the caller is expected to have changed
        /// m_PENConfigurator.Configuration already.
        /// </summary>
        public void MailRecipientsChangedHandler()
        {
            StoreConfigurationToProvider();
        }
        /// <summary>
        /// Configuration loading is deferred to Load so the proxy is read when the page is shown
        /// rather than when it is constructed.
        /// </summary>
        private void ProviderWizardPage_Load(object sender, EventArgs e)
        {
            LoadConfigurationFromProvider();
        }

        private void Header_TextChanged(object sender, EventArgs e)
        {
            checkBoxNotifyAdmins.Enabled = true;
            checkBoxNotifyUser.Enabled = true;
            checkBoxOU.Enabled = true;
            checkBoxGroup.Enabled = true;
            labelNotifyUser.Enabled = true;
            labelNotifyAdmins.Enabled = true;
            textBoxNotPwd.Enabled = true;

            EnableDisableControls();

            if (m_bRegAdvOptionsDisabled)
            {
                DisableRegAdvOptions();
            }
        }

        /// <summary>
        /// Rebuilds MailAddresses from the box, marking every entry checked. Any unchecked
        /// addresses stored before are dropped. Empty segments are skipped but spaces are not
        /// trimmed, so "a@x;;  b@y" gives "a@x" and "  b@y".
        /// </summary>
        private void textBoxOU_LostFocus(object sender, EventArgs e)
        {
            string[] mailAddr = textBoxOU.Text.Split(SEPARATOR.ToCharArray(),
                StringSplitOptions.RemoveEmptyEntries);
            List<MailAddress> lst = new List<MailAddress>();
            Array.ForEach(mailAddr, delegate(string s)
            {
                MailAddress ma = new MailAddress();
                ma.Checked = true;
                ma.Mail = s;
                lst.Add(ma);
            });

            m_PENConfigurator.Configuration.MailAddresses = lst;
            StoreConfigurationToProvider();
        }
        /// <summary>
        /// Chained assignment gives the label, Edit button and day box the same enabled state.
        /// </summary>
        private void SingleNotificationAccount(bool bEnable)
        {
            labelAccountExp.Enabled
            = templateButAccountExp.Enabled
            = textBoxAccountExpTemplate.Enabled
            = bEnable;
        }
        private void SingleNotification(bool bEnable)
        {
        }
        /// <summary>
        /// CheckedChanged fires both when the radio is selected and when it is cleared, so this
        /// runs on every switch between the two radios. The "90" fallback only changes the box
        /// text; the configuration picks it up when the box next loses focus.
        /// </summary>
        private void showHideSpecifCntrls(object sender, EventArgs e)
        {
            textBoxNotUser.Enabled = radioBtnSpecif.Checked;
            label5.Enabled = radioBtnSpecif.Checked;
            btnSpecBrowse.Enabled = radioBtnSpecif.Checked;
            m_PENConfigurator.Configuration.bSingleUsrExp = radioBtnSpecif.Checked;
            StoreConfigurationToProvider();
            if (string.IsNullOrEmpty(textBoxNotUser.Text))
            {
                textBoxNotUser.Text = "90";
            }
        }

        /// <summary>
        /// Runs alongside showHideSpecifCntrls on each switch. When the stored array is not four
        /// long, it is rebuilt from the four boxes, which throws FormatException if any box is
        /// non-numeric.
        /// </summary>
        private void showHidePassListCntrls(object sender, EventArgs e)
        {
            textBoxNotRetrn.Enabled = radioBtnPassList.Checked;
            label6.Enabled = radioBtnPassList.Checked;
            btnNotRtrnBrowse.Enabled = radioBtnPassList.Checked;
            label7.Enabled  =  radioBtnPassList.Checked;
            textBoxNotUnlck.Enabled =  radioBtnPassList.Checked;
            label8.Enabled  =  radioBtnPassList.Checked;
            btnNotUnlckBrowse.Enabled  =  radioBtnPassList.Checked;
            label12.Enabled = radioBtnPassList.Checked;
            textBoxNotifyAdmins.Enabled = radioBtnPassList.Checked;
            label13.Enabled =  radioBtnPassList.Checked;
            btnAdmTempBrowse.Enabled = radioBtnPassList.Checked;
            // Ensures indices 1..3 exist before the pass-list LostFocus handlers write to them.
            if (m_PENConfigurator.Configuration._nDayExpPeriodNotify.Length != 4)
            {
                m_PENConfigurator.Configuration._nDayExpPeriodNotify = GetIntArrayFromUI();
            }
            m_PENConfigurator.Configuration.bSingleUsrExp = !radioBtnPassList.Checked;
            StoreConfigurationToProvider();
        }

        /// <summary>
        /// Each day-box handler ignores non-integer text silently. The configuration keeps its
        /// previous value while the box shows the rejected text; a parsed value is stored at its
        /// array index and saved.
        /// </summary>
        private void userNotifyChanged(object sender, EventArgs e)
        {
            int nDays;
            if (!int.TryParse(textBoxNotUser.Text, out nDays))
                return;
            m_PENConfigurator.Configuration._nDayExpPeriodNotify[0] = nDays;
            StoreConfigurationToProvider();
        }
        /// <summary>
        /// Writes index 1. This box is enabled only in pass-list mode, where showHidePassListCntrls
        /// has already made the array four long.
        /// </summary>
        private void returturnNotifyChanged(object sender, EventArgs e)
        {
            int nDays;
            if (!int.TryParse(textBoxNotRetrn.Text, out nDays))
                return;
            m_PENConfigurator.Configuration._nDayExpPeriodNotify[1] = nDays;
            StoreConfigurationToProvider();
        }
        /// <summary>
        /// Unlike the other day boxes, this one writes the scalar DayExpPeriodAdmNotify rather than
        /// an array element.
        /// </summary>
        private void pwdChangedNotifyChanged(object sender, EventArgs e)
        {
            int nDays;
            if (!int.TryParse(textBoxNotPwd.Text, out nDays))
                return;
            m_PENConfigurator.Configuration.DayExpPeriodAdmNotify = nDays;
            StoreConfigurationToProvider();
        }
        private void unlockedNotifyChanged(object sender, EventArgs e)
        {
            int nDays;
            if (!int.TryParse(textBoxNotUnlck.Text, out nDays))
                return;
            m_PENConfigurator.Configuration._nDayExpPeriodNotify[2] = nDays;
            StoreConfigurationToProvider();
        }
        private void notifyAdminsChanged(object sender, EventArgs e)
        {
            int nDays;
            if (!int.TryParse(textBoxNotifyAdmins.Text, out nDays))
                return;
            m_PENConfigurator.Configuration._nDayExpPeriodNotify[3] = nDays;
            StoreConfigurationToProvider();
        }
        private void btnAccount_Click(object sender, EventArgs e)
        {
            var setupDialog = new PenConfigurationForm(m_proxy, m_PENConfigurator, null);
            setupDialog.ShowDialog();
        }
        /// <summary>
        /// Index order matches UpdateControlValues: user, return, unlock, admins. int.Parse throws
        /// FormatException on empty or non-numeric text in any of the four boxes.
        /// </summary>
        private int[] GetIntArrayFromUI()
        {
            int[] arr = new int[4];
            arr[0] = int.Parse(textBoxNotUser.Text);
            arr[1] = int.Parse(textBoxNotRetrn.Text);
            arr[2] = int.Parse(textBoxNotUnlck.Text);
            arr[3] = int.Parse(textBoxNotifyAdmins.Text);
            return arr;
        }
        /// <summary>
        /// All template-edit buttons share one pattern. In the standard version they warn and lock
        /// the advanced controls through DisableRegAdvOptions; otherwise they open the editor on
        /// the template file for that row, with task info built from the current SMTP settings and
        /// day boxes.
        /// </summary>
        private void btnSpecBrowse_Click(object sender, EventArgs e)
        {
            if (!m_bIsFullVersion)
            {
                MessageBox.Show(ResourceStrings.GetFullVersionRequiredMessage(), ResourceStrings.GetMessageCaption(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                DisableRegAdvOptions();
                return;
            }

            string file = m_PENConfigurator.Configuration.UserReportTemplates[0];
            var adminTemplateEditor = new PENLib.PenTemplateEditor(GetTaskInfo(), file);
            adminTemplateEditor.ShowDialog(this);
        }
        private void btnNotRtrnBrowse_Click(object sender, EventArgs e)
        {
            if (!m_bIsFullVersion)
            {
                MessageBox.Show(ResourceStrings.GetFullVersionRequiredMessage(), ResourceStrings.GetMessageCaption(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                DisableRegAdvOptions();
                return;
            }
            string file = m_PENConfigurator.Configuration.UserReportTemplates[1];
            var adminTemplateEditor = new PENLib.PenTemplateEditor(GetTaskInfo(), file);
            adminTemplateEditor.ShowDialog(this);
        }
        private void btnNotUnlckBrowse_Click(object sender, EventArgs e)
        {
            if (!m_bIsFullVersion)
            {
                MessageBox.Show(ResourceStrings.GetFullVersionRequiredMessage(), ResourceStrings.GetMessageCaption(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                DisableRegAdvOptions();
                return;
            }
            string file = m_PENConfigurator.Configuration.UserReportTemplates[2];
            var adminTemplateEditor = new PENLib.PenTemplateEditor(GetTaskInfo(), file);
            adminTemplateEditor.ShowDialog(this);
        }
        private void btnAdmTempBrowse_Click(object sender, EventArgs e)
        {
            if (!m_bIsFullVersion)
            {
                MessageBox.Show(ResourceStrings.GetFullVersionRequiredMessage(), ResourceStrings.GetMessageCaption(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                DisableRegAdvOptions();
                return;
            }
            string file = m_PENConfigurator.Configuration.UserReportTemplates[3];
            var adminTemplateEditor = new PENLib.PenTemplateEditor(GetTaskInfo(), file);
            adminTemplateEditor.ShowDialog(this);
        }
        /// <summary>
        /// The manager template uses CTemplateEditorDlg rather than PenTemplateEditor, needs no
        /// task info, and is shown without an owner window.
        /// </summary>
        private void btnManagerTemplate_Click(object sender, EventArgs e)
        {
            if (!m_bIsFullVersion)
            {
                MessageBox.Show(ResourceStrings.GetFullVersionRequiredMessage(), ResourceStrings.GetMessageCaption(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                DisableRegAdvOptions();
                return;
            }
            string file = m_PENConfigurator.Configuration.ManagerReportTemplate;
            var managerTemplateEditor = new CTemplateEditorDlg(file);
            managerTemplateEditor.ShowDialog();
        }
        /// <summary>
        /// The OU list is handed to EditList and its count is checked afterwards. An empty list
        /// unchecks checkBoxOU, which raises checkBoxOU_CheckedChanged and saves bFilterByOU as
        /// false before this method saves again.
        /// </summary>
        private void buttonOU_Click(object sender, EventArgs e)
        {
            if (!m_bIsFullVersion)
            {
                MessageBox.Show(ResourceStrings.GetFullVersionRequiredMessage(), ResourceStrings.GetMessageCaption(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                DisableRegAdvOptions();
                return;
            }
            AD_Utils.EditList(m_PENConfigurator.Configuration.lstOUs, EllaVanLib.DirectoryObjectPicker.SelectionDialogType.OrganizationalUnit, false, ResourceStrings.GetLocalizedText07());
            if (m_PENConfigurator.Configuration.lstOUs.Count == 0)
            {
                checkBoxOU.Checked = false;
                buttonOU.Enabled = false;
            }
            StoreConfigurationToProvider();
        }
        private void btnGroupsList_Click(object sender, EventArgs e)
        {
            if (!m_bIsFullVersion)
            {
                MessageBox.Show(ResourceStrings.GetFullVersionRequiredMessage(), ResourceStrings.GetMessageCaption(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                DisableRegAdvOptions();
                return;
            }
            // The dialog works on a copy, so the configuration's group list changes only when the
            // dialog returns OK.
            List<string> groups = new List<string>(m_PENConfigurator.Configuration.lstGroups.Count);
            foreach (string group in m_PENConfigurator.Configuration.lstGroups)
            {
                groups.Add(group);
            }
            var groupDialog = new GroupSelectionDialog(groups);
            if (groupDialog.ShowDialog() == DialogResult.OK)
            {
                m_PENConfigurator.Configuration.lstGroups.Clear();
                foreach (string group in groups)
                {
                    m_PENConfigurator.Configuration.lstGroups.Add(group);
                }
            }
            // As with OUs, an empty group list unchecks the filter, and that change saves
            // bFilterByGroup as false through checkBoxGroup_CheckedChanged.
            if (m_PENConfigurator.Configuration.lstGroups.Count == 0)
            {
                checkBoxGroup.Checked = false;
                btnGroupsList.Enabled = false;
            }
            StoreConfigurationToProvider();
        }
        /// <summary>
        /// Sends the checked addresses from the configuration, not the raw textbox text, together
        /// with the SMTP settings held by the shared ChangeReporterConfigurator.
        /// </summary>
        private void InspectClick(object sender, EventArgs e)
        {
            var configurator = (EllaVan.ChangeReporterConfigurator.ChangeReporterConfigurator)m_proxy.ChangeReporterConfigurator;
            VerifyMail.SmartMailVerify(GetMailAddrList(),
                                     configurator.Configuration.Settings.SMTPSettings.ServerName,
                                     configurator.Configuration.Settings.SMTPSettings.Port.ToString(),
                                     configurator.Configuration.Settings.SMTPSettings.FromAddress,
                                     ResourceStrings.GetLocalizedText07(),
                                     configurator.Configuration.Settings.SMTPSettings.UserName,
                                     configurator.Configuration.Settings.SMTPSettings.UnencryptedUserPassword,
                                     configurator.Configuration.Settings.SMTPSettings.UseSmtpAuthChecked,
                                     configurator.Configuration.Settings.SMTPSettings.UseSSL,
                                     configurator.Configuration.Settings.SMTPSettings.UseSSLImpliced);
        }

        /// <summary>
        /// Sets bCommercialControlsEnabled to false but does not save it; the value reaches the
        /// proxy with the next StoreConfigurationToProvider call. The controls are disabled here
        /// and m_bRegAdvOptionsDisabled stays true for the page's lifetime.
        /// </summary>
        private void DisableRegAdvOptions()
        {
            m_bRegAdvOptionsDisabled = true;
            m_PENConfigurator.Configuration.bCommercialControlsEnabled = false;
            checkBoxOU.Enabled = false;
            buttonOU.Enabled = false;
            checkBoxGroup.Enabled = false;
            btnGroupsList.Enabled = false;
            btnSpecBrowse.Enabled = false;
            btnNotUnlckBrowse.Enabled = false;
            btnAdmTempBrowse.Enabled = false;
            btnNotRtrnBrowse.Enabled = false;
        }
        #endregion

        #region UI event handlers

        private void checkBoxNotifyAdmins_CheckedChanged(object sender, EventArgs e)
        {
            // The mail-address box and its verify button follow the checkbox exactly, both on and
            // off.
            textBoxOU.Enabled = butInspect.Enabled = checkBoxNotifyAdmins.Checked;
            m_PENConfigurator.Configuration.bNotifyAdmins = checkBoxNotifyAdmins.Checked;
            StoreConfigurationToProvider();
        }

        /// <summary>
        /// Unlike EnableDisableControls, this disables every user-notification control when
        /// unchecked and, when checked, re-enables only the set chosen by the current radio.
        /// </summary>
        private void checkBoxNotifyUser_CheckedChanged(object sender, EventArgs e)
        {
            if (!checkBoxNotifyUser.Checked)
            {
                radioBtnPassList.Enabled = radioBtnSpecif.Enabled = false;
                radioBtnSpecif.Enabled = false;

                textBoxNotUser.Enabled = false;
                label5.Enabled = false;
                btnSpecBrowse.Enabled = false;

                textBoxNotRetrn.Enabled = false;
                label6.Enabled = false;
                btnNotRtrnBrowse.Enabled = false;

                label12.Enabled = false;
                textBoxNotifyAdmins.Enabled = false;
                label13.Enabled = false;
                btnAdmTempBrowse.Enabled = false;

                label8.Enabled = false;
                textBoxNotUnlck.Enabled = false;
                label7.Enabled = false;
                btnNotUnlckBrowse.Enabled = false;

                m_PENConfigurator.Configuration.bNotifyUser = false;
                StoreConfigurationToProvider();
            }
            else
            {
                radioBtnPassList.Enabled = radioBtnSpecif.Enabled = true;

                if (radioBtnSpecif.Checked)
                {
                    textBoxNotUser.Enabled = true;
                    label5.Enabled = true;
                    btnSpecBrowse.Enabled = true;
                }
                else if (radioBtnPassList.Checked)
                {
                    textBoxNotRetrn.Enabled = true;
                    label6.Enabled = true;
                    btnNotRtrnBrowse.Enabled = true;

                    label12.Enabled = true;
                    textBoxNotifyAdmins.Enabled = true;
                    label13.Enabled = true;
                    btnAdmTempBrowse.Enabled = true;

                    label8.Enabled = true;
                    textBoxNotUnlck.Enabled = true;
                    label7.Enabled = true;
                    btnNotUnlckBrowse.Enabled = true;
                }

                m_PENConfigurator.Configuration.bNotifyUser = true;
                StoreConfigurationToProvider();
            }
        }
        /// <summary>
        /// In the standard version, a check is reverted and the warning shown. Setting Checked to
        /// false re-enters this handler, which then returns early because the inner test fails. The
        /// configuration is saved before the message box, so the false value is persisted even
        /// while the warning is open.
        /// </summary>
        private void checkBoxOU_CheckedChanged(object sender, EventArgs e)
        {
            if (!m_bIsFullVersion)
            {
                if (checkBoxOU.Checked)
                {
                    checkBoxOU.Checked = false;
                    checkBoxOU.Enabled = false;
                    buttonOU.Enabled = false;
                    m_PENConfigurator.Configuration.bFilterByOU = false;
                    StoreConfigurationToProvider();
                    MessageBox.Show(DialogResources.GetDialogText18(), DialogResources.GetErrorTitle(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    DisableRegAdvOptions();
                }
                return;
            }

            // Full version: the Edit OU List button follows the checkbox and bFilterByOU is saved
            // to match.
            if (checkBoxOU.Checked)
            {
                buttonOU.Enabled = true;
                m_PENConfigurator.Configuration.bFilterByOU = true;
                StoreConfigurationToProvider();
            }
            else
            {
                buttonOU.Enabled = false;
                m_PENConfigurator.Configuration.bFilterByOU = false;
                StoreConfigurationToProvider();
            }
        }

        /// <summary>
        /// Mirrors checkBoxOU_CheckedChanged for the group filter. The reverting Checked = false
        /// re-enters this handler and exits through the early return.
        /// </summary>
        private void checkBoxGroup_CheckedChanged(object sender, EventArgs e)
        {
            if (!m_bIsFullVersion)
            {
                if (checkBoxGroup.Checked)
                {
                    checkBoxGroup.Checked = false;
                    checkBoxGroup.Enabled = false;
                    btnGroupsList.Enabled = false;
                    m_PENConfigurator.Configuration.bFilterByGroup = false;
                    StoreConfigurationToProvider();
                    MessageBox.Show(DialogResources.GetDialogText18(), DialogResources.GetErrorTitle(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    DisableRegAdvOptions();

                }
                return;
            }

            if (checkBoxGroup.Checked)
            {
                btnGroupsList.Enabled = true;
                m_PENConfigurator.Configuration.bFilterByGroup = true;
                StoreConfigurationToProvider();
            }
            else
            {
                btnGroupsList.Enabled = false;
                m_PENConfigurator.Configuration.bFilterByGroup = false;
                StoreConfigurationToProvider();
            }
        }

        /// <summary>
        /// The manager template button is usable only while manager notifications are on.
        /// </summary>
        private void checkBoxNotifyManagers_CheckedChanged(object sender, EventArgs e)
        {
            btnManagerTemplate.Enabled = checkBoxNotifyManagers.Checked;
            m_PENConfigurator.Configuration.bNotifyManagers = checkBoxNotifyManagers.Checked;
            StoreConfigurationToProvider();
        }

        /// <summary>
        /// Opens the account-expiration template after the same full-version gate used by the other
        /// Edit buttons.
        /// </summary>
        private void templateButAccountExp_Click(object sender, EventArgs e)
        {
            if (!m_bIsFullVersion)
            {
                MessageBox.Show(ResourceStrings.GetFullVersionRequiredMessage(), ResourceStrings.GetMessageCaption(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                DisableRegAdvOptions();
                return;
            }
            string file = m_PENConfigurator.Configuration.AccountExpTemplate;
            var adminTemplateEditor = new PENLib.PenTemplateEditor(GetTaskInfo(), file);
            adminTemplateEditor.ShowDialog(this);
        }
        #endregion

        /// <summary>
        /// Builds the context passed to PenTemplateEditor. Credentials come from a fresh
        /// PENConfigurator loaded from the proxy, so they reflect the last save rather than unsaved
        /// edits. The filter and ignore flags are all false, BNotifyUser is true, and the day
        /// periods are read from the boxes.
        /// </summary>
        private CTaskInfo GetTaskInfo()
        {
            CTaskInfo info = CTaskInfo.GetDefault();
            EllaVan.ChangeReporterConfigurator.ChangeReporterConfigurator configurator = (EllaVan.ChangeReporterConfigurator.ChangeReporterConfigurator)m_proxy.ChangeReporterConfigurator;

            var pENConfigurator = new PENConfigurator();
            pENConfigurator.Load(m_proxy.ProviderConfiguration);

            info.BFilterByAccountName =
                info.BFilterByOU =
                info.BIgnoreExpiredUsers =
                info.BIgnoreNextLogonChangePwdUsers =
                info.BIgnorePwdNeveExpUsers =
                info.BIgnorePwdNeveExpUsers =
                info.BIgnoreUsersWithoutEmails = false;

            info.SmtpAuth = configurator.Configuration.Settings.SMTPSettings.UseSmtpAuthChecked;
            info.NManMaxPwdAge = null;
            info.SmtpPort = configurator.Configuration.Settings.SMTPSettings.Port;
            info.StrDomainName = sessioninterfaces.Shared_Methods.ConvertEncodedManObjNameToNormal(((ManagedObject)((ProviderReference)m_proxy).ManagedObject).Name);
            info.SmtpUserName = configurator.Configuration.Settings.SMTPSettings.UserName;
            info.SmtpPass = configurator.Configuration.Settings.SMTPSettings.UnencryptedUserPassword;
            info.SmtpServer = configurator.Configuration.Settings.SMTPSettings.ServerName;
            info.SmtpUserFrom = configurator.Configuration.Settings.SMTPSettings.FromAddress;
            info.BNotifyUser = true;
            info.SmtpUseSSL = configurator.Configuration.Settings.SMTPSettings.UseSSL;
            info.UseSSLImplicit = configurator.Configuration.Settings.SMTPSettings.UseSSLImpliced;
            info.Credentials = pENConfigurator.Configuration.credsCredentials;
            // Goes through GetIntArrayFromUI, so opening any PenTemplateEditor throws
            // FormatException if one of the four day boxes is not numeric.
            info.NDayExpPeriodNotify = this.GetIntArrayFromUI();
            return info;
        }
        private void textBoxNotifyAdmins_TextChanged(object sender, EventArgs e)
        {
            StoreConfigurationToProvider();
        }

        private void textBoxAccountExpTemplate_TextChanged(object sender, EventArgs e)
        {
            StoreConfigurationToProvider();
        }

        /// <summary>
        /// The account day box, its label and its Edit button follow this checkbox, and
        /// BSingleAccountExp is saved to match.
        /// </summary>
        private void checkBoxAccount_CheckedChanged(object sender, EventArgs e)
        {
            SingleNotificationAccount(checkBoxAccount.Checked);
            m_PENConfigurator.Configuration.BSingleAccountExp =
                checkBoxAccount.Checked;
            StoreConfigurationToProvider();
        }

        private void textBoxAccountExpTemplate_LostFocus(object sender, EventArgs e)
        {
            // Non-numeric text is not saved.
            int nDays;
            if (!Int32.TryParse(textBoxAccountExpTemplate.Text, out nDays))
                return;
            m_PENConfigurator.Configuration.nDayAccountExpPeriod = nDays;

            StoreConfigurationToProvider();
        }

        /// <summary>
        /// This is the handler the designer wires to templateButAccountExp.Click; it forwards to
        /// templateButAccountExp_Click so both paths apply the same full-version gate.
        /// </summary>
        private void accountExpBrowse_Click(object sender, EventArgs e)
        {
            templateButAccountExp_Click(sender, e);
        }
    }
}
