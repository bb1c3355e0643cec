/*
 * Shows one change-reporter session as a page. Initialize stores the provider reference and the
 * current and previous sessions, then fills the labels from the session. It then either shrinks
 * the page to a status-only view or prepares a runner that reports changes between the two
 * sessions. Start runs that runner on one thread while a second thread feeds a progress generator,
 * whose events reach the bar through Invoke. When the run ends, the finish steps re-enable the
 * controls, show any runner error and, on success, open the report file named from both sessions'
 * timestamps.
 */
using System;
using System.Windows.Forms;
using System.IO;
using ExchangeChangeReporterProvider;
using EllaVan.ChangeReporterProviderInterfaces;
using EllaVan.ChangeReporterConfigurator;
using EllaVanLib.SharedMemory;
using sessioninterfaces;

namespace EllaVan.ExchangeChangeReporterProvider
{
    /// <summary>
    /// Initialize from the ISessionControl region must run before any button is used, because the
    /// handlers read Session, PreviousSession and the runner that it sets.
    /// </summary>
    public class SessionUserControl : UserControl, ISessionControl
    {
        private System.ComponentModel.IContainer components = null;

        // The designer's constructor was lost from the tree; without it the page's labels stay null.
        public SessionUserControl()
        {
            InitializeComponent();
        }

        private System.Windows.Forms.Label lbSelectedTitle;
        private System.Windows.Forms.Label lbSessionTitle;
        private System.Windows.Forms.PictureBox Icon;
        private System.Windows.Forms.PictureBox Status;
        private System.Windows.Forms.Label lbLastScanRuun;
        private System.Windows.Forms.Label lbLastScanResult;
        private System.Windows.Forms.Label lbSelectedType;
        private System.Windows.Forms.Label lbSelected;
        private System.Windows.Forms.Label InProgressLbl;
        private System.Windows.Forms.ProgressBar pbar;
        private System.Windows.Forms.LinkLabel display_report;
        private System.Windows.Forms.Label lbReport;
        private System.Windows.Forms.Button btnDisplayReport;
        private System.Windows.Forms.Button btnDisplayReportThread;
        private System.Windows.Forms.Label lbStatus;
        private System.Windows.Forms.Label lbLastScanStatus;
        private System.Windows.Forms.Label lbLastScan;
        private System.Windows.Forms.RichTextBox lbError;
        private System.Windows.Forms.Label label1;

        // Thread of discover progress bar (response)
        internal System.Threading.Thread _pb_thread;
        /// <summary>
        /// Runs ReportingVoidForThread. The Start handler sets it, and Stop aborts it and then
        /// clears it.
        /// </summary>
        internal System.Threading.Thread _rep_thread;
        // Session
        IChangeReporterSession _session;
        /// <summary>
        /// The earlier session of the pair. The report spans from its generation time to the
        /// current session's; when it is null, Initialize uses the status-only layout.
        /// </summary>
        IChangeReporterSession _prevsession;

        // provider reference
        ProviderReference _providerReference;

        /// <summary>
        /// Created only in InitializeReportRun. The run, stop and finish paths all use it, so they
        /// rely on Initialize having taken that branch.
        /// </summary>
        IChangeReporterSessionReportRunner _report_runner;

        #region UI Events
        /// <summary>
        /// Disposes the designer components only when disposing is true and they exist, then lets
        /// the base control dispose its child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            };
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: creates each child control and wires Start, Stop, the report link and
        /// the error box's links to their handlers. All controls are added between SuspendLayout
        /// and ResumeLayout, so layout runs once at the end.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SessionUserControl));
            this.lbSelectedTitle = new System.Windows.Forms.Label();
            this.lbSessionTitle = new System.Windows.Forms.Label();
            this.Icon = new System.Windows.Forms.PictureBox();
            this.Status = new System.Windows.Forms.PictureBox();
            this.lbLastScanRuun = new System.Windows.Forms.Label();
            this.lbLastScanResult = new System.Windows.Forms.Label();
            this.lbSelectedType = new System.Windows.Forms.Label();
            this.lbSelected = new System.Windows.Forms.Label();
            this.InProgressLbl = new System.Windows.Forms.Label();
            this.pbar = new System.Windows.Forms.ProgressBar();
            this.display_report = new System.Windows.Forms.LinkLabel();
            this.lbReport = new System.Windows.Forms.Label();
            this.btnDisplayReport = new System.Windows.Forms.Button();
            this.btnDisplayReportThread = new System.Windows.Forms.Button();
            this.lbStatus = new System.Windows.Forms.Label();
            this.lbLastScanStatus = new System.Windows.Forms.Label();
            this.lbLastScan = new System.Windows.Forms.Label();
            this.lbError = new System.Windows.Forms.RichTextBox();
            this.label1 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.Icon)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.Status)).BeginInit();
            this.SuspendLayout();
            // 
            // lbSelectedTitle
            // 
            this.lbSelectedTitle.AutoSize = true;
            this.lbSelectedTitle.Font = new System.Drawing.Font("Verdana", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lbSelectedTitle.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(51)))), ((int)(((byte)(153)))));
            this.lbSelectedTitle.Location = new System.Drawing.Point(54, 14);
            this.lbSelectedTitle.Name = "lbSelectedTitle";
            this.lbSelectedTitle.Size = new System.Drawing.Size(193, 20);
            this.lbSelectedTitle.TabIndex = 133;
            this.lbSelectedTitle.Text = global::ExchangeChangeReporterProvider.ChangeReporterProvider_Constants.SessionLabel;
            // 
            // lbSessionTitle
            // 
            this.lbSessionTitle.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right));
            this.lbSessionTitle.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lbSessionTitle.Location = new System.Drawing.Point(142, 25);
            this.lbSessionTitle.Name = "lbSessionTitle";
            this.lbSessionTitle.Size = new System.Drawing.Size(744, 10);
            this.lbSessionTitle.TabIndex = 132;
            this.lbSessionTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // Icon
            // 
            this.Icon.Image = ((System.Drawing.Image)(resources.GetObject("Icon.Image")));
            this.Icon.Location = new System.Drawing.Point(0, 0);
            this.Icon.Name = "Icon";
            this.Icon.Size = new System.Drawing.Size(48, 48);
            this.Icon.TabIndex = 131;
            this.Icon.TabStop = false;
            // 
            // Status
            // 
            this.Status.Image = ((System.Drawing.Image)(resources.GetObject("Status.Image")));
            this.Status.Location = new System.Drawing.Point(177, 83);
            this.Status.Name = "Status";
            this.Status.Size = new System.Drawing.Size(16, 16);
            this.Status.TabIndex = 150;
            this.Status.TabStop = false;
            // 
            // lbLastScanRuun
            // 
            this.lbLastScanRuun.AutoSize = true;
            this.lbLastScanRuun.Font = new System.Drawing.Font("Verdana", 9F);
            this.lbLastScanRuun.Location = new System.Drawing.Point(174, 112);
            this.lbLastScanRuun.Name = "lbLastScanRuun";
            this.lbLastScanRuun.Size = new System.Drawing.Size(21, 15);
            this.lbLastScanRuun.TabIndex = 149;
            this.lbLastScanRuun.Text = "???";
            // 
            // lbLastScanResult
            // 
            this.lbLastScanResult.AutoSize = true;
            this.lbLastScanResult.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lbLastScanResult.ForeColor = System.Drawing.Color.Black;
            this.lbLastScanResult.Location = new System.Drawing.Point(63, 112);
            this.lbLastScanResult.Name = "lbLastScanResult";
            this.lbLastScanResult.Size = new System.Drawing.Size(41, 15);
            this.lbLastScanResult.TabIndex = 148;
            this.lbLastScanResult.Text = "Last Run Date:";
            // 
            // lbSelectedType
            // 
            this.lbSelectedType.AutoSize = true;
            this.lbSelectedType.Font = new System.Drawing.Font("Verdana", 9F);
            this.lbSelectedType.Location = new System.Drawing.Point(174, 52);
            this.lbSelectedType.Name = "lbSelectedType";
            this.lbSelectedType.Size = new System.Drawing.Size(73, 15);
            this.lbSelectedType.TabIndex = 147;
            this.lbSelectedType.Text = "Changes report";
            // 
            // lbSelected
            // 
            this.lbSelected.AutoSize = true;
            this.lbSelected.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lbSelected.ForeColor = System.Drawing.Color.Black;
            this.lbSelected.Location = new System.Drawing.Point(63, 52);
            this.lbSelected.Name = "lbSelected";
            this.lbSelected.Size = new System.Drawing.Size(61, 15);
            this.lbSelected.TabIndex = 146;
            this.lbSelected.Text = "Selected Type:";
            // 
            // InProgressLbl
            // 
            this.InProgressLbl.AutoSize = true;
            this.InProgressLbl.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.InProgressLbl.ForeColor = System.Drawing.Color.Black;
            this.InProgressLbl.Location = new System.Drawing.Point(67, 471);
            this.InProgressLbl.Name = "InProgressLbl";
            this.InProgressLbl.Size = new System.Drawing.Size(0, 15);
            this.InProgressLbl.TabIndex = 144;
            this.InProgressLbl.Visible = false;
            // 
            // pbar
            // 
            this.pbar.Location = new System.Drawing.Point(66, 398);
            this.pbar.Name = "pbar";
            this.pbar.Size = new System.Drawing.Size(277, 23);
            this.pbar.TabIndex = 143;
            // 
            // display_report
            // 
            this.display_report.AutoSize = true;
            this.display_report.Font = new System.Drawing.Font("Verdana", 9F);
            this.display_report.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(102)))), ((int)(((byte)(204)))));
            this.display_report.Location = new System.Drawing.Point(63, 438);
            this.display_report.Name = "display_report";
            this.display_report.Size = new System.Drawing.Size(219, 15);
            this.display_report.TabIndex = 141;
            this.display_report.TabStop = true;
            this.display_report.Text = "Click here to display report...";
            this.display_report.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.display_report_link_clicked);
            // 
            // lbReport
            // 
            this.lbReport.AutoSize = true;
            this.lbReport.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lbReport.ForeColor = System.Drawing.Color.Black;
            this.lbReport.Location = new System.Drawing.Point(63, 330);
            this.lbReport.Name = "lbReport";
            this.lbReport.Size = new System.Drawing.Size(292, 15);
            this.lbReport.TabIndex = 140;
            this.lbReport.Text = "Displayed report:";
            // 
            // btnDisplayReport
            // 
            this.btnDisplayReport.Enabled = false;
            this.btnDisplayReport.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.btnDisplayReport.Location = new System.Drawing.Point(202, 360);
            this.btnDisplayReport.Name = "btnDisplayReport";
            this.btnDisplayReport.Size = new System.Drawing.Size(75, 23);
            this.btnDisplayReport.TabIndex = 139;
            this.btnDisplayReport.Text = "Stop";
            this.btnDisplayReport.UseVisualStyleBackColor = true;
            this.btnDisplayReport.Click += new System.EventHandler(this.display_report_click);
            // 
            // btnDisplayReportThread
            // 
            this.btnDisplayReportThread.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.btnDisplayReportThread.Location = new System.Drawing.Point(66, 360);
            this.btnDisplayReportThread.Name = "btnDisplayReportThread";
            this.btnDisplayReportThread.Size = new System.Drawing.Size(75, 23);
            this.btnDisplayReportThread.TabIndex = 138;
            this.btnDisplayReportThread.Text = "Start";
            this.btnDisplayReportThread.UseVisualStyleBackColor = true;
            this.btnDisplayReportThread.Click += new System.EventHandler(this.btnDisplayReportThread_Click);
            // 
            // lbStatus
            // 
            this.lbStatus.AutoSize = true;
            this.lbStatus.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lbStatus.ForeColor = System.Drawing.Color.Black;
            this.lbStatus.Location = new System.Drawing.Point(63, 142);
            this.lbStatus.Name = "lbStatus";
            this.lbStatus.Size = new System.Drawing.Size(74, 15);
            this.lbStatus.TabIndex = 136;
            this.lbStatus.Text = "Last Scan Result:";
            // 
            // lbLastScanStatus
            // 
            this.lbLastScanStatus.AutoSize = true;
            this.lbLastScanStatus.Font = new System.Drawing.Font("Verdana", 9F);
            this.lbLastScanStatus.Location = new System.Drawing.Point(199, 82);
            this.lbLastScanStatus.Name = "lbLastScanStatus";
            this.lbLastScanStatus.Size = new System.Drawing.Size(53, 15);
            this.lbLastScanStatus.TabIndex = 135;
            this.lbLastScanStatus.Text = "SuccessL";
            // 
            // lbLastScan
            // 
            this.lbLastScan.AutoSize = true;
            this.lbLastScan.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lbLastScan.ForeColor = System.Drawing.Color.Black;
            this.lbLastScan.Location = new System.Drawing.Point(63, 82);
            this.lbLastScan.Name = "lbLastScan";
            this.lbLastScan.Size = new System.Drawing.Size(51, 15);
            this.lbLastScan.TabIndex = 134;
            this.lbLastScan.Text = "Last Run Status:";
            // 
            // lbError
            // 
            this.lbError.Location = new System.Drawing.Point(177, 141);
            this.lbError.Name = "lbError";
            this.lbError.ReadOnly = true;
            this.lbError.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Vertical;
            this.lbError.Size = new System.Drawing.Size(548, 140);
            this.lbError.TabIndex = 153;
            this.lbError.Text = "";
            this.lbError.LinkClicked += new System.Windows.Forms.LinkClickedEventHandler(this.lbError_LinkClicked);
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right));
            this.label1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label1.Location = new System.Drawing.Point(-3, 310);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(886, 2);
            this.label1.TabIndex = 142;
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // SessionUserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.lbError);
            this.Controls.Add(this.Status);
            this.Controls.Add(this.lbLastScanRuun);
            this.Controls.Add(this.lbLastScanResult);
            this.Controls.Add(this.lbSelectedType);
            this.Controls.Add(this.lbSelected);
            this.Controls.Add(this.InProgressLbl);
            this.Controls.Add(this.pbar);
            this.Controls.Add(this.display_report);
            this.Controls.Add(this.lbReport);
            this.Controls.Add(this.btnDisplayReport);
            this.Controls.Add(this.btnDisplayReportThread);
            this.Controls.Add(this.lbStatus);
            this.Controls.Add(this.lbLastScanStatus);
            this.Controls.Add(this.lbLastScan);
            this.Controls.Add(this.lbSelectedTitle);
            this.Controls.Add(this.lbSessionTitle);
            this.Controls.Add(this.Icon);
            this.Name = "SessionUserControl";
            this.Size = new System.Drawing.Size(844, 470);
            ((System.ComponentModel.ISupportInitialize)(this.Icon)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.Status)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Fill visual controls with information for new report
        /// </summary>
        private void InitializeReport()
        {
            // Without a current session there is nothing to fill in; Initialize then applies the
            // layout without a report.
            if (Session == null)
                return;
            // The selected-type caption and the title come from resource format strings, filled
            // with the session's managed object type and its name.
            lbSelected.Text = string.Format(_Resources.SessionSelectedTypeLabel, Session.ManagedObjectType);
            lbSelectedTitle.Text = string.Format(ResourcesEx.SessionLabel, Session.Name);
            lbSelectedType.Text = ProviderReference.ManagedObjectDisplayName;
            // An empty or null error text shows the success string. Otherwise the session's error
            // text is shown with its HTML tags removed.
            if (string.IsNullOrEmpty(Session.ErrorText)==true)
                lbError.Text = ChangeReporterProvider_Constants.SuccessString;
            else
                lbError.Text = Shared_Methods.RemoveHTMLTags(Session.ErrorText);
            lbLastScanRuun.Text = ProviderReference.ProviderDisplayName;
            // Status text and icon are refreshed only while the picture box holds an image, which
            // the designer loads from resources. A status outside the switch makes GetStateImage
            // return null, which clears the icon.
            if (Status.Image != null)
            {
                lbLastScanStatus.Text = GetSessionStatusString();
                Status.Image = GetStateImage();
            }
        }

        /// <summary>
        /// Initialize visual controls after constructor for unsucessfull report
        /// </summary>
        private void InitializeReportUnsucessfull()
        {
            // Fills the labels first, then hides every report control so that only the session
            // summary remains.
            InitializeReport();
            
            pbar.Visible = false;
            display_report.Visible = false;
            btnDisplayReport.Visible = false;
            lbReport.Visible = false;
            InProgressLbl.Visible = false;
            btnDisplayReportThread.Visible = false;

            // Keeps the width but cuts the designer's height of 470 down to 341. This drops the
            // space below the separator line at 310, where the hidden report controls sit.
            System.Drawing.Size withoutprevsess = this.Size;
            Size = new System.Drawing.Size(withoutprevsess.Width, 341);
            display_report.Hide();
        }

        private void InitializeReportRun()
        {
            // Asks the provider for a runner, passing the provider reference cast to the client
            // proxy interface. If the cast fails, the exception reaches the catch in Initialize.
            _report_runner = ProviderReference.ProviderInterfaces.Provider.InitializeSessionReportRunner((IChangeReporterProviderClientProxy)ProviderReference);

            // Both sessions are cast to ADCRLib.one_session and have their generation times
            // rewritten in UTC before the runner receives them. GetReportFileName reads these
            // times later, so file names are built from the UTC values.
            ADCRLib.one_session previousSession = (ADCRLib.one_session)PreviousSession;
            previousSession.DateTimeGenerated = PreviousSession.DateTimeGenerated.ToUniversalTime();

            ADCRLib.one_session session = (ADCRLib.one_session)Session;
            session.DateTimeGenerated = Session.DateTimeGenerated.ToUniversalTime();

            // The path is computed after the UTC conversion, so it matches the path that
            // RestoreSessionReport looks up later.
            string fname = GetReportFilePath();

            // Ids_from, Ids_to, DO, Scope, EllaVanLib.ChangeMode.Audit
            _report_runner.Initialize(PreviousSession, Session, fname, DateTime.MinValue, DateTime.MinValue, new object());
        }

        /// <summary>
        /// Error and CriticalError share the error text. Any other status that is not listed yields
        /// an empty string.
        /// </summary>
        private string GetSessionStatusString()
        {
            string result = string.Empty;
            switch (Session.Status)
            {
                case SessionStatus.Success:
                    result = ResourcesEx.SuccessStatus;
                    break;
                case SessionStatus.Warning:
                    result = ResourcesEx.WarningStatus;
                    break;
                case SessionStatus.Error:
                    result = ResourcesEx.ErrorStatus;
                    break;
                case SessionStatus.CriticalError:
                    result = ResourcesEx.ErrorStatus;
                    break;
                default:
                    break;
            }
            return result;
        }

        /// <summary>
        /// Uses the same mapping as GetSessionStatusString, but for the icon. A status that is not
        /// listed yields null.
        /// </summary>
        private System.Drawing.Image GetStateImage()
        {
            System.Drawing.Image result = null;
            switch (Session.Status)
            {
                case SessionStatus.Success:
                    result = ResourcesEx.Success;
                    break;
                case SessionStatus.Warning:
                    result = ResourcesEx.Warning;
                    break;
                case SessionStatus.Error:
                    result = ResourcesEx.Error;
                    break;
                case SessionStatus.CriticalError:
                    result = ResourcesEx.Error;
                    break;
                default:
                    break;
            }
            return result;
        }

        /// <summary>
        /// Signature used to marshal progress updates onto the UI thread through Invoke.
        /// </summary>
        private delegate void PBListnerDelegate(int _value, string msg, int min, int max, string pbStyle);

        /// <summary>
        /// function for _pb event
        /// </summary>
        /// <param name="_value">Actual Value</param>
        /// <param name="msg">Displayed String</param>
        private void updatePBProgress(int _value, string msg, int min, int max, string pbStyle)
        {
            // Converts the style name carried by the progress event, and assigns the bar's style
            // only when it changes.
            ProgressBarStyle pbs = EllaVanLib.SharedMemory.SharedMemoryClass.GetPbStyle(pbStyle);

            if (pbar.Style != pbs) pbar.Style = pbs;
            // Minimum and Maximum are set before Value because ProgressBar throws
            // ArgumentOutOfRangeException for a value outside its range. For example, with min 0
            // and max 100, a value of 120 throws.
            pbar.Minimum = min;
            pbar.Maximum = max;
            pbar.Value = _value;

            // A blank or whitespace-only message falls back to the generic progress string. msg
            // must not be null, because Trim is called on it.
            if (string.IsNullOrEmpty(msg.Trim()) == false)
                InProgressLbl.Text = msg;
            else
                InProgressLbl.Text = ChangeReporterProvider_Constants.PBProgressString;
        }

        private delegate void PBListnerDelegate3(ReportResultEventArgs e);

        private void ActivityWhenSessionFinished(ReportResultEventArgs e)
        {
            // Clears the static ReportGenerator flag that the Start handler set when the run
            // began.
            ReportGenerator.Check_Progress_and_Status = false;
            // ReportingVoidForThread sets e.isxod to true only when the runner's status is
            // Success.
            if (e.isxod)
                InProgressLbl.Text = ResourcesEx.OperationPanelRepFinished;
            else
                InProgressLbl.Text = ResourcesEx.OperationPanelRepFailed;
            Cursor.Current = Cursors.Default;
            // Start and the link are re-enabled, and Stop always takes the opposite state of
            // Start, so only one of the two buttons is usable.
            btnDisplayReportThread.Enabled = true;
            display_report.Enabled = true;
            btnDisplayReport.Enabled = !btnDisplayReportThread.Enabled;
            InProgressLbl.Hide();
            // Failed or CriticalError shows the runner's error text in a message box. Success
            // opens the report through the link handler, which starts a new run if the file is
            // missing.
            if (_report_runner.Status == SessionReportRunnerStatus.Failed || _report_runner.Status == SessionReportRunnerStatus.CriticalError)
            {
                MessageBox.Show(this, _report_runner.errorText, ResourcesEx.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            if (_report_runner.Status == SessionReportRunnerStatus.Success)
            {
                display_report_link_clicked(null, null);
            }
            // Returns the bar to Blocks at its minimum, replacing any style the progress events
            // set.
            pbar.Style = ProgressBarStyle.Blocks;
            pbar.Value = pbar.Minimum;
            pbar.Refresh();
        }

        /// <summary>
        /// Called from the worker thread and from Stop. Invoke blocks the caller until the UI
        /// thread has finished the finish steps.
        /// </summary>
        public void ActionsWhenGeneratingFinished(object sender, ReportResultEventArgs e)
        {
            if (InvokeRequired == true)
                Invoke(new PBListnerDelegate3(ActivityWhenSessionFinished), new object[] { e });
            else
                ActivityWhenSessionFinished(e);
        }

        public void RunPBListener()
        {
            // Runs on _pb_thread. It builds a progress generator for this session's provider and
            // forwards each percent change to updatePBProgress on the UI thread.
            EllaVanLib.SharedMemory.ReportGenerator _rpb = new EllaVanLib.SharedMemory.ReportGenerator();

            _rpb.FrequencyOfQueryToPB = 0;
            _rpb.pbar_values = Shared_Methods.GetProviderVariable(Session.Provider);

            _rpb.PercentCompletedChanged +=
                (sender, e) =>
                {
                    // Events raised off the UI thread pass the event's own value, status text,
                    // range and style through Invoke.
                    if (InvokeRequired == true)
                        Invoke(new PBListnerDelegate(updatePBProgress),
                        new object[] { e.PercentCompleted, e.Status, e.PB_min, e.PB_max, e.pbStyle });
                    else
                        updatePBProgress(e.PercentCompleted, ChangeReporterProvider_Constants.PBProgressString, 0, 100, string.Empty);
                };

            // Called only after the handler is attached, so no event raised by the call is missed.
            _rpb.Progressed_Reporting();
        }

        public void ReportingVoidForThread()
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                // Blocks this thread until the runner finishes. The resulting Status then decides
                // the flag that is passed to the finish steps.
                _report_runner.Run();

                // The flag is true only for Success, so Warning or any other status is reported as
                // a failed run.
                ActionsWhenGeneratingFinished(this, new ReportResultEventArgs(_report_runner.Status == SessionReportRunnerStatus.Success ? true : false));
            }
            catch (System.Threading.ThreadAbortException)
            {
                // happens after thread->Abort
            }
            catch
            {
                // Any other exception still runs the finish steps as a failure so the buttons come
                // back. A further exception from that call, such as Invoke on a disposed control,
                // is swallowed.
                try { ActionsWhenGeneratingFinished(this, new ReportResultEventArgs(false)); } catch { }
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        private void btnDisplayReportThread_Click(object sender, EventArgs e)
        {
            // Drops references to any earlier threads; it does not stop them.
            _pb_thread = null;

            _rep_thread = null;

            InProgressLbl.Show();

            pbar.Value = pbar.Minimum;

            try
            {
                // Both threads are created before any control changes, so a failure here reaches
                // the catch while the controls are still enabled.
                _pb_thread = new System.Threading.Thread(RunPBListener);

                // create thread
                _rep_thread = new System.Threading.Thread(ReportingVoidForThread);

                EllaVanLib.SharedMemory.ReportGenerator.Check_Progress_and_Status = true;
                InProgressLbl.Text = ResourcesEx.OperationPanelInProgress;
                ((Button)sender).Enabled = false;
                display_report.Enabled = false;
                // Start was just disabled through sender, so this enables Stop.
                btnDisplayReport.Enabled = !btnDisplayReportThread.Enabled;
                // The report thread starts before the listener. Both are foreground threads by
                // default, so they can keep the process running until they end.
                _rep_thread.Start();
                _pb_thread.Start();
            }
            catch
            {
                // we cannot do anything at this point
                btnDisplayReportThread.Enabled = true;
                // Restores the idle state: Start and the link enabled, Stop disabled, and the
                // progress label hidden.
                display_report.Enabled = true;
                btnDisplayReport.Enabled = !btnDisplayReportThread.Enabled;
                InProgressLbl.Hide();
            }
        }

        private void display_report_click(object sender, EventArgs e)
        {
            try
            {
                // Aborting _rep_thread raises ThreadAbortException inside Run.
                // ReportingVoidForThread catches it without calling the finish steps, so this
                // handler calls them itself.
                _pb_thread.Abort();
                _rep_thread.Abort();

                _report_runner.Stop();

                _pb_thread = null;
                _rep_thread = null;

                ActionsWhenGeneratingFinished(this, new ReportResultEventArgs(false));
            }
            catch (Exception ex)
            {
                ErrorHandlerHelper.ErrorBox(ResourcesEx.CannotRunCommandMessage, ex, this);
            }
        }

        private void display_report_link_clicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            RestoreSessionReport();
        }

        void RestoreSessionReport()
        {
            // When the report file is missing, Start is clicked to build it. On success, the
            // finish steps call back here and the file is then found.
            if (!File.Exists(GetReportFilePath()))
            {
                try
                {
                    // PerformClick raises Click only while Start can be selected. In the
                    // status-only layout Start is hidden, so nothing happens.
                    btnDisplayReportThread.PerformClick();
                }
                catch
                {
                    //we can't do nothing at this point
                }
                return;
            }
            try
            {
                // Opens the existing file in the report viewer. Failures are shown in an error
                // box.
                Reporting.ReportViewApplicationRun(GetReportFilePath());
            }
            catch (Exception e)
            {
                ErrorHandlerHelper.ErrorBox(ResourcesEx.CannotRunCommandMessage, e, this);
            }
        }

        /// <summary>
        /// Casts the configurator to its concrete type, looks the key up in MetaProviders, and maps
        /// that provider's ProviderOrder to the enum.
        /// </summary>
        public eSessionProvider GetProviderTypeEnum(string prov_display_name)
        {
            int order = ((EllaVan.ChangeReporterConfigurator.ChangeReporterConfigurator)ProviderReference.ChangeReporterConfigurator).MetaProviders[prov_display_name].ProviderOrder;
            return Shared_Methods.GetProviderEnumByOrder(order);
        }

        private string GetReportFileName()
        {
            eSessionProvider providerType = GetProviderTypeEnum(ProviderReference.ProviderName);
            string extension = Reporting.GetReportFileNameExtension(providerType);
            string displayName = ProviderReference.ProviderDisplayName;
            // With display name X and previous and current times A and B, the name becomes X_A'_B'
            // plus the extension, where each primed time is formatted by
            // AD_Utils.ConstructFileName.
            string period = EllaVanLib.AD_Utils.ConstructFileName(PreviousSession.DateTimeGenerated) + "_" + EllaVanLib.AD_Utils.ConstructFileName(Session.DateTimeGenerated);
            string fileName = displayName + "_" + period + extension;
            // Strips characters that Windows forbids in file names. Colons become hyphens instead
            // of being removed, so a time such as 10:30 stays readable as 10-30.
            fileName = fileName.Replace("\"", string.Empty);
            fileName = fileName.Replace("*", string.Empty);
            fileName = fileName.Replace(":", "-");
            fileName = fileName.Replace("/", string.Empty);
            fileName = fileName.Replace("\\", string.Empty);
            fileName = fileName.Replace("|", string.Empty);
            fileName = fileName.Replace("<", string.Empty);
            fileName = fileName.Replace(">", string.Empty);
            fileName = fileName.Replace("?", string.Empty);
            return fileName;
        }

        private string GetReportFilePath()
        {
            // Combines the configured report folder, the provider display name and the sanitized
            // file name.
            return Reporting.ReportFilePath(ConfigurationSettings.EllaVanChangeReporterReportFolderPath, _providerReference.ProviderDisplayName, GetReportFileName());
        }

        private void lbError_LinkClicked(object sender, LinkClickedEventArgs e)
        {
            // Opens a link clicked in the error text with the shell's default handler for that
            // text.
            System.Diagnostics.Process.Start(e.LinkText);
        }

        #endregion

        #region ISessionControl

        public void Initialize(ProviderReference providerReference, IChangeReporterSession session, IChangeReporterSession prevSession)
        {

            // save all values sent from interfaces interface values
            _providerReference = providerReference;
            // Stored before anything else, because every helper reads these values through the
            // properties below.
            _session = session;
            _prevsession = prevSession;

            try
            {
                InitializeReport();

                // A missing session of either kind, or a CriticalError status, gives the
                // status-only layout. Any exception, including one from the casts in
                // InitializeReportRun, goes to an error box and leaves the page as filled so far.
                if (PreviousSession == null || Session == null || Session.Status == SessionStatus.CriticalError)
                    InitializeReportUnsucessfull();
                else
                    InitializeReportRun();
            }
            catch (Exception ex)
            {
                ErrorHandlerHelper.ErrorBox(ResourcesEx.CannotOpenDialogMessage, ex, this);
            }
        }

        public IChangeReporterSession PreviousSession
        {
            // Each property returns the value that Initialize stored, or null before Initialize
            // runs.
            get { return _prevsession; }
        }

        public IChangeReporterSession Session
        {
            get { return _session; }
        }

        public ProviderReference ProviderReference
        {
            get { return _providerReference; }
        }

        #endregion
    }
}
