/*
 * Runs a PEN provider report from a Run/Cancel panel on two worker threads and opens the result
 * when the run succeeds. Run builds a cleaned, time-stamped file name, gets and initializes a
 * session report runner, raises the static ReportGenerator.Check_Progress_and_Status flag, and
 * starts reportingThread (which calls the runner) and progressListenerThread (which polls a
 * ReportGenerator and relays PercentCompletedChanged). Both threads reach the controls through
 * Invoke, which lands in Set_Progress_and_Status or actionsWhenPrepared_Report_finished. Cancel
 * aborts both threads, kills the provider's session process, stops the runner and raises a failed
 * finish itself. Initialize must be called before Run, since ProviderReference and _providerEnum
 * come from it.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Resources;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using EllaVan.ChangeReporterConfigurator;
using EllaVan.ChangeReporterProviderInterfaces;
using EllaVanLib.SharedMemory;
using sessioninterfaces;
using Shared_Methods = sessioninterfaces.Shared_Methods;

namespace EllaVan.PENProvider.Forms
{
    public sealed class QuickReportUserControl : UserControl, IQuickReportControl
    {        
        #region Initialize

        /// <summary>
        /// Placeholder passed as the status by the direct, non-marshaled branch of the progress
        /// handler.
        /// </summary>
        private const string GenericText = "#GENERIC_TEXT";
        /// <summary>
        /// Shown in _lblProcName whenever a progress update carries an empty or whitespace-only
        /// status.
        /// </summary>
        private const string DefaultStatusText = "#STATUS_TEXT";
        /// <summary>
        /// Inserted between the provider display name and the time stamp when the report file name
        /// is built.
        /// </summary>
        private const string FileNameDateSeparator = "#FILE_NAME_SEPARATOR";

        private IContainer components;
        private Label _lblHeader;
        private PictureBox _picHeader;
        private Label lblInstructs;
        private Label _lblProcName;
        private ProgressBar statusProgressBar;
        private Label lblSample;
        private Button cmdCancel;
        private Button cmdRun;
        private Label lblObjectsList;
        private PictureBox pictureWarning;
        /// <summary>
        /// Resolved in Initialize from the provider name; RunPbListener uses it to pick which
        /// provider's values the progress listener reads.
        /// </summary>
        private eSessionProvider _providerEnum;

        /// <summary>
        /// Created anew by each Run through PrepareDataReportRunner; run on the reporting thread,
        /// stopped by cancel, and its Status decides whether the finished report is opened.
        /// </summary>
        private IChangeReporterSessionReportRunner _variableReportRunner;
        /// <summary>
        /// Created per run in cmdRun_Click and set back to null after cancel has aborted them.
        /// </summary>
        internal Thread reportingThread;
        internal Thread progressListenerThread;

        protected override void Dispose(bool disposing)
        {
            // make sure we clean up managed resources
            if (disposing && (components != null))
                components.Dispose();

            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(QuickReportUserControl));
            _lblHeader = new Label();
            _picHeader = new PictureBox();
            lblInstructs = new Label();
            _lblProcName = new Label();
            statusProgressBar = new ProgressBar();
            lblSample = new Label();
            cmdCancel = new Button();
            cmdRun = new Button();
            lblObjectsList = new Label();
            pictureWarning = new PictureBox();
            ((ISupportInitialize)(_picHeader)).BeginInit();
            ((ISupportInitialize)(pictureWarning)).BeginInit();
            SuspendLayout();
            // 
            // lblHeader
            // 
            _lblHeader.AutoSize = true;
            _lblHeader.Font = new Font("Arial", 12F, FontStyle.Regular, GraphicsUnit.Point, ((Byte)(204)));
            _lblHeader.ForeColor = Color.FromArgb(((Int32)(((Byte)(0)))), ((Int32)(((Byte)(51)))), ((Int32)(((Byte)(153)))));
            _lblHeader.Location = new Point(87, 19);
            _lblHeader.Name = "_lblHeader";
            _lblHeader.Size = new Size(89, 21);
            _lblHeader.TabIndex = 108;
            _lblHeader.Text = "#HEADER_TEXT";
            // 
            // picHeader
            // 
            _picHeader.Image = ((Image)(resources.GetObject("_picHeader.Image")));
            _picHeader.Location = new Point(33, 5);
            _picHeader.Name = "_picHeader";
            _picHeader.Size = new Size(48, 48);
            _picHeader.TabIndex = 107;
            _picHeader.TabStop = false;
            // 
            // lblInstructs
            // 
            lblInstructs.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            lblInstructs.BorderStyle = BorderStyle.Fixed3D;
            lblInstructs.Location = new Point(182, 30);
            lblInstructs.Name = "_lblInstructs";
            lblInstructs.Size = new Size(682, 2);
            lblInstructs.TabIndex = 110;
            lblInstructs.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // lblProcName
            // 
            _lblProcName.AutoSize = true;
            _lblProcName.Font = new Font("Arial", 9F, FontStyle.Regular, GraphicsUnit.Point, ((Byte)(204)));
            _lblProcName.ForeColor = Color.Black;
            _lblProcName.Location = new Point(95, 172);
            _lblProcName.Name = "_lblProcName";
            _lblProcName.Size = new Size(0, 15);
            _lblProcName.TabIndex = 123;
            _lblProcName.Visible = false;
            // 
            // statusProgressBar
            // 
            statusProgressBar.Location = new Point(91, 194);
            statusProgressBar.Name = "_statusProgressBar";
            statusProgressBar.Size = new Size(277, 23);
            statusProgressBar.TabIndex = 122;
            // 
            // lblSample
            // 
            lblSample.AutoSize = true;
            lblSample.Font = new Font("Arial", 9F, FontStyle.Regular, GraphicsUnit.Point, ((Byte)(204)));
            lblSample.ForeColor = Color.Black;
            lblSample.Location = new Point(88, 123);
            lblSample.Name = "lblSample";
            lblSample.Size = new Size(155, 15);
            lblSample.TabIndex = 118;
            lblSample.Text = "#LBLSAMPLE_TEXT";
            // 
            // cmdCancel
            // 
            cmdCancel.Enabled = false;
            cmdCancel.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((Byte)(204)));
            cmdCancel.Location = new Point(288, 141);
            cmdCancel.Name = "cmdCancel";
            cmdCancel.Size = new Size(75, 23);
            cmdCancel.TabIndex = 5;
            cmdCancel.Text = "Cancel";
            cmdCancel.UseVisualStyleBackColor = true;
            cmdCancel.Click += cmdCancel_Click;
            // 
            // cmdRun
            // 
            cmdRun.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((Byte)(204)));
            cmdRun.Location = new Point(108, 141);
            cmdRun.Name = "cmdRun";
            cmdRun.Size = new Size(75, 23);
            cmdRun.TabIndex = 4;
            cmdRun.Text = "Run";
            cmdRun.UseVisualStyleBackColor = true;
            cmdRun.Click += (delegate { cmdRun_Click(); });
            // 
            // lblObjectsList
            // 
            lblObjectsList.Font = new Font("Arial", 9F);
            lblObjectsList.ForeColor = Color.Black;
            lblObjectsList.Location = new Point(88, 43);
            lblObjectsList.Name = "lblObjectsList";
            lblObjectsList.Size = new Size(728, 54);
            lblObjectsList.TabIndex = 126;
            lblObjectsList.Text = resources.GetString("lblObjectsList.Text");
            // 
            // pictureWarning
            // 
            pictureWarning.Image = ((Image)(resources.GetObject("pictureWarning.Image")));
            pictureWarning.Location = new Point(49, 21);
            pictureWarning.Name = "pictureWarning";
            pictureWarning.Size = new Size(32, 32);
            pictureWarning.TabIndex = 127;
            pictureWarning.TabStop = false;
            pictureWarning.Visible = false;
            // 
            // QuickReportUserControl
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            AutoScroll = true;
            BackColor = Color.White;
            Controls.Add(pictureWarning);
            Controls.Add(lblObjectsList);
            Controls.Add(_lblProcName);
            Controls.Add(statusProgressBar);
            Controls.Add(lblSample);
            Controls.Add(cmdCancel);
            Controls.Add(cmdRun);
            Controls.Add(_lblHeader);
            Controls.Add(_picHeader);
            Controls.Add(lblInstructs);
            Name = "QuickReportUserControl";
            Size = new Size(834, 258);
            ((ISupportInitialize)(_picHeader)).EndInit();
            ((ISupportInitialize)(pictureWarning)).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
        #endregion

        // The designer's constructor was lost from the tree; without it the page stays empty.
        public QuickReportUserControl()
        {
            InitializeComponent();
        }

        #region Properties

        /// <summary>
        /// Bare report file name for the current run, set by cmdRun_Click before the runner is
        /// prepared.
        /// </summary>
        private string FileName { get; set; }

        /// <summary>
        /// Folder setting and file name are joined as plain strings with no separator added, so the
        /// folder value must end with one for the file to land inside that folder.
        /// </summary>
        private string FullFileName
        {
            get { return ConfigurationSettings.EllaVanChangeReporterReportFolderPath + FileName; }
        }

        public ProviderReference ProviderReference { get; private set; }

        #endregion

        # region Event

        #region SharedMemmory Infos

        private delegate void UpdateProgressDelegate(int value, string status, int pb_min, int pb_max, string pbStyle);

        /// <summary>
        /// Applies one progress snapshot on the UI thread. Minimum and Maximum are set before Value
        /// because ProgressBar rejects a Value outside its current range with
        /// ArgumentOutOfRangeException; moving from 0..100 to 0..500 with value 300 works only in
        /// this order.
        /// </summary>
        private void Set_Progress_and_Status(int value, string status, int pb_min, int pb_max, string pbStyle)
        {
            ProgressBarStyle pb_style = SharedMemoryClass.GetPbStyle(pbStyle);

            statusProgressBar.Style = pb_style;
            statusProgressBar.Minimum = pb_min;
            statusProgressBar.Maximum = pb_max;
            statusProgressBar.Value = value;
            // A status of spaces only counts as empty, so the label falls back to
            // DefaultStatusText instead of going blank.
            if (!String.IsNullOrEmpty(status.Trim()))
            {
                _lblProcName.Text = status;
            }
            else
            {
                _lblProcName.Text = DefaultStatusText;
            }
        }

        private delegate void GenerationFinishedDelegate(ReportResultEventArgs e);

        /// <summary>
        /// Runs on the UI thread once the report ends, whatever the outcome. Clearing
        /// Check_Progress_and_Status undoes the flag cmdRun_Click raised before starting the
        /// threads.
        /// </summary>
        private void actionsWhenPrepared_Report_finished(ReportResultEventArgs e)
        {
            ReportGenerator.Check_Progress_and_Status = false;

            // isxod carries the outcome: true fills the bar to Maximum with the success text,
            // false drops it to Minimum with the failure text.
            if (e.isxod)
            {
                _lblProcName.Text = ResourceStrings.GetLocalizedText08();
                statusProgressBar.Value = statusProgressBar.Maximum;
            }
            else
            {
                _lblProcName.Text = ResourceStrings.GetLocalizedText09();
                statusProgressBar.Value = statusProgressBar.Minimum;
            }

            Cursor.Current = Cursors.Default;
            cmdRun.Enabled = true;
            // Cancel is kept the inverse of Run, as in cmdRun_Click, so only one of the two
            // buttons is usable at a time.
            cmdCancel.Enabled = !cmdRun.Enabled;
            _lblProcName.Hide();

            // The report viewer opens only when the runner itself reports Success; the outcome
            // flag in e alone does not trigger it.
            if (_variableReportRunner.Status == SessionReportRunnerStatus.Success)
            {
                OpenReports();
            }

            // Resetting to Blocks takes the bar out of any other style that a progress update may
            // have set.
            statusProgressBar.Style = ProgressBarStyle.Blocks;
            statusProgressBar.Refresh();
        }

        /// <summary>
        /// Progress handler raised by the listener's ReportGenerator. From the listener thread it
        /// passes every field of the event through Invoke into Set_Progress_and_Status; Invoke
        /// blocks the listener until the UI thread has applied the update.
        /// </summary>
        private void actionswhenhandlefilewriting_PB_percentCompletedChanged(object sender, PercentCompletedEventArgs reportSharedMemoryPbEventArgs)
        {
            if (InvokeRequired)
            {
                UpdateProgressDelegate spc = Set_Progress_and_Status;
                Invoke(spc,
                    new object[]
                        {
							reportSharedMemoryPbEventArgs.PercentCompleted,
							reportSharedMemoryPbEventArgs.Status,
							reportSharedMemoryPbEventArgs.PB_min,
							reportSharedMemoryPbEventArgs.PB_max,
							reportSharedMemoryPbEventArgs.pbStyle
                        });
            }
            else
                Set_Progress_and_Status(reportSharedMemoryPbEventArgs.PB_min, GenericText, 0, 100, string.Empty);
        }

        /// <summary>
        /// Entry point for the end-of-report notification, called from the reporting thread and
        /// from cancel on the UI thread; InvokeRequired decides whether the call is marshaled.
        /// </summary>
        public void ActionsWhenGeneratingFinished(object sender, ReportResultEventArgs e)
        {
            if (InvokeRequired)
            {
                GenerationFinishedDelegate ms = actionsWhenPrepared_Report_finished;
                Invoke(ms,
                       new object[]
                        {
							e
                        });
            }
            else
                actionsWhenPrepared_Report_finished(e);
        }

        /// <summary>
        /// Body of progressListenerThread. Builds a fresh ReportGenerator, gives it the values
        /// Shared_Methods.GetProviderVariable returns for _providerEnum, subscribes the progress
        /// handler and then calls Progressed_Reporting on this thread.
        /// </summary>
        public void RunPbListener()
        {
            ReportGenerator actionswhenhandlefilewriting = new ReportGenerator();
            actionswhenhandlefilewriting.FrequencyOfQueryToPB = 1500;

            actionswhenhandlefilewriting.pbar_values = Shared_Methods.GetProviderVariable(_providerEnum);

            // The handler is attached before Progressed_Reporting starts, otherwise changes raised
            // early would reach no subscriber.
            actionswhenhandlefilewriting.PercentCompletedChanged += actionswhenhandlefilewriting_PB_percentCompletedChanged;
            actionswhenhandlefilewriting.Progressed_Reporting();

        }

        #endregion

        /// <summary>
        /// Body of reportingThread. When Run throws, a false notification is raised here. When
        /// cancel aborts this thread, nothing is raised here, and cancel raises its own false
        /// notification.
        /// </summary>
        public void ReportingVoidForThread()
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                _variableReportRunner.Run();
                ActionsWhenGeneratingFinished(this, new ReportResultEventArgs(true));
            }
            catch (ThreadAbortException)
            { }
            catch
            {
                // The inner try keeps a failure while announcing the failure from escaping the
                // thread body.
                try { ActionsWhenGeneratingFinished(this, new ReportResultEventArgs(false)); } catch { }
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }
        #endregion

        #region Prov

        /// <summary>
        /// Casts the configurator to its concrete type, reads the ProviderOrder of the
        /// MetaProviders entry keyed by the given name, and converts that number with
        /// Shared_Methods.GetProviderEnumByOrder. A configurator of another type fails the cast
        /// with InvalidCastException.
        /// </summary>
        public eSessionProvider GetProviderTypeEnum(string provDisplayName)
        {
            int providerOrderNumber = ((ChangeReporterConfigurator.ChangeReporterConfigurator)ProviderReference.ChangeReporterConfigurator).MetaProviders[provDisplayName].ProviderOrder;
            return Shared_Methods.GetProviderEnumByOrder(providerOrderNumber);
        }

        #endregion

        #region Interface Methods

        /// <summary>
        /// Must run before Run. On failure an error box is shown and _providerEnum keeps its
        /// previous value, the enum's default on a fresh control.
        /// </summary>
        public void Initialize(ProviderReference lclProviderReference)
        {
            try
            {
                ProviderReference = lclProviderReference;
                _providerEnum = GetProviderTypeEnum(ProviderReference.ProviderName);
            }
            catch (Exception ex)
            {
                ErrorHandlerHelper.ErrorBox(ResourcesEx.CannotOpenDialogMessage, ex, this);
            }
        }

        #endregion

        #region Action Part

        private void cmdCancel_Click(object e, EventArgs s)
        {
            cancel();
        }

        /// <summary>
        /// The file name is computed before PrepareDataReportRunner because the runner is
        /// initialized with FullFileName, and the buttons and static flag are set before either
        /// thread starts.
        /// </summary>
        private void cmdRun_Click()
        {
            statusProgressBar.Value = statusProgressBar.Minimum;
            try
            {
                Cursor.Current = Cursors.WaitCursor;

                FileName = ProvideReportFileName();

                PrepareDataReportRunner(ProviderReference.ManagedObjectName);

                progressListenerThread = null;
                reportingThread = null;

                _lblProcName.Show();

                try
                {
                    progressListenerThread = new Thread(RunPbListener);
                    reportingThread = new Thread(ReportingVoidForThread);

                    // Raised before the threads start; the finish handler clears it again.
                    ReportGenerator.Check_Progress_and_Status = true;

                    _lblProcName.Text = ResourceStrings.GetLocalizedText10();

                    cmdRun.Enabled = false;
                    cmdCancel.Enabled = !cmdRun.Enabled;

                    // The reporting thread starts first; if either Start throws, the inner catch
                    // restores the buttons and hides the status label.
                    reportingThread.Start();
                    progressListenerThread.Start();
                }
                catch
                {
                    cmdRun.Enabled = true;
                    cmdCancel.Enabled = !cmdRun.Enabled;
                    _lblProcName.Hide();
                }

            }
            catch (Exception ex)
            {
                // Failures before the threads are created, such as building the file name or
                // preparing the runner, are only traced and leave the buttons unchanged.
                Trace.TraceError("[PEN Provider] Error: " + ex);
            }
        }

        /// <summary>
        /// Asks the provider for a new runner bound to ProviderReference and initializes it with
        /// the output path and object path; both time arguments take DateTime.Now at that moment.
        /// </summary>
        private void PrepareDataReportRunner(string objectPath)
        {
            _variableReportRunner = ProviderReference.ProviderInterfaces.Provider.
                    InitializeSessionReportRunner(ProviderReference);

            _variableReportRunner.Initialize(null, null, FullFileName, DateTime.Now, DateTime.Now, objectPath);
        }

        /// <summary>
        /// Steps run in order: abort the reporting thread, kill the PEN session process, abort the
        /// listener, stop the runner, then raise the failed finish that re-enables Run. Any
        /// exception skips the remaining steps, including that finish, and shows an error box
        /// instead.
        /// </summary>
        private void cancel()
        {
            try
            {
                reportingThread.Abort();
                // kill process
                Shared_Methods.Kill_Session_Process(eSessionProvider.PEN_Provider);

                progressListenerThread.Abort();
                _variableReportRunner.Stop();

                ActionsWhenGeneratingFinished(this, new ReportResultEventArgs(false));
                reportingThread = null;
                progressListenerThread = null;
            }
            catch (Exception ex)
            {
                ErrorHandlerHelper.ErrorBox(ResourcesEx.CannotRunCommandMessage, ex, this);
            }
        }


        /// <summary>
        /// Hands the full path of the finished file to Reporting.ReportViewApplicationRun; errors
        /// become an error box rather than escaping the UI thread.
        /// </summary>
        private void OpenReports()
        {
            try
            {
                Reporting.ReportViewApplicationRun(FullFileName);
            }
            catch (Exception ex)
            {
                ErrorHandlerHelper.ErrorBox(ResourcesEx.CannotRunCommandMessage, ex, this);
            }
        }

        /// <summary>
        /// Joins display name, separator, an underscore, the current time and the provider's
        /// extension, then cleans the result; a joined text of P_a/b 10:30:00.x comes out as P_ab
        /// 10-30-00.x.
        /// </summary>
        private string ProvideReportFileName()
        {
            eSessionProvider providerType = GetProviderTypeEnum(ProviderReference.ProviderName);
            string ext = Reporting.GetReportFileNameExtension(providerType);
            string provName = ProviderReference.ProviderDisplayName;
            // Fallback name, kept only if building the time-stamped name throws.
            string FileName = provName + ".XML" + ext;

            try
            {
                // DateTime.Now is converted with the current culture's format, so the text and
                // which characters get stripped vary with machine settings.
                string dispStr = "_" + DateTime.Now;
                FileName = provName + FileNameDateSeparator + dispStr + ext;
            }
            catch
            { }

            // Characters not allowed in Windows file names are removed, except the colon, which
            // becomes a hyphen so the time parts stay apart.
            FileName = FileName.Replace("/", String.Empty);
            FileName = FileName.Replace(@"\", String.Empty);
            FileName = FileName.Replace(":", "-");
            FileName = FileName.Replace("*", String.Empty);
            FileName = FileName.Replace("?", String.Empty);
            FileName = FileName.Replace("\"", String.Empty);
            FileName = FileName.Replace("<", String.Empty);
            FileName = FileName.Replace(">", String.Empty);
            FileName = FileName.Replace("|", String.Empty);

            return FileName;
        }
        #endregion
    }
}
