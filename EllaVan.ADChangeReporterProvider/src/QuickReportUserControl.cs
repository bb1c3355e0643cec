/*
 * Lists the stored AD snapshot times for one managed object and lets the user pick a From and a To
 * point, each with a date picker and a time picker. It then generates a comparison report on
 * background threads. Initialize stores the provider reference and loads the snapshot list, and
 * the count decides whether the selection panel, a single-snapshot info message or a no-data
 * message is shown. OK snaps the picked times to stored snapshots, builds a session report runner
 * whose output path comes from the picked times, and starts one thread for the runner and one for
 * progress. The runner thread and Cancel both end in ActionsWhenGeneratingFinished, which marshals
 * to the UI thread and returns the buttons to idle.
 */
#region Using
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;


using sessioninterfaces;
using ADCRLib;
using EllaVan.ChangeReporterConfigurator;
using EllaVanLib;
using EllaVan.SnapInLib;
using EllaVanLib.SharedMemory;
#endregion

namespace EllaVan.ADChangeReporterProvider
{
    /// <summary>
    /// Implements IQuickReportControl so a host can call Initialize and read ProviderReference. It
    /// implements INotifier so the edit link can ask the host to act on this provider.
    /// </summary>
    public class QuickReportUserControl : System.Windows.Forms.UserControl, EllaVan.ChangeReporterConfigurator.IQuickReportControl, INotifier
    {
        #region Fields        

        /// <summary>
        /// Cast directly from ProviderOrder in Initialize; RunPBListener uses it to fetch the
        /// progress variables for this provider.
        /// </summary>
        eSessionProvider _sessionProviderType;
        IChangeReporterSessionProvider _sessionProvider;
        /// <summary>
        /// Replaced by SetSession on every OK. The worker thread, Cancel and the finish handler all
        /// read it, so they depend on a report having been started.
        /// </summary>
        IChangeReporterSessionReportRunner m_runner;
        ProviderReference _providerReference;
        IChangeReporterSession _selectedSession;
        /// <summary>
        /// Snapshot times from LoadAllGeneratedSessions, sorted ascending before use. The last two
        /// become the default To and From, and the whole list is what FromSession and ToSession
        /// match picked times against.
        /// </summary>
        List<DateTime> sessions = new List<DateTime>();
        /// <summary>
        /// Set under lock by Cancel and cleared at the start of each run. While it is true,
        /// SetProgressValues drops updates, so a late callback cannot redraw the bar after a
        /// cancel.
        /// </summary>
        private bool FullReportingCanceled;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lbl_Title;
        private System.Windows.Forms.PictureBox picBoxPolygon;
        private System.Windows.Forms.Label lbl_Line;
        private System.Windows.Forms.Label lbl_ProgressStatus;
        private System.Windows.Forms.ProgressBar progressBar_SeveringData;
        private System.Windows.Forms.LinkLabel lk_AllReports;
        private System.Windows.Forms.Button btn_Cancel;
        private System.Windows.Forms.Button btn_OK;
        private System.Windows.Forms.DateTimePicker dtpDateSnapshot_1;
        private System.Windows.Forms.DateTimePicker dtpDateSnapshot_2;
        private System.Windows.Forms.Label lbl_To;
        private System.Windows.Forms.Label lbl_From;
        private System.Windows.Forms.Label lbl_SessionGroup;
        private System.Windows.Forms.DateTimePicker dtpTimeSnapshot_1;
        private System.Windows.Forms.DateTimePicker dtpTimeSnapshot_2;
        private System.Windows.Forms.Label lbl_NoData;
        private System.Windows.Forms.PictureBox picBoxInfo;
        private System.Windows.Forms.Label lbl_Info;
        private System.Windows.Forms.Label lbl_SessionDescription;
        private System.Windows.Forms.LinkLabel linkLbl_Edit;
      
        #endregion

        #region Initialization procedures

        public QuickReportUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reads snapshots for the managed object from the configured store path plus an "\AD"
        /// subfolder. A read error shows the no-data state and the message, then returns before the
        /// pickers are touched. One snapshot shows the info panel, and two or more show the
        /// selection panel.
        /// </summary>
        private void LoadAllGeneratedSessions()
        {
           // The cast to the concrete configurator class sits outside the try, so a failure here
           // propagates to the catch in Initialize rather than the one below.
           string fileDirectory = ((EllaVan.ChangeReporterConfigurator.ChangeReporterConfigurator)(((IQuickReportControl)this).ProviderReference.ChangeReporterConfigurator)).Configuration.Settings.RepositorySettings.StoreDataPath + @"\AD";
           try
           {
               sessions = ADSnaps_Shared_functions.GetAvailableSnapshots(fileDirectory,
                   ProviderReference.ManagedObjectDisplayName);               
           }
           catch (Exception ex)
           {
               ShowNoSessionsState();
               MessageBox.Show(this, ex.Message, ResourcesEx.MessageBoxCaption,
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
               return;
           }

           if (sessions.Count > 0)
            {
                sessions.Sort();
                // A single snapshot cannot form a From/To pair, so the selection controls stay
                // hidden and the info text explains this instead.
                if (sessions.Count < 2)
                    ChangeStateReportControls(true);
                else
                    ShowSessionSelection();
            }
            else
            {
                ShowNoSessionsState();
            }
           // Runs on every path except the read error, so the pickers get their defaults for the
           // count just loaded.
           ChangeDatePickersValue();
            
        }
     
        private void SetNotSetedUi()
        {
            lbl_SessionGroup.Visible = false;
            lbl_From.Visible = false;
            dtpDateSnapshot_1.Visible = false;
            dtpTimeSnapshot_1.Visible = false;
            lbl_To.Visible = false;
            dtpDateSnapshot_2.Visible = false;
            dtpTimeSnapshot_2.Visible = false;
            lk_AllReports.Hide();
        }

        private void ShowNoSessionsState()
        {
            ChangeStateReportControls(false);
        }

        /// <summary>
        /// Toggles the selection, button and progress controls as one group. The no-data label, the
        /// info label and the report link are left to the callers.
        /// </summary>
        private void ChangeStateDataControls(bool state)
        {
            lbl_SessionGroup.Visible = state;
            lbl_From.Visible = state;
            dtpDateSnapshot_1.Visible = state;
            dtpTimeSnapshot_1.Visible = state;
            lbl_To.Visible = state;
            dtpDateSnapshot_2.Visible = state;
            dtpTimeSnapshot_2.Visible = state;
            linkLbl_Edit.Visible = state;
            btn_OK.Visible = state;
            btn_Cancel.Visible = state;
            lbl_ProgressStatus.Visible = state;
            progressBar_SeveringData.Visible = state;
        }

        /// <summary>
        /// ChangeStateReportControls is called with true only for exactly one snapshot. Either way,
        /// the selection group is hidden and the panel shrinks to 120 or keeps 434, the designer
        /// height.
        /// </summary>
        private void ChangeStateReportControls(bool hasSession)
        {
            ChangeStateDataControls(false);

            if (!hasSession)
            {
                lbl_NoData.Visible = true;
                lbl_Info.Visible = false;
                this.Height = 120;
            }
            else
            {
                lbl_NoData.Visible = false;
                lbl_Info.Visible = true;
                this.Height = 434;
            }
            picBoxPolygon.Hide();
            picBoxInfo.Show();
        }

        /// <summary>
        /// Does not change Height, so the panel keeps its designer size of 434 while the pickers
        /// are shown.
        /// </summary>
        private void ShowSessionSelection()
        {
            ChangeStateDataControls(true);
            lbl_NoData.Visible = false;
            lbl_Info.Visible = false;
            picBoxPolygon.Show();
            picBoxInfo.Hide();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Looks up the meta provider by its display name in the configurator and maps that
        /// provider's ProviderOrder to the enum through Shared_Methods. Initialize, by contrast,
        /// casts the order directly.
        /// </summary>
        public eSessionProvider GetProviderTypeEnum(string prov_display_name)
        {
            int prov_order = ((EllaVan.ChangeReporterConfigurator.ChangeReporterConfigurator)ProviderReference.ChangeReporterConfigurator).
                  MetaProviders[prov_display_name].ProviderOrder;

            return Shared_Methods.GetProviderEnumByOrder(prov_order);
        }
  

        /// <summary>
        /// Before Initialize has run, sessions is empty, so this sets the yesterday/now defaults.
        /// After loading, it reapplies the last-two-snapshot defaults.
        /// </summary>
        private void QuickReportUserControl_Load(object sender, EventArgs e)
        {
            ChangeDatePickersValue();
        }

        /// <summary>
        /// With fewer than two snapshots, From is now minus one day and To is now. Otherwise the
        /// last two sorted snapshots are used, converted with ToLocalTime; for example, 1, 2 and 3
        /// Mar at 10:00 give From 2 Mar and To 3 Mar. This is skipped while OK is disabled, so a
        /// running report keeps its selection.
        /// </summary>
        private void ChangeDatePickersValue()
        {
            if (sessions.Count < 2)
            {
                dtpDateSnapshot_1.Value = DateTime.Now.AddDays(-1);
                dtpTimeSnapshot_1.Value = DateTime.Now.AddDays(-1);
                dtpDateSnapshot_2.Value = DateTime.Now;
                dtpTimeSnapshot_2.Value = DateTime.Now;
                return;
            }
            else
            {
                if (btn_OK.Enabled)
                {
                    sessions.Sort();
                    dtpDateSnapshot_2.Value = sessions[sessions.Count - 1].ToLocalTime();
                    dtpTimeSnapshot_2.Value = sessions[sessions.Count - 1].ToLocalTime();
                    dtpDateSnapshot_1.Value = sessions[sessions.Count - 2].ToLocalTime();
                    dtpTimeSnapshot_1.Value = sessions[sessions.Count - 2].ToLocalTime();
                }
            }
        }

        /// <summary>
        /// Merges the day from the date picker with the clock from the time picker into the date
        /// picker. For example, 5 Mar 14:22:31.500 with time 09:15:00 first becomes 5 Mar
        /// 00:00:00.000 and then 5 Mar 09:15:00. Sub-millisecond ticks are not removed.
        /// </summary>
        private void StandardizeSelectedDateToTime1()
        {
            DateTime dtFrom = dtpDateSnapshot_1.Value;
            DateTime dtTime = dtpTimeSnapshot_1.Value;

            dtFrom = dtFrom.AddHours(-dtFrom.Hour);
            dtFrom = dtFrom.AddMilliseconds(-dtFrom.Millisecond);
            dtFrom = dtFrom.AddSeconds(-dtFrom.Second);
            dtFrom = dtFrom.AddMinutes(-dtFrom.Minute);
            dtFrom = dtFrom.AddSeconds(dtTime.Second);
            dtFrom = dtFrom.AddMinutes(dtTime.Minute);
            dtFrom = dtFrom.AddHours(dtTime.Hour);

            dtpDateSnapshot_1.Value = dtFrom;
            
        }
        /// <summary>
        /// Same merge for the To pickers, writing the result back to dtpDateSnapshot_2.
        /// </summary>
        private void StandardizeSelectedDateToTime2()
        {
            DateTime dtFrom = dtpDateSnapshot_2.Value;
            DateTime dtTime = dtpTimeSnapshot_2.Value;

            dtFrom = dtFrom.AddHours(-dtFrom.Hour);
            dtFrom = dtFrom.AddMilliseconds(-dtFrom.Millisecond);
            dtFrom = dtFrom.AddSeconds(-dtFrom.Second);
            dtFrom = dtFrom.AddMinutes(-dtFrom.Minute);
            dtFrom = dtFrom.AddSeconds(dtTime.Second);
            dtFrom = dtFrom.AddMinutes(dtTime.Minute);
            dtFrom = dtFrom.AddHours(dtTime.Hour);

            dtpDateSnapshot_2.Value = dtFrom;
            
        }

        private void RunSessionReport()
        {
            // Cleared first so progress updates from this run are not dropped by a cancel flag
            // left over from an earlier run.
            FullReportingCanceled = false;
            DateTime LastReportProcessingPeriodStart = DateTime.MinValue;
            DateTime LastReportProcessingPeriodEnd = DateTime.MinValue;

            progressBar_SeveringData.Value = progressBar_SeveringData.Minimum;
            // Both merges must happen before the snapshot lookup and before reportFileName is
            // read, because both use the date picker values only.
            StandardizeSelectedDateToTime1();
            StandardizeSelectedDateToTime2();

            // Maps the picked From and To times to snapshot times in the list. DateTime.MinValue
            // is treated below as "no matching snapshot".
            LastReportProcessingPeriodStart = ADCRLib.ADHocReportingSupport.FromSession(sessions, dtpDateSnapshot_1.Value);
            LastReportProcessingPeriodEnd = ADCRLib.ADHocReportingSupport.ToSession(sessions, dtpDateSnapshot_2.Value);

            try
            {
                // Rejects the selection if either side has no match, if both sides match the same
                // snapshot, or if the matched start is after the matched end while the picked From
                // is still before To. The thrown exception only routes to the catch, which shows
                // SessionNotSelected and stops before anything is started.
                if (LastReportProcessingPeriodStart == DateTime.MinValue ||
                    LastReportProcessingPeriodEnd == DateTime.MinValue ||
                    LastReportProcessingPeriodStart == LastReportProcessingPeriodEnd ||
                    (LastReportProcessingPeriodStart > LastReportProcessingPeriodEnd && dtpDateSnapshot_1.Value < dtpDateSnapshot_2.Value)
                    )
                {
                    throw new ArgumentException();
                }
            }
            catch
            {
                MessageBox.Show(this, Notices.SessionNotSelected, ResourcesEx.MessageBoxCaption,
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            
            try
            {
                Cursor.Current = Cursors.WaitCursor;

                try
                {
                    // Passed to the runner as its custom collection, carrying the AD provider and
                    // the managed object display name.
                    ReportData r = new ReportData();
                    
                    {
                     
                        r.provider = eSessionProvider.AD;
                        r.DCname = _providerReference.ManagedObjectDisplayName;

                        // The session objects carry the matched snapshot times, while the picked
                        // times go to SetSession separately as UTC.
                        ADCRLib.one_session one_session_from = new ADCRLib.one_session();
                        one_session_from.Provider = r.provider;
                        one_session_from.DateTimeGenerated = LastReportProcessingPeriodStart;

                        ADCRLib.one_session one_session_to = new ADCRLib.one_session();
                        one_session_to.Provider = r.provider;
                        one_session_to.DateTimeGenerated = LastReportProcessingPeriodEnd;
                        // Creates m_runner and reads reportFileName from the current picker
                        // values, so the output path is fixed at this point.
                        SetSession(one_session_from, one_session_to, dtpDateSnapshot_1.Value.ToUniversalTime(), dtpDateSnapshot_2.Value.ToUniversalTime(), r);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, ex.Message, ResourcesEx.MessageBoxCaption,
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
               
                thListen = null;
                th1 = null;
                lbl_ProgressStatus.Show();

                try
                {
                    // th1 runs m_runner.Run, and thListen runs the ReportGenerator progress loop
                    // that raises PercentCompletedChanged.
                    thListen = new Thread(RunPBListener);
                    th1 = new Thread(ReportingVoidForThread);
                    // A static flag set true before either thread starts; Cancel and the finish
                    // handler set it back to false.
                    ReportGenerator.Check_Progress_and_Status = true;

                    lbl_ProgressStatus.Text = ResourcesAD.WaitMessage;
                    // While a report runs, OK is disabled, Cancel is enabled as its opposite, and
                    // the link is disabled; ChangeDatePickersValue also checks OK to avoid
                    // overwriting the selection.
                    btn_OK.Enabled = false;
                    btn_Cancel.Enabled = !btn_OK.Enabled;
                    lk_AllReports.Enabled = false;
                    th1.Start();
                    thListen.Start();

                }
                catch
                {
                    // If a thread fails to start, the buttons return to idle and the status label
                    // is hidden again.
                    btn_OK.Enabled = true;
                    btn_Cancel.Enabled = !btn_OK.Enabled;
                    lbl_ProgressStatus.Hide();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Asks the provider interface for a runner bound to this reference. It then initializes
        /// the runner with both sessions, the target file path, the UTC window and the report data.
        /// </summary>
        void SetSession(IChangeReporterSession one_session_from, IChangeReporterSession one_session_to, DateTime from, DateTime to, object custom_collection)
        {
            m_runner = _providerReference.ProviderInterfaces.Provider.InitializeSessionReportRunner(_providerReference);
            m_runner.Initialize(one_session_from, one_session_to, reportFileName, from, to, custom_collection);
        }
      

        private bool CheckSnapshotsGroup()
        {
            return true;
        }

        Thread th1;
        Thread thListen;
        private void CheckAndDoTimeEqual(ref IChangeReporterSession one_session_from, ref IChangeReporterSession one_session_to,
            ref DateTime from, ref DateTime to, ref object custom_collection)
        {
            if (one_session_from != null && one_session_to != null &&
                _selectedSession.ParameterStyle == ProviderParameterStyle.AsISSNUM)
            {
                TakeTheSameTimePeriod(one_session_from, one_session_to, ref from, ref to);
            }
        }

        private void TakeTheSameTimePeriod(IChangeReporterSession one_session_from, IChangeReporterSession one_session_to,
            ref DateTime from, ref DateTime to)
        {
            if (dtpDateSnapshot_2.Value != one_session_to.DateTimeGenerated ||
                one_session_from.DateTimeGenerated != dtpDateSnapshot_1.Value)
            {
                from = dtpDateSnapshot_1.Value;
                to = dtpDateSnapshot_2.Value;
            }
        }

        /// <summary>
        /// Under the lock, sets the cancel flag and clears the static progress flag, then aborts
        /// both threads and stops the runner. The finish path runs here on the UI thread with a
        /// false result, because th1's abort handler raises no notification. Any failure is shown
        /// through ErrorBox.
        /// </summary>
        private void btn_Cancel_Click(object sender, EventArgs e)
        {
            try
            {
                lock (this)
                {
                    this.FullReportingCanceled = true;
                    ReportGenerator.Check_Progress_and_Status = false;
                }
                th1.Abort();
                thListen.Abort();
                m_runner.Stop();


                ActionsWhenGeneratingFinished(this, new ReportResultEventArgs(false));

                thListen = null;
                th1 = null;
            }
            catch (Exception ex)
            {
                ErrorHandlerHelper.ErrorBox(ResourcesEx.CannotRunCommandMessage, ex, this);
            }
        }

        private void btn_OK_Click(object sender, EventArgs e)
        {
            RunSessionReport();
        }

        /// <summary>
        /// Builds "display name - from - to" plus the provider's report extension, with both
        /// periods formatted by AD_Utils. If that formatting throws, the name falls back to the
        /// display name plus SqlDataReporting. Characters that Windows does not allow in file names
        /// are then removed, except '|', which becomes '_'; for example, "corp|east" gives
        /// "corp_east".
        /// </summary>
        private string CreateReportName()
        {
            eSessionProvider enumProv = GetProviderTypeEnum(ProviderReference.ProviderName);

            string ext = Reporting.GetReportFileNameExtension(enumProv);
            string provider = ProviderReference.ProviderDisplayName;
            string fileName = provider + " - " + ResourcesEx.SqlDataReporting + ext;

            try
            {
                string period1 = AD_Utils.ConstructFileName(dtpDateSnapshot_1.Value);
                string period2 = AD_Utils.ConstructFileName(dtpDateSnapshot_2.Value);
                string period = period1 + " - " + period2;
                fileName = provider + " - " + period + ext;
            }
            catch { }

            fileName = fileName.Replace(@"\", string.Empty);
            fileName = fileName.Replace(@"/", string.Empty);
            fileName = fileName.Replace(@"|", "_");
            fileName = fileName.Replace(@":", string.Empty);
            fileName = fileName.Replace(@"*", string.Empty);
            fileName = fileName.Replace(@"?", string.Empty);
            fileName = fileName.Replace(@"""", string.Empty);
            fileName = fileName.Replace(@"<", string.Empty);
            fileName = fileName.Replace(@">", string.Empty);

            return fileName;
        }

        /// <summary>
        /// Recomputed on each read from the current picker values. The run, the view link and the
        /// finish handler each read it, so they agree only if the pickers have not changed in
        /// between.
        /// </summary>
        private string reportFileName
        {
            get
            {
                string fullFileName = Reporting.ReportFilePath(ConfigurationSettings.EllaVanChangeReporterReportFolderPath, _providerReference.ProviderDisplayName, this.CreateReportName());
                return fullFileName;
            }
        }

        /// <summary>
        /// Merges the pickers first so the computed path matches the selection. If no report file
        /// exists, it clicks OK to generate one and returns. Otherwise it opens the file in the
        /// report viewer and shows any error. The loop body runs once.
        /// </summary>
        private void lk_AllReports_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            for (int i = 0; i < 1; i++)
            {
              
                StandardizeSelectedDateToTime1();
                StandardizeSelectedDateToTime2();

                if (!System.IO.File.Exists(reportFileName))
                {
                    try
                    {
                        btn_OK.PerformClick();
                    }
                    catch { }
                    return;
                }

                try
                {
                    Reporting.ReportViewApplicationRun(reportFileName);
                }
                catch (Exception ex)
                {
                    ErrorHandlerHelper.ErrorBox(ResourcesEx.CannotRunCommandMessage, ex, this);
                }
                break;
            }
        }
        
        /// <summary>
        /// Runs on the UI thread and ignores updates after a cancel. The style is assigned only
        /// when it differs. Minimum and Maximum are set before Value, because ProgressBar rejects a
        /// Value outside its range. A blank or whitespace status is shown as "...".
        /// </summary>
        private void SetProgressValues(int PercentCompleted, string Status, int PB_min, int PB_max, string PB_style)
        {
            if (FullReportingCanceled) return;

            #region Change ProgressBar style

            ProgressBarStyle progressBarStyle = SharedMemoryClass.GetPbStyle(PB_style);

            if (progressBar_SeveringData.Style != progressBarStyle) progressBar_SeveringData.Style = progressBarStyle;

            #endregion


            progressBar_SeveringData.Minimum = PB_min;
            progressBar_SeveringData.Maximum = PB_max;
            progressBar_SeveringData.Value = PercentCompleted;

            if (string.IsNullOrEmpty(Status.Trim()))
                Status = "...";
            lbl_ProgressStatus.Text = Status;

        }

        // Delegate necessary for thread safety
        private delegate void SetPBValues(int PercentCompleted,
        string Status,
        int PB_min,
        int PB_max,
        string PB_style);



        /// <summary>
        /// Progress events from the listener thread are marshalled with their own values; Invoke
        /// blocks that thread until the UI applies them. When already on the UI thread, the event's
        /// fields are ignored in favor of SavingDataMessage, range 0 to 100 and an empty style.
        /// </summary>
        private void OnPercentCompletedChanged(object sender, PercentCompletedEventArgs e)
        {
            if (this.InvokeRequired == true)
            {
                SetPBValues d = new SetPBValues(SetProgressValues);

                this.Invoke(d, new object[] { e.PercentCompleted, e.Status, e.PB_min, e.PB_max, e.pbStyle });

            }
            else SetProgressValues(e.PercentCompleted, ResourcesAD.SavingDataMessage, 0, 100, string.Empty);

        }



        /// <summary>
        /// Called from th1 on success or failure and from Cancel on the UI thread, so it marshals only when
        /// needed.
        /// </summary>
        public void ActionsWhenGeneratingFinished(object sender, ReportResultEventArgs e)
        {
            if (this.InvokeRequired == true)
            {
                GenerateFinished d = new GenerateFinished(ActionsWhenGeneratingFinished_thatSafe);

                // Invoke is synchronous, so th1 waits until the UI thread has reset the panel
                // before it returns.
                this.Invoke(d, new object[] {e });

            }
            else ActionsWhenGeneratingFinished_thatSafe(e);
        }

        // Delegate necessary for thread safety
        private delegate void GenerateFinished(ReportResultEventArgs e);
        /// <summary>
        /// Runs on thListen. It subscribes to PercentCompletedChanged before starting
        /// Progressed_Reporting, so updates raised by that call reach the panel.
        /// </summary>
        public void RunPBListener()
        {
            ReportGenerator reporter = new ReportGenerator();
            
            {

                reporter.FrequencyOfQueryToPB = 0;

                reporter.pbar_values = Shared_Methods.GetProviderVariable(_sessionProviderType);


                reporter.PercentCompletedChanged += OnPercentCompletedChanged;

                reporter.Progressed_Reporting();
            }
        }

        /// <summary>
        /// Runs on th1. If Run throws, an unsuccessful finish notification is raised from this
        /// thread; an abort from Cancel raises none here.
        /// </summary>
        public void ReportingVoidForThread()
        {
            try
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

                m_runner.Run();
                // Reached only if Run returns without throwing, so success is reported after the
                // runner itself has finished.
                ActionsWhenGeneratingFinished(this, new ReportResultEventArgs(true));
            }
            catch (ThreadAbortException)
            {
            }
            catch
            {
                try { ActionsWhenGeneratingFinished(this, new ReportResultEventArgs(false)); } catch { }
            }
            finally { System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default; }

        }

        /// <summary>
        /// Returns the panel to idle: OK and the report link are enabled again and Cancel is
        /// disabled. When the runner ends as Failed and a report file exists, the view-report link
        /// handler is invoked to open it.
        /// </summary>
        private void ActionsWhenGeneratingFinished_thatSafe(ReportResultEventArgs e)
        {
            // Cleared here as well as in Cancel, so the static flag is false after every finish
            // path.
            ReportGenerator.Check_Progress_and_Status = false;
            lbl_ProgressStatus.Text = (e.isxod == true) ? ResourcesAD.GenerationFinished : ResourcesAD.IrregularEnding;
            Cursor.Current = Cursors.Default;
            btn_OK.Enabled = true;

            lk_AllReports.Enabled = true;
            btn_Cancel.Enabled = !btn_OK.Enabled;
           
            lbl_ProgressStatus.Hide();

            if (m_runner.Status == SessionReportRunnerStatus.Completed)
            {
            }
            else if (m_runner.Status == SessionReportRunnerStatus.InProcess)
            {
            }
            else if (m_runner.Status == SessionReportRunnerStatus.Failed)
            {
                // Opens only an existing file, so the link handler takes its view branch rather
                // than clicking OK again. The path is recomputed from the pickers at this moment.
                if (System.IO.File.Exists(reportFileName))
                    lk_AllReports_LinkClicked(null, null);
            }

            // Reset status
            progressBar_SeveringData.Style = ProgressBarStyle.Blocks;
            // Minimum is whatever the last progress update set, so this is not necessarily zero.
            progressBar_SeveringData.Value = progressBar_SeveringData.Minimum;
            progressBar_SeveringData.Refresh();

        }

        /// <summary>
        /// Handle interface methods
        /// </summary>
        public void Initialize(ProviderReference providerReference)
        {
            try
            {
                _providerReference = providerReference;
                // Casts the provider order straight to the enum. Errors escaping
                // LoadAllGeneratedSessions, such as the configurator cast, are shown with
                // CannotOpenDialogMessage.
                _sessionProviderType = (eSessionProvider)providerReference.ProviderOrder;
                LoadAllGeneratedSessions();
            }
            catch (Exception ex)
            {
                ErrorHandlerHelper.ErrorBox(ResourcesEx.CannotOpenDialogMessage, ex, this);
            }
        }

        #endregion


        /// <summary>
        /// Null until Initialize has run, and the load and report methods dereference it.
        /// </summary>
        public ProviderReference ProviderReference
        {
            get { return _providerReference; }
        }


        #region INotifier Members

        public event NotifyEventHandler Notify;

        #endregion

        /// <summary>
        /// Wired to linkLbl_Edit. It raises Notify with EditForAD and this provider reference as
        /// Tag, and does nothing when no handler is attached.
        /// </summary>
        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if (Notify != null)
            {
                NotifyEventArgs args = new NotifyEventArgs();
                args.Action = ActionType.EditForAD;
                args.Tag = ProviderReference;
                Notify(this, args);

            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// lbl_SessionGroup, lbl_NoData and lbl_Info share one location, so the state methods keep
        /// only one of them visible at a time.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(QuickReportUserControl));
            this.lbl_Title = new System.Windows.Forms.Label();
            this.picBoxPolygon = new System.Windows.Forms.PictureBox();
            this.lbl_Line = new System.Windows.Forms.Label();
            this.lbl_ProgressStatus = new System.Windows.Forms.Label();
            this.progressBar_SeveringData = new System.Windows.Forms.ProgressBar();
            this.lk_AllReports = new System.Windows.Forms.LinkLabel();
            this.btn_Cancel = new System.Windows.Forms.Button();
            this.btn_OK = new System.Windows.Forms.Button();
            this.dtpDateSnapshot_1 = new System.Windows.Forms.DateTimePicker();
            this.dtpDateSnapshot_2 = new System.Windows.Forms.DateTimePicker();
            this.lbl_To = new System.Windows.Forms.Label();
            this.lbl_From = new System.Windows.Forms.Label();
            this.lbl_SessionGroup = new System.Windows.Forms.Label();
            this.dtpTimeSnapshot_1 = new System.Windows.Forms.DateTimePicker();
            this.dtpTimeSnapshot_2 = new System.Windows.Forms.DateTimePicker();
            this.lbl_NoData = new System.Windows.Forms.Label();
            this.picBoxInfo = new System.Windows.Forms.PictureBox();
            this.lbl_Info = new System.Windows.Forms.Label();
            this.lbl_SessionDescription = new System.Windows.Forms.Label();
            this.linkLbl_Edit = new System.Windows.Forms.LinkLabel();
            ((System.ComponentModel.ISupportInitialize)(this.picBoxPolygon)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picBoxInfo)).BeginInit();
            this.SuspendLayout();
            // 
            // lbl_Title
            // 
            this.lbl_Title.AutoSize = true;
            this.lbl_Title.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lbl_Title.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(51)))), ((int)(((byte)(153)))));
            this.lbl_Title.Location = new System.Drawing.Point(54, 14);
            this.lbl_Title.Name = "lbl_Title";
            this.lbl_Title.Size = new System.Drawing.Size(113, 20);
            this.lbl_Title.TabIndex = 108;
            this.lbl_Title.Text = "Quick Report";
            // 
            // picBoxPolygon
            // 
            this.picBoxPolygon.Image = ((System.Drawing.Image)(resources.GetObject("picBoxPolygon.Image")));
            this.picBoxPolygon.Location = new System.Drawing.Point(0, 0);
            this.picBoxPolygon.Name = "picBoxPolygon";
            this.picBoxPolygon.Size = new System.Drawing.Size(48, 48);
            this.picBoxPolygon.TabIndex = 107;
            this.picBoxPolygon.TabStop = false;
            // 
            // lbl_Line
            // 
            this.lbl_Line.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lbl_Line.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lbl_Line.Location = new System.Drawing.Point(165, 25);
            this.lbl_Line.Name = "lbl_Line";
            this.lbl_Line.Size = new System.Drawing.Size(709, 2);
            this.lbl_Line.TabIndex = 110;
            this.lbl_Line.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lbl_ProgressStatus
            // 
            this.lbl_ProgressStatus.AutoSize = true;
            this.lbl_ProgressStatus.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lbl_ProgressStatus.ForeColor = System.Drawing.Color.Black;
            this.lbl_ProgressStatus.Location = new System.Drawing.Point(75, 254);
            this.lbl_ProgressStatus.Name = "lbl_ProgressStatus";
            this.lbl_ProgressStatus.Size = new System.Drawing.Size(0, 15);
            this.lbl_ProgressStatus.TabIndex = 123;
            this.lbl_ProgressStatus.Visible = false;
            // 
            // progressBar_SeveringData
            // 
            this.progressBar_SeveringData.Location = new System.Drawing.Point(75, 286);
            this.progressBar_SeveringData.Name = "progressBar_SeveringData";
            this.progressBar_SeveringData.Size = new System.Drawing.Size(277, 23);
            this.progressBar_SeveringData.TabIndex = 122;
            // 
            // lk_AllReports
            // 
            this.lk_AllReports.AutoSize = true;
            this.lk_AllReports.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.lk_AllReports.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(102)))), ((int)(((byte)(204)))));
            this.lk_AllReports.Location = new System.Drawing.Point(644, 294);
            this.lk_AllReports.Name = "lk_AllReports";
            this.lk_AllReports.Size = new System.Drawing.Size(68, 15);
            this.lk_AllReports.TabIndex = 6;
            this.lk_AllReports.TabStop = true;
            this.lk_AllReports.Text = "View report";
            this.lk_AllReports.Visible = false;
            this.lk_AllReports.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lk_AllReports_LinkClicked);
            // 
            // btn_Cancel
            // 
            this.btn_Cancel.Enabled = false;
            this.btn_Cancel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.btn_Cancel.Location = new System.Drawing.Point(181, 214);
            this.btn_Cancel.Name = "btn_Cancel";
            this.btn_Cancel.Size = new System.Drawing.Size(75, 23);
            this.btn_Cancel.TabIndex = 5;
            this.btn_Cancel.Text = "Cancel";
            this.btn_Cancel.UseVisualStyleBackColor = true;
            this.btn_Cancel.Click += new System.EventHandler(this.btn_Cancel_Click);
            // 
            // btn_OK
            // 
            this.btn_OK.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.btn_OK.Location = new System.Drawing.Point(75, 214);
            this.btn_OK.Name = "btn_OK";
            this.btn_OK.Size = new System.Drawing.Size(75, 23);
            this.btn_OK.TabIndex = 4;
            this.btn_OK.Text = "OK";
            this.btn_OK.UseVisualStyleBackColor = true;
            this.btn_OK.Click += new System.EventHandler(this.btn_OK_Click);
            // 
            // dtpDateSnapshot_1
            // 
            this.dtpDateSnapshot_1.CustomFormat = "dd.MM.yyyy";
            this.dtpDateSnapshot_1.Location = new System.Drawing.Point(145, 130);
            this.dtpDateSnapshot_1.Name = "dtpDateSnapshot_1";
            this.dtpDateSnapshot_1.Size = new System.Drawing.Size(227, 20);
            this.dtpDateSnapshot_1.TabIndex = 0;
            // 
            // dtpDateSnapshot_2
            // 
            this.dtpDateSnapshot_2.Location = new System.Drawing.Point(145, 172);
            this.dtpDateSnapshot_2.Name = "dtpDateSnapshot_2";
            this.dtpDateSnapshot_2.Size = new System.Drawing.Size(227, 20);
            this.dtpDateSnapshot_2.TabIndex = 2;
            // 
            // lbl_To
            // 
            this.lbl_To.AutoSize = true;
            this.lbl_To.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.lbl_To.ForeColor = System.Drawing.Color.Black;
            this.lbl_To.Location = new System.Drawing.Point(72, 175);
            this.lbl_To.Name = "lbl_To";
            this.lbl_To.Size = new System.Drawing.Size(24, 15);
            this.lbl_To.TabIndex = 113;
            this.lbl_To.Text = "To:";
            // 
            // lbl_From
            // 
            this.lbl_From.AutoSize = true;
            this.lbl_From.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.lbl_From.ForeColor = System.Drawing.Color.Black;
            this.lbl_From.Location = new System.Drawing.Point(72, 130);
            this.lbl_From.Name = "lbl_From";
            this.lbl_From.Size = new System.Drawing.Size(39, 15);
            this.lbl_From.TabIndex = 112;
            this.lbl_From.Text = "From:";
            // 
            // lbl_SessionGroup
            // 
            this.lbl_SessionGroup.AutoSize = true;
            this.lbl_SessionGroup.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lbl_SessionGroup.ForeColor = System.Drawing.Color.Black;
            this.lbl_SessionGroup.Location = new System.Drawing.Point(55, 79);
            this.lbl_SessionGroup.Name = "lbl_SessionGroup";
            this.lbl_SessionGroup.Size = new System.Drawing.Size(303, 15);
            this.lbl_SessionGroup.TabIndex = 111;
            this.lbl_SessionGroup.Text = "Select the snapshots to compare:";
            // 
            // dtpTimeSnapshot_1
            // 
            this.dtpTimeSnapshot_1.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            this.dtpTimeSnapshot_1.Location = new System.Drawing.Point(398, 130);
            this.dtpTimeSnapshot_1.Name = "dtpTimeSnapshot_1";
            this.dtpTimeSnapshot_1.ShowUpDown = true;
            this.dtpTimeSnapshot_1.Size = new System.Drawing.Size(96, 20);
            this.dtpTimeSnapshot_1.TabIndex = 1;
            // 
            // dtpTimeSnapshot_2
            // 
            this.dtpTimeSnapshot_2.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            this.dtpTimeSnapshot_2.Location = new System.Drawing.Point(398, 170);
            this.dtpTimeSnapshot_2.Name = "dtpTimeSnapshot_2";
            this.dtpTimeSnapshot_2.ShowUpDown = true;
            this.dtpTimeSnapshot_2.Size = new System.Drawing.Size(96, 20);
            this.dtpTimeSnapshot_2.TabIndex = 3;
            // 
            // lbl_NoData
            // 
            this.lbl_NoData.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.lbl_NoData.ForeColor = System.Drawing.Color.Black;
            this.lbl_NoData.Location = new System.Drawing.Point(55, 79);
            this.lbl_NoData.Name = "lbl_NoData";
            this.lbl_NoData.Size = new System.Drawing.Size(737, 42);
            this.lbl_NoData.TabIndex = 126;
            this.lbl_NoData.Text = resources.GetString("lbl_NoData.Text");
            this.lbl_NoData.Visible = false;
            // 
            // picBoxInfo
            // 
            this.picBoxInfo.Image = ((System.Drawing.Image)(resources.GetObject("picBoxInfo.Image")));
            this.picBoxInfo.Location = new System.Drawing.Point(9, 8);
            this.picBoxInfo.Name = "picBoxInfo";
            this.picBoxInfo.Size = new System.Drawing.Size(32, 32);
            this.picBoxInfo.TabIndex = 127;
            this.picBoxInfo.TabStop = false;
            this.picBoxInfo.Visible = false;
            // 
            // lbl_Info
            // 
            this.lbl_Info.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.lbl_Info.ForeColor = System.Drawing.Color.Black;
            this.lbl_Info.Location = new System.Drawing.Point(55, 79);
            this.lbl_Info.Name = "lbl_Info";
            this.lbl_Info.Size = new System.Drawing.Size(737, 41);
            this.lbl_Info.TabIndex = 156;
            this.lbl_Info.Text = resources.GetString("lbl_Info.Text");
            this.lbl_Info.Visible = false;
            // 
            // lbl_SessionDescription
            // 
            this.lbl_SessionDescription.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.lbl_SessionDescription.ForeColor = System.Drawing.Color.Black;
            this.lbl_SessionDescription.Location = new System.Drawing.Point(55, 38);
            this.lbl_SessionDescription.Name = "lbl_SessionDescription";
            this.lbl_SessionDescription.Size = new System.Drawing.Size(728, 41);
            this.lbl_SessionDescription.TabIndex = 157;
            this.lbl_SessionDescription.Text = resources.GetString("lbl_SessionDescription.Text");
            // 
            // linkLbl_Edit
            // 
            this.linkLbl_Edit.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.linkLbl_Edit.LinkArea = new System.Windows.Forms.LinkArea(58, 18);
            this.linkLbl_Edit.Location = new System.Drawing.Point(55, 330);
            this.linkLbl_Edit.Name = "linkLbl_Edit";
            this.linkLbl_Edit.Size = new System.Drawing.Size(666, 42);
            this.linkLbl_Edit.TabIndex = 159;
            this.linkLbl_Edit.TabStop = true;
            this.linkLbl_Edit.Text = "To change how snapshots are collected for the domain, use edit data settings.";
            this.linkLbl_Edit.UseCompatibleTextRendering = true;
            this.linkLbl_Edit.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            // 
            // QuickReportUserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.linkLbl_Edit);
            this.Controls.Add(this.lbl_SessionDescription);
            this.Controls.Add(this.lbl_Info);
            this.Controls.Add(this.picBoxInfo);
            this.Controls.Add(this.lbl_NoData);
            this.Controls.Add(this.dtpTimeSnapshot_2);
            this.Controls.Add(this.dtpTimeSnapshot_1);
            this.Controls.Add(this.lbl_ProgressStatus);
            this.Controls.Add(this.progressBar_SeveringData);
            this.Controls.Add(this.lk_AllReports);
            this.Controls.Add(this.btn_Cancel);
            this.Controls.Add(this.btn_OK);
            this.Controls.Add(this.dtpDateSnapshot_1);
            this.Controls.Add(this.dtpDateSnapshot_2);
            this.Controls.Add(this.lbl_To);
            this.Controls.Add(this.lbl_From);
            this.Controls.Add(this.lbl_SessionGroup);
            this.Controls.Add(this.lbl_Line);
            this.Controls.Add(this.lbl_Title);
            this.Controls.Add(this.picBoxPolygon);
            this.Name = "QuickReportUserControl";
            this.Size = new System.Drawing.Size(818, 434);
            this.Load += new System.EventHandler(this.QuickReportUserControl_Load);
            ((System.ComponentModel.ISupportInitialize)(this.picBoxPolygon)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picBoxInfo)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

    }
}
