/*
 * Lets the user pick a report and enter a subscription name and description. The report list is
 * loaded through the provider, cut to one entry per name, sorted and shown in a drop-down list.
 * Choosing a report shows its name in a read-only box. Typing a name re-validates it at once and
 * turns the wizard's Next button on or off. Next then rejects a name that matches an existing
 * subscription before copying the choices into the shared subscription data.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using EllaVanLib.WizardFramework;
using sessioninterfaces;
using System.Text.RegularExpressions;
namespace EllaVan.SQLReportViewer.Subscription
{
    /// <summary>
    /// Wizard page for choosing the report, name and description. The shared subscription is
    /// written only when OnNext returns true.
    /// </summary>
    public class StepOne : WizardPage
    {
        /// <summary>
        /// Shared wizard state: OnNext writes the subscription's Report, Name and Description, and
        /// OnActivated reads Report back to restore the selection.
        /// </summary>
        private SubscriptionWizardData _objSubscriptionWizardData;
        /// <summary>
        /// Built from the same wizard data and used only to list existing subscriptions for the
        /// name clash check.
        /// </summary>
        private SubscriptionWizardDataManager _objSubscriptionsManager;
        /// <summary>
        /// The loaded reports after de-duplication and sorting; the combo items are copied from
        /// this list in DisplayReports.
        /// </summary>
        private List<Report> _reports;
        /// <summary>
        /// Set during loading by IsBackupFolder; it decides whether the warning panel is visible.
        /// </summary>
        private bool _hasBackup;

        private IContainer components = null;
        private Label lblReport;
        private ComboBox Cbo_Report;
        private TextBox txtPath;
        private Label lblPath;
        private Label lblName;
        private TextBox txtName;
        private DefaultValueTextBox txtDescription;
        private Label lblDescription;
        private ErrorProvider epNameForWin;
        private Panel WarningNotStable;
        private PictureBox pbWarning;
        private Label lblWarning;

        public StepOne(WizardSheet wizard, SubscriptionWizardData wizardData)
              : base(wizard)
        {
            _objSubscriptionWizardData = wizardData;
            Headline = LocalizedStrings.GetLocalizedText18();
            InitializeComponent();
            // Order matters. LoadReportList sets _hasBackup through the folder filter, and
            // DisplayReports reads that flag to show the warning panel.
            _objSubscriptionsManager = new SubscriptionWizardDataManager(wizardData);
            LoadReportList();
            DisplayReports();
        }

        private void LoadReportList()
        {
            // The manager works against the provider reference held in the shared wizard data.
            ReportsManager reportsManager = new ReportsManager(_objSubscriptionWizardData.ProviderReference);
            // The filter is called once per folder. Through IsBackupFolder it also records whether
            // any backup folder was seen.
            _reports = reportsManager.LoadReportList((reportFolder)=>FolderFilter(reportFolder));

            Dictionary<string, int> duplicateHelper = new Dictionary<string, int>();
            if (_reports.Count > 0)
            {
                // Walks backwards so RemoveAt does not shift indexes still to visit. The last
                // report with a given name is kept: for names A, B, A at 0, 1, 2, index 0 is
                // removed. Names are compared exactly, with case.
                for (int i = _reports.Count - 1; i >= 0; i--)
                {
                    if (!duplicateHelper.ContainsKey(_reports[i].Name))
                        duplicateHelper.Add(_reports[i].Name, i);
                    else
                        _reports.RemoveAt(i);
                }
            }
            
            // Sorting comes after the duplicate pass, so "last occurrence" means the order in
            // which the list was loaded.
            _reports.Sort();
        }

        /// <summary>
        /// IsBackupFolder comes first in the OR, so every folder is checked for backup (and can set
        /// _hasBackup). The hidden-folder check runs only when that returns false.
        /// </summary>
        private bool FolderFilter(ReportFolder reportFolder)
        {
            return IsBackupFolder(reportFolder.FullPath) || ReportFolder.IsHiddenReportFolder(reportFolder);
        }

        private void DisplayReports()
        {
            Cbo_Report.Items.Clear();
            Cbo_Report.Items.AddRange(_reports.ToArray());
            // Index 0 is selected only when there is at least one report. Setting it
            // here also fires SelectedIndexChanged, which fills txtPath.
            if (Cbo_Report.Items.Count > 0)
                Cbo_Report.SelectedIndex = 0;

            DisplayWarningNotStableReport();
        }

        private void DisplayWarningNotStableReport()
        {
            // Only DisplayReports calls this, so the panel's visibility is fixed when the page is
            // constructed.
            WarningNotStable.Visible = _hasBackup;

        }

        /// <summary>
        /// When the user returns to this page, the earlier choice is reselected by matching the
        /// stored Report against the combo items.
        /// </summary>
        public override void OnActivated()
        {
            // The stored Report is looked up among the combo items, so restoring depends on how
            // Report compares for equality.
            if (_objSubscriptionWizardData.Subscription.Report != null)
                Cbo_Report.SelectedItem = _objSubscriptionWizardData.Subscription.Report;
            // Turned on again every time the page becomes active.
            Wizard.HeaderBanner = true;
        }

        private void cboReport_SelectedIndexChanged(object sender, EventArgs e)
        {
            Report report = (Report)Cbo_Report.SelectedItem;
            // The text shown comes from a ReportDocument built from the selected report, not from
            // the combo's display text.
            ReportDocument reportDocument = new ReportDocument(report);
             txtPath.Text = reportDocument.GetReportName();
        }

        public override bool OnNext()
        {
            // With no report to choose the page stays: StepThree reads the chosen report.
            if (Cbo_Report.SelectedItem == null)
                return false;

            // Uniqueness is checked only when leaving the page. On a clash, the subscription is
            // left untouched.
            if (IsSubscriptionExist(txtName.Text))
            {
                // Builds the clash message from a localized format string and shows it in a
                // Stop-icon dialog with only an OK button.
                string msg = string.Format(
                    LocalizedResources.LocalizedString38(),
                    StringDecoder.LookupString(-310027190));
                MessageBox.Show(msg, LocalizedResources.DialogCaption(), MessageBoxButtons.OK, MessageBoxIcon.Stop);
                return false;
            }

            _objSubscriptionWizardData.Subscription.Report = Cbo_Report.SelectedItem as Report;
            // The name is stored as typed, untrimmed, while the clash check trims it. A name such
            // as " Daily" is saved with its leading space.
            _objSubscriptionWizardData.Subscription.Name = txtName.Text;
            _objSubscriptionWizardData.Subscription.Description = txtDescription.Text;

            return true;
        }

        private void txtName_TextChanged(object sender, System.EventArgs e)
        {

            // Accepts 1 to 256 characters from ASCII letters, digits, space, dot, underscore,
            // slash and hyphen. An empty name fails. "Q3 Sales" passes and "Sales#1" fails.
            var regular = new Regex("^[0-9a-zA-Z \\._/-]{1,256}$", RegexOptions.IgnoreCase);
            bool noInvalidChars = true;
            Path.GetInvalidFileNameChars();
            // Any character invalid in a file name disables Next and shows the error text.
            if (txtName.Text.IndexOfAny(Path.GetInvalidFileNameChars()) != -1)
                noInvalidChars = false;
            Match matches = regular.Match(txtName.Text);
            bool isDublicateValue = !matches.Success;
            // The invalid-character error takes precedence. For "Q3/EU", the slash matches the
            // pattern but is an invalid file-name character, so Text14 is shown, not Text12.
            if (!noInvalidChars)
            {
                Wizard.EnableButton(NavButtonType.Next, false);
                this.epNameForWin.SetError(this.txtName, LocalizedStrings.GetLocalizedText14());
            }else
                if (isDublicateValue)
                {
                    Wizard.EnableButton(NavButtonType.Next, false);
                    this.epNameForWin.SetError(this.txtName, LocalizedStrings.GetLocalizedText12());
                }
                else
                {
                    Wizard.EnableButton(NavButtonType.Next, true);
                    // Setting an empty string removes the error icon next to the name box.
                    this.epNameForWin.SetError(this.txtName, string.Empty);
                }
        }

        private bool IsSubscriptionExist(string subscriptionName)
        {
            SubscriptionFilter objSubscriptionsFilter = new SubscriptionFilter();
            bool isSubscriptionExist = false;
            // The subscription list is fetched again on every check, so each press of Next sees
            // the current set.
            foreach (Subscription subscription in _objSubscriptionsManager.GetSubscriptions())
            {
                // Trimmed and case-insensitive, so " Daily " clashes with "daily". ToLower uses
                // the current culture.
                if (subscription.Name.Trim().ToLower() == subscriptionName.Trim().ToLower())
                {
                    isSubscriptionExist = true;
                    break;
                }
            }

            return isSubscriptionExist;
        }

        private void LoadValues(object sender, EventArgs e)
        {
            // Runs on the page's Load event and turns off the Back button.
            Wizard.EnableButton(NavButtonType.Back, false);
        }

        private bool IsBackupFolder(string fullPath)
        {
           // Once set, _hasBackup is never cleared.
           bool isBackup = BackupReportsSetupAction.BackupFolderInfo.IsBackup(fullPath);
           if(isBackup)
               _hasBackup = true;
           return isBackup;
        }

        protected override void Dispose(bool disposing)
        {
            // components owns the ErrorProvider, so disposing it also releases the provider.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. Control names and most texts come from StringDecoder lookups.
        /// txtName.MaxLength of 60 limits typed input well under the pattern's 256-character bound.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.lblReport = new System.Windows.Forms.Label();
            this.Cbo_Report = new System.Windows.Forms.ComboBox();
            this.txtPath = new System.Windows.Forms.TextBox();
            this.lblPath = new System.Windows.Forms.Label();
            this.lblName = new System.Windows.Forms.Label();
            this.txtName = new System.Windows.Forms.TextBox();
            this.txtDescription = new sessioninterfaces.DefaultValueTextBox();
            this.lblDescription = new System.Windows.Forms.Label();
            this.epNameForWin = new System.Windows.Forms.ErrorProvider(this.components);
            this.WarningNotStable = new System.Windows.Forms.Panel();
            this.pbWarning = new System.Windows.Forms.PictureBox();
            this.lblWarning = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.epNameForWin)).BeginInit();
            this.WarningNotStable.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbWarning)).BeginInit();
            this.SuspendLayout();
            // 
            // lblReport
            // 
            this.lblReport.AutoSize = true;
            this.lblReport.Font = new System.Drawing.Font(StringDecoder.LookupString(-310031449), 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lblReport.Location = new System.Drawing.Point(13, 107);
            this.lblReport.Name = StringDecoder.LookupString(-310027093);
            this.lblReport.Size = new System.Drawing.Size(78, 15);
            this.lblReport.TabIndex = 4;
            this.lblReport.Text = StringDecoder.LookupString(-310027105);
            // 
            // Cbo_Report
            // 
            this.Cbo_Report.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.Cbo_Report.FormattingEnabled = true;
            this.Cbo_Report.Location = new System.Drawing.Point(163, 106);
            this.Cbo_Report.Name = StringDecoder.LookupString(-310027134);
            this.Cbo_Report.Size = new System.Drawing.Size(318, 21);
            this.Cbo_Report.TabIndex = 5;
            this.Cbo_Report.SelectedIndexChanged += new System.EventHandler(this.cboReport_SelectedIndexChanged);
            // 
            // txtPath
            // 
            this.txtPath.Location = new System.Drawing.Point(163, 137);
            this.txtPath.Multiline = true;
            this.txtPath.Name = StringDecoder.LookupString(-310027019);
            this.txtPath.ReadOnly = true;
            this.txtPath.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtPath.Size = new System.Drawing.Size(318, 100);
            this.txtPath.TabIndex = 7;
            // 
            // lblPath
            // 
            this.lblPath.AutoSize = true;
            this.lblPath.Font = new System.Drawing.Font(StringDecoder.LookupString(-310031449), 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lblPath.Location = new System.Drawing.Point(13, 138);
            this.lblPath.Name = StringDecoder.LookupString(-310027048);
            this.lblPath.Size = new System.Drawing.Size(107, 15);
            this.lblPath.TabIndex = 6;
            this.lblPath.Text = StringDecoder.LookupString(-310027060);
            // 
            // lblName
            // 
            this.lblName.AutoSize = true;
            this.lblName.Font = new System.Drawing.Font(StringDecoder.LookupString(-310031449), 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lblName.Location = new System.Drawing.Point(13, 17);
            this.lblName.Name = StringDecoder.LookupString(-310029514);
            this.lblName.Size = new System.Drawing.Size(109, 15);
            this.lblName.TabIndex = 0;
            this.lblName.Text = StringDecoder.LookupString(-310029552);
            // 
            // txtName
            // 
            this.txtName.Location = new System.Drawing.Point(163, 16);
            this.txtName.MaxLength = 60;
            this.txtName.Name = StringDecoder.LookupString(-310029447);
            this.txtName.Size = new System.Drawing.Size(318, 20);
            this.txtName.TabIndex = 1;
            this.txtName.Text = StringDecoder.LookupString(-310029470);
            this.txtName.TextChanged += new System.EventHandler(this.txtName_TextChanged);
            // 
            // txtDescription
            // 
            this.txtDescription.ForeColor = System.Drawing.SystemColors.GrayText;
            this.txtDescription.Location = new System.Drawing.Point(163, 42);
            this.txtDescription.MaxLength = 512;
            this.txtDescription.Multiline = true;
            this.txtDescription.Name = StringDecoder.LookupString(-310029495);
            this.txtDescription.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtDescription.Size = new System.Drawing.Size(318, 55);
            this.txtDescription.TabIndex = 3;
            this.txtDescription.Text = StringDecoder.LookupString(-310029390);
            // 
            // lblDescription
            // 
            this.lblDescription.AutoSize = true;
            this.lblDescription.Font = new System.Drawing.Font(StringDecoder.LookupString(-310031449), 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lblDescription.Location = new System.Drawing.Point(13, 43);
            this.lblDescription.Name = StringDecoder.LookupString(-310029421);
            this.lblDescription.Size = new System.Drawing.Size(70, 15);
            this.lblDescription.TabIndex = 2;
            this.lblDescription.Text = StringDecoder.LookupString(-310027510);
            // 
            // epNameForWin
            // 
            this.epNameForWin.ContainerControl = this;
            // 
            // WarningNotStable
            // 
            this.WarningNotStable.Controls.Add(this.lblWarning);
            this.WarningNotStable.Controls.Add(this.pbWarning);
            this.WarningNotStable.Location = new System.Drawing.Point(16, 258);
            this.WarningNotStable.Name = StringDecoder.LookupString(-310029315);
            this.WarningNotStable.Size = new System.Drawing.Size(465, 36);
            this.WarningNotStable.TabIndex = 8;
            this.WarningNotStable.Visible = false;
            // 
            // pbWarning
            // 
            this.pbWarning.Image = UiResources.GetBitmapSecondary();
            this.pbWarning.Location = new System.Drawing.Point(3, 3);
            this.pbWarning.Name = StringDecoder.LookupString(-310029331);
            this.pbWarning.Size = new System.Drawing.Size(16, 16);
            this.pbWarning.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pbWarning.TabIndex = 0;
            this.pbWarning.TabStop = false;
            // 
            // lblWarning
            // 
            this.lblWarning.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblWarning.Location = new System.Drawing.Point(21, 4);
            this.lblWarning.Name = StringDecoder.LookupString(-310029367);
            this.lblWarning.Size = new System.Drawing.Size(440, 20);
            this.lblWarning.TabIndex = 1;
            this.lblWarning.Text = StringDecoder.LookupString(-310029776);
            // 
            // StepOne
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.WarningNotStable);
            this.Controls.Add(this.lblDescription);
            this.Controls.Add(this.txtDescription);
            this.Controls.Add(this.txtName);
            this.Controls.Add(this.lblName);
            this.Controls.Add(this.lblPath);
            this.Controls.Add(this.txtPath);
            this.Controls.Add(this.Cbo_Report);
            this.Controls.Add(this.lblReport);
            this.Name = StringDecoder.LookupString(-310029743);
            this.Padding = new System.Windows.Forms.Padding(10, 10, 0, 0);
            this.Size = new System.Drawing.Size(512, 297);
            this.Load += new System.EventHandler(this.LoadValues);
            ((System.ComponentModel.ISupportInitialize)(this.epNameForWin)).EndInit();
            this.WarningNotStable.ResumeLayout(false);
            this.WarningNotStable.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbWarning)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
