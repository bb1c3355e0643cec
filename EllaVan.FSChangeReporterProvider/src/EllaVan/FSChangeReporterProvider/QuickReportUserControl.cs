/*
 * Builds a quick comparison report between two stored file-system snapshots of one managed object
 * on a chosen server. Initialize creates the session provider, then either shows an explanatory
 * label or fills the server list, the report-type list and two date/time picker pairs, depending
 * on how many snapshots exist. Picking a format from the Generate popup resolves an old and a new
 * snapshot from the pickers and initializes a session report runner. It then starts two worker
 * threads, one running the report and one relaying progress, and both marshal back to the UI
 * thread through Invoke. When the run ends the controls are re-enabled and a successful report is
 * opened, while the save link opens an existing report file or starts generation when none exists.
 */
using System;
using System.Windows.Forms;
using System.Web;
using System.IO;
using System.Drawing;
using System.Threading;
using EllaVan.ChangeReporterProviderInterfaces;
using EllaVan.ChangeReporterConfigurator;
using sessioninterfaces;
using EllaVanLib.SharedMemory;
using System.Collections.Generic;
using FSCRLib;

namespace EllaVan.FSChangeReporterProvider
{
    /// <summary>
    /// Host-facing quick report panel: ReportFormat and ProviderReference are meaningful only after
    /// Initialize and a format choice.
    /// </summary>
    public class QuickReportUserControl : System.Windows.Forms.UserControl, IQuickReportControl
    {
        /// <summary>
        /// Set once by Initialize; every repository path, provider lookup and runner creation reads
        /// it, so no other method may run before Initialize.
        /// </summary>
        ProviderReference _providerReference;
        /// <summary>
        /// Chosen by the popup menu handlers before generation or display; it selects the report
        /// file suffix and goes into the runner options.
        /// </summary>
        EmailReportDisposition _reportFormat;

        /// <summary>
        /// ProvType is checked against these in GenerateChanges: membership in the first skips
        /// snapshot validation, membership in the second selects the single-snapshot validation
        /// path.
        /// </summary>
        List<eSessionProvider> MainProviderTypes; List<eSessionProvider> ProviderTypesForCelsDomains;
        /// <summary>
        /// True when the full-version check passes; it decides whether FlatReportComboBox gets four
        /// or two entries and how Get_ReportType maps the index.
        /// </summary>
        bool isProviderSupportsDomainsSelection = false;
        IComputerList myCompList;
        eSessionProvider ProvType;
        /// <summary>
        /// Recreated by Set_Export_Types on every snapshot lookup.
        /// </summary>
        IChangeReporterSessionProvider session_provider;
        /// <summary>
        /// Created per run in Call_Constructor_Of_SessionReportRunner and shared with the report
        /// thread, SessionCancelAll and the finish handler, which reads its Status and errorText.
        /// </summary>
        IChangeReporterSessionReportRunner session_runner;
        IChangeReporterSession SelectedSession;

        bool isReportGenerationFinished;
        /// <summary>
        /// Runs ReportingVoidForThread; SessionCancelAll aborts it and then sets it to null.
        /// </summary>
        internal Thread reportThread;
        /// <summary>
        /// Runs RunPBListener, whose progress events are marshaled to the UI thread.
        /// </summary>
        internal Thread progressThread;
	private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.PictureBox DTPListener;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.DateTimePicker cbIntervalTo;
        private System.Windows.Forms.DateTimePicker dateTimePickerFlatTo;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.DateTimePicker cbIntervalFrom;
        private System.Windows.Forms.DateTimePicker dateTimePickerFlatFrom;
        private System.Windows.Forms.ComboBox ServerComboBox;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label GenerateReportInfoLabel;
        private System.Windows.Forms.ComboBox FlatReportComboBox;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.Label GenerateReportText2Label;
        private System.Windows.Forms.Button GenerateReportButton;
        private System.Windows.Forms.Button SaveReportButton;
        private System.Windows.Forms.Label StatusLabel;
        private System.Windows.Forms.LinkLabel linkLabel1;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Label GenerateReportText1Label;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.ContextMenuStrip saveReportAsPopupMenu;
        private System.Windows.Forms.ToolStripMenuItem htmlToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem csvToolStripMenuItem1;
        private System.Windows.Forms.ContextMenuStrip saveReportAsPopupMenuLinkLabel;
        private System.Windows.Forms.ToolStripMenuItem htmlLabelSaveReportAsPopupMenu;
        private System.Windows.Forms.ToolStripMenuItem csvLabelSaveReportAsPopupMenu;

		/// <summary>
		/// InitializeComponent must run first because the later setup touches controls; both
		/// provider-type lists start empty.
		/// </summary>
		public QuickReportUserControl()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

            MainProviderTypes = new List<eSessionProvider>();
            ProviderTypesForCelsDomains = new List<eSessionProvider>();
		}

        /// <summary>
        /// Holds the default EmailReportDisposition until a menu item sets it.
        /// </summary>
        public EmailReportDisposition ReportFormat
        {
            get { return _reportFormat; }
        }

        /// <summary>
        /// Set_Export_Types must precede Initialize_Controls so ProvType and session_provider
        /// exist; any exception is shown in an error box and the panel stays only partly set up.
        /// </summary>
        public void Initialize(ProviderReference providerReference)
        {
            try
            {
                _providerReference = providerReference;
                Set_Export_Types();
                Initialize_Controls();
            }
            catch (Exception e)
            {
                ErrorHandlerHelper.ErrorBox(ResourcesEx.CannotOpenDialogMessage, e, this);
            }
        }

        /// <summary>
        /// Инициализация контролов на вкладке
        /// </summary>
        private void Initialize_Controls()
        {
            // Count_Of_Dump gives the largest snapshot count on any one server, so at least two
            // snapshots on some server are needed before the inputs are filled and shown.
            int snapsCount = Count_Of_Dump();
            switch (snapsCount)
            {
                // No snapshots: reason 1 shows GenerateReportInfoLabel and hides every input
                // control.
                case 0:
                    Show_Hide_Controls(true, 1);
                    break;
                // Exactly one snapshot: reason 2 shows GenerateReportText2Label and hides every
                // input control.
                case 1:
                    Show_Hide_Controls(true, 2);
                    break;
                // Two or more: the server list must be filled before Set_MandD_control, which
                // reads ServerComboBox.Items[0].
                default:
                    Initialize_Controls_with_info();
                    Set_MandD_control();
                    Show_Hide_Controls(false, 0);
                    break;
            }
        }

        /// <summary>
        /// Показать/скрыть контролы в зависимости от результата инициализации
        /// </summary>
        /// <param name="reason_of_hide"> 1 - невозможно построить интервальный отчет(менее 2 снапов)\2 - невозможно построить "ровный" отчет(нет прошлого снапа)</param>
        private void Show_Hide_Controls(bool visible, int reason_of_hide)
        {
            // The flag is inverted at once, so an argument of true hides the input controls and
            // false shows them. For example, (true, 1) makes visible false, shows
            // GenerateReportInfoLabel, hides GenerateReportText2Label and hides all the inputs.
            // (false, 0) hides both labels and shows the inputs; with a true argument, any reason
            // other than 1 or 2 leaves both labels unchanged.
            visible = !visible;
            if (!visible)
            {
                if (reason_of_hide == 1)
                {
                    GenerateReportInfoLabel.Visible = !visible;
                    GenerateReportText2Label.Visible = visible;
                }
                else if (reason_of_hide == 2)
                {
                    GenerateReportInfoLabel.Visible = visible;
                    GenerateReportText2Label.Visible = !visible;
                }
            }
            else
            {
                GenerateReportInfoLabel.Visible = !visible;
                GenerateReportText2Label.Visible = !visible;
            }

            ServerComboBox.Visible = visible;
            cbIntervalFrom.Visible = visible;
            cbIntervalTo.Visible = visible;
            FlatReportComboBox.Visible = visible;
            label4.Visible = visible;
            label6.Visible = visible;
            label3.Visible = visible;
            dateTimePickerFlatTo.Visible = visible;
            dateTimePickerFlatFrom.Visible = visible;
            SaveReportButton.Visible = visible;
            GenerateReportButton.Visible = visible;
            GenerateReportText1Label.Visible = visible;
            linkLabel1.Visible = visible;
            label7.Visible = visible;
            progressBar1.Visible = visible;
            label12.Visible = visible;
            StatusLabel.Visible = visible;
            label10.Visible = visible;
        }

        private void Initialize_Controls_with_info()
        {
            // Also decides how Get_ReportType maps the combo index.
            isProviderSupportsDomainsSelection = FullVersionChecker.MBProividerFullVersion(eSessionProvider.Provider_FileSystem);

            // Snapshot folders are found under the repository StoreDataPath for this managed
            // object; each entry returned is offered as a server.
            string path = ((ChangeReporterConfigurator.ChangeReporterConfigurator)_providerReference.ChangeReporterConfigurator).Configuration.Settings.RepositorySettings.StoreDataPath;
            string[] dirs = FSSnapFunctions.GetAvailableSnapshotServer(path, _providerReference.ManagedObjectName);
            ServerComboBox.Items.Clear();
            // With no server folders the list stays empty with no selection; the default case is
            // reached only when some server has snapshots, so in practice at least one entry
            // exists.
            if (dirs.Length > 0){
                for (int i = 0; i < dirs.Length; i++)
                ServerComboBox.Items.Add(dirs[i]);
                ServerComboBox.SelectedIndex = 0;
            }

            FlatReportComboBox.Items.Clear();
            // The full list adds two entries, at indexes 1 and 3, and keeps ResourceString15 at
            // index 2, whereas the short list has it at index 1; Get_ReportType maps both
            // positions to the same value.
            if (isProviderSupportsDomainsSelection)
            {
                FlatReportComboBox.Items.Add(StringResources.ResourceString14());
                FlatReportComboBox.Items.Add(StringResources.ResourceString04());
                FlatReportComboBox.Items.Add(StringResources.ResourceString15());
                FlatReportComboBox.Items.Add(StringResources.ResourceString05());
            }
            else
            {
                FlatReportComboBox.Items.Add(StringResources.ResourceString14());
                FlatReportComboBox.Items.Add(StringResources.ResourceString15());
            }

            // Always selects the first report type, which maps to ReportType 0 in both layouts.
            FlatReportComboBox.SelectedIndex = 0;
        }

        /// <summary>
        /// Returns the highest number of snapshots found for any single server, not their total;
        /// with no server folders it returns 0. Example: servers with 3 and 5 snapshots give 5.
        /// </summary>
        private int Count_Of_Dump()
        {
            string path = ((ChangeReporterConfigurator.ChangeReporterConfigurator)_providerReference.ChangeReporterConfigurator).Configuration.Settings.RepositorySettings.StoreDataPath;
            string[] dirs = FSSnapFunctions.GetAvailableSnapshotServer(path, _providerReference.ManagedObjectName);
            List<DateTime> dates;
            int result = 0;
            foreach (string s in dirs){
                dates = FSSnapFunctions.GetAvailableSnapshotsByMO(path, _providerReference.ManagedObjectName, s);
                if (dates.Count > result)
                result = dates.Count;
            }
            return result;
        }

        /// <summary>
        /// Resolves ProvType and creates a new session provider; the snapshot lookups call it again
        /// before each resolution.
        /// </summary>
        private void Set_Export_Types()
        {
            ProvType = GetProviderTypeEnum(_providerReference.ProviderName);
            session_provider = _providerReference.ProviderInterfaces.Provider.InitializeSessionProvider(_providerReference);
        }
        /// <summary>
        /// Looks up the meta provider by display name, takes its ProviderOrder and converts that
        /// order into the provider enum.
        /// </summary>
        public eSessionProvider GetProviderTypeEnum(string prov_display_name)
        {
            int order = ((ChangeReporterConfigurator.ChangeReporterConfigurator)_providerReference.ChangeReporterConfigurator).MetaProviders[prov_display_name].ProviderOrder;
            return Shared_Methods.GetProviderEnumByOrder(order);
        }

        /// <summary>
        /// Presets the pickers from the first server's snapshot list, which is read in order,
        /// taking the second-to-last entry as the old snapshot and the last as the new. Each time
        /// is converted to local time because the pickers show local time, while the lookups
        /// convert back to UTC. cbIntervalTo and cbIntervalFrom form the From row (date and time
        /// part), and dateTimePickerFlatTo and dateTimePickerFlatFrom form the To row. Example:
        /// snapshots d1, d2, d3 set From to d2 and To to d3. With fewer than two snapshots the
        /// pickers keep their values.
        /// </summary>
        private void Set_MandD_control()
        {
            System.DateTime prevDate= new DateTime();
            string path = ((ChangeReporterConfigurator.ChangeReporterConfigurator)_providerReference.ChangeReporterConfigurator).Configuration.Settings.RepositorySettings.StoreDataPath;
            List<DateTime> dates = FSSnapFunctions.GetAvailableSnapshotsByMO(path, _providerReference.ManagedObjectName, ServerComboBox.Items[0].ToString());
            if (dates.Count >= 2){
                prevDate = dates[dates.Count - 2];
                cbIntervalTo.Value = prevDate.ToLocalTime(); cbIntervalFrom.Value = dates[dates.Count - 2].ToLocalTime();
                dateTimePickerFlatTo.Value = dates[dates.Count - 1].ToLocalTime(); dateTimePickerFlatFrom.Value = dates[dates.Count - 1].ToLocalTime();
            }
        }

        /// <summary>
        /// Resolves the old snapshot: the latest snapshot at or before the From moment, in UTC.
        /// Example: snapshots at 10:00, 12:00 and 14:00 with From at 13:00 give 12:00. If every
        /// snapshot is later than From, the earliest one is used when it is before the To picker;
        /// otherwise the result is null. An empty list makes dates[0] throw, which the callers'
        /// catch blocks absorb.
        /// </summary>
        private IChangeReporterSession GetFirstIntervalSnapshot()
        {
            Set_Export_Types();
            OneSession newSession = new OneSession();
            CompList comps = new CompList();
            CompList.Computer comp = new CompList.Computer();
            comp.Name = ServerComboBox.SelectedItem.ToString();
            comps.ComputerList.Add(comp);
            comps.SelectServer = comp.Name;
            comps.PathManagedObject = Funcs.GetChangesMOPath(_providerReference.ManagedObjectName);
            newSession.ProviderInnerObject = comps;

            // Merges the From time picker into cbIntervalTo first, so the scan below compares
            // against the full date and time the user chose.
            CorrectIntervalFromTimeOnControl();

            string fileName;

            string path = ((ChangeReporterConfigurator.ChangeReporterConfigurator)_providerReference.ChangeReporterConfigurator).Configuration.Settings.RepositorySettings.StoreDataPath;
            string dirPath = FSSnapFunctions.GetDumpDir(path, _providerReference.ManagedObjectName, ServerComboBox.SelectedItem.ToString());
            List<DateTime> dates = FSSnapFunctions.GetAvailableSnapshotsByMO(path, _providerReference.ManagedObjectName, ServerComboBox.SelectedItem.ToString());
            for (int i = dates.Count - 1; i >= 0; i--)
            {
                if (dates[i] <= cbIntervalTo.Value.ToUniversalTime())
                {
                    newSession.DateTimeGenerated = dates[i];
                    fileName = FSSnapFunctions.ConstructFileName(newSession.DateTimeGenerated);
                    // The session points at the dump file whose name is built from the snapshot
                    // timestamp inside the server's dump folder.
                    comps.SelectDump = Funcs.Combine(dirPath, fileName);
                    return newSession;
                }
            }

            if (dates[0] < dateTimePickerFlatTo.Value.ToUniversalTime())
            {
                newSession.DateTimeGenerated = dates[0];
                fileName = FSSnapFunctions.ConstructFileName(newSession.DateTimeGenerated);
                comps.SelectDump = Funcs.Combine(dirPath, fileName);
                return newSession;
            }

            return null;
        }

        /// <summary>
        /// Combines the date part of cbIntervalTo with the time of day of cbIntervalFrom and writes
        /// the result back into cbIntervalTo. It first subtracts the hour, millisecond, second and
        /// minute to reach midnight, then adds the picked second, minute and hour. Example: 05/03
        /// 17:20:45 and 09:15:30 become 05/03 09:15:30. Repeated calls give the same value while
        /// cbIntervalFrom is unchanged.
        /// </summary>
        private void CorrectIntervalFromTimeOnControl()
        {
            System.DateTime closestDateTime = cbIntervalTo.Value; System.DateTime userDateTime = cbIntervalFrom.Value;
            closestDateTime = closestDateTime.AddHours(-closestDateTime.Hour);
            closestDateTime = closestDateTime.AddMilliseconds(-closestDateTime.Millisecond);
            closestDateTime = closestDateTime.AddSeconds(-closestDateTime.Second);
            closestDateTime = closestDateTime.AddMinutes(-closestDateTime.Minute);
            closestDateTime = closestDateTime.AddSeconds(userDateTime.Second);
            closestDateTime = closestDateTime.AddMinutes(userDateTime.Minute);
            closestDateTime = closestDateTime.AddHours(userDateTime.Hour);
            cbIntervalTo.Value = closestDateTime;
        }

        /// <summary>
        /// Resolves the new snapshot: the earliest snapshot at or after the To moment, in UTC.
        /// Example: 10:00, 12:00 and 14:00 with To at 13:00 give 14:00. If To is after every
        /// snapshot, the latest snapshot is used when it is later than From, so To at 15:00 and
        /// From at 11:00 still give 14:00. Otherwise the result is null.
        /// </summary>
        private IChangeReporterSession GetSecondIntervalSnapshot()
        {
            Set_Export_Types();
            OneSession newSession = new OneSession();
            CompList comps = new CompList();
            CompList.Computer comp = new CompList.Computer();
            comp.Name = ServerComboBox.SelectedItem.ToString();
            comps.ComputerList.Add(comp);
            comps.SelectServer = comp.Name;

            string projectPath = ((ChangeReporterConfigurator.ChangeReporterConfigurator)_providerReference.ChangeReporterConfigurator).Configuration.Settings.RepositorySettings.StoreDataPath;
            // Unlike the old snapshot, this side builds the managed-object path from the
            // repository path as well as the name.
            comps.PathManagedObject = Funcs.GetChangesMOPath(projectPath,_providerReference.ManagedObjectName);
            newSession.ProviderInnerObject = comps;

            // Merges the To time picker into dateTimePickerFlatTo before the scan.
            CorrectIntervalSecondFromTimeOnControl();

            string fileName;

            string dirPath = FSSnapFunctions.GetDumpDir(projectPath, _providerReference.ManagedObjectName, ServerComboBox.SelectedItem.ToString());
            List<DateTime> dates = FSSnapFunctions.GetAvailableSnapshotsByMO(projectPath, _providerReference.ManagedObjectName, ServerComboBox.SelectedItem.ToString());
            for (int i = 0; i < dates.Count; i++)
            {
                if (dates[i] >= dateTimePickerFlatTo.Value.ToUniversalTime())
                {
                    newSession.DateTimeGenerated = dates[i];
                    fileName = FSSnapFunctions.ConstructFileName(newSession.DateTimeGenerated);
                    comps.SelectDump = Funcs.Combine(dirPath, fileName);
                    return newSession;
                }
            }

            if (dates[dates.Count - 1] > cbIntervalTo.Value.ToUniversalTime())
            {
                newSession.DateTimeGenerated = dates[dates.Count - 1];
                fileName = FSSnapFunctions.ConstructFileName(newSession.DateTimeGenerated);
                comps.SelectDump = Funcs.Combine(dirPath, fileName);
                return newSession;
            }

            return null;
        }

        /// <summary>
        /// Does the same merge as CorrectIntervalFromTimeOnControl for the To row: date from
        /// dateTimePickerFlatTo, time of day from dateTimePickerFlatFrom.
        /// </summary>
        private void CorrectIntervalSecondFromTimeOnControl()
        {
            System.DateTime closestDateTime = dateTimePickerFlatTo.Value; System.DateTime userDateTime = dateTimePickerFlatFrom.Value;
            closestDateTime = closestDateTime.AddHours(-closestDateTime.Hour);
            closestDateTime = closestDateTime.AddMilliseconds(-closestDateTime.Millisecond);
            closestDateTime = closestDateTime.AddSeconds(-closestDateTime.Second);
            closestDateTime = closestDateTime.AddMinutes(-closestDateTime.Minute);
            closestDateTime = closestDateTime.AddSeconds(userDateTime.Second);
            closestDateTime = closestDateTime.AddMinutes(userDateTime.Minute);
            closestDateTime = closestDateTime.AddHours(userDateTime.Hour);
            dateTimePickerFlatTo.Value = closestDateTime;
        }

        /// <summary>
        /// Entry point for a run. It validates the pickers, builds the runner and starts the report
        /// and progress threads. A validation failure shows an error and returns with all controls
        /// untouched. Any exception in the later setup is swallowed by the outer catch.
        /// </summary>
        private void GenerateChanges()
        {
            IChangeReporterSession oldSession = null; IChangeReporterSession newSession = null; DateTime oldCBFD = DateTime.MinValue; DateTime oldCBTD = DateTime.MinValue;
            progressBar1.Value = progressBar1.Minimum;

            // Types listed in MainProviderTypes skip validation, so both sessions stay null into
            // the setup below.
            if (!MainProviderTypes.Contains(ProvType))
            {
                try
                {
                    if (ProviderTypesForCelsDomains.Contains(ProvType))
                    {
                        // The single-snapshot path uses the resolved new snapshot as both sides
                        // and requires only that it exists and that From is not after To.
                        IChangeReporterSession secondIS = GetSecondIntervalSnapshot(); IChangeReporterSession firstIS = secondIS;
                        newSession = firstIS; oldSession = secondIS;
                        CorrectIntervalFromTimeOnControl(); CorrectIntervalSecondFromTimeOnControl();
                        {
                            oldCBFD = cbIntervalTo.Value; oldCBTD = dateTimePickerFlatTo.Value;
                            if (oldSession == null || oldCBFD > oldCBTD)
                                throw new ArgumentException();
                        }
                    }
                    else
                    {
                        oldSession = GetFirstIntervalSnapshot(); newSession = GetSecondIntervalSnapshot();
                        CorrectIntervalFromTimeOnControl(); CorrectIntervalSecondFromTimeOnControl();
                        // The request is rejected when either side is missing, when both sides
                        // resolve to the same snapshot, or when the old snapshot is later than the
                        // new one.
                        if (oldSession == null || newSession == null || oldSession.DateTimeGenerated == newSession.DateTimeGenerated
                            || oldSession.DateTimeGenerated > newSession.DateTimeGenerated)
                        {
                            throw new ArgumentException();
                        }
                    }
                }
                catch
                {
                    // Any exception inside the validation block lands here too, including an empty
                    // snapshot list, so the user sees one generic message.
                    MessageBox.Show(this, AppResources.ResourceString03(), ResourcesEx.MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

            }

            try
            {
                Cursor.Current = Cursors.WaitCursor;

                object options = new object();
                // Re-resolves both snapshots and builds the runner options; this happens only when
                // both sessions are non-null, otherwise options stays a plain object.
                Set_Session_Date(ref oldSession, ref newSession, ref oldCBFD, ref oldCBTD, ref options);
                Call_Constructor_Of_SessionReportRunner(oldSession, newSession, oldCBFD, oldCBTD, options);

                progressThread = null; reportThread = null;

                StatusLabel.Show();

                try
                {
                    progressThread = new Thread(new ThreadStart(RunPBListener));
                    reportThread = new Thread(new ThreadStart(ReportingVoidForThread));

                    // The shared progress flag is raised before either thread starts and lowered
                    // in the finish handler.
                    ReportGenerator.Check_Progress_and_Status = true;
                    StatusLabel.Text = StringResources.ResourceString01();
                    GenerateReportButton.Enabled = false;
                    linkLabel1.Enabled = false;
                    // While a run is active the Save As button is enabled, and its click handler
                    // cancels the run, so it serves as the stop control.
                    SaveReportButton.Enabled = !GenerateReportButton.Enabled;
                    // The report thread starts before the progress thread.
                    reportThread.Start();
                    progressThread.Start();
                }
                catch
                {
                    // If a thread cannot be created or started, Generate is re-enabled and the
                    // status label hidden.
                    GenerateReportButton.Enabled = true;
                    SaveReportButton.Enabled = !GenerateReportButton.Enabled;
                    StatusLabel.Hide();
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Re-resolves the old and new snapshots, which also re-applies the picker merges. In the
        /// single-snapshot path this replaces the shared session with a separately resolved old
        /// one. It then packs the report type and the current _reportFormat into a
        /// ReportViewerInnerData used as the runner options.
        /// </summary>
        private void Set_Session_Date(ref IChangeReporterSession oldSession, ref IChangeReporterSession newSession, ref DateTime oldCBFD, ref DateTime oldCBTD, ref object options)
        {
            if (oldSession != null && newSession != null)
            {
                oldSession = GetFirstIntervalSnapshot();
                newSession = GetSecondIntervalSnapshot();

                ReportViewerInnerData res = new ReportViewerInnerData();
                res.ReportType = Get_ReportType();
                res.ReportFormat = _reportFormat;
                options = res;
            }
        }

        /// <summary>
        /// Converts the combo selection to a ReportType. In the short two-entry list, index 0 gives
        /// 0 and index 1 gives 2. In the full list the index is used directly apart from index 3.
        /// </summary>
        private sessioninterfaces.ReportType Get_ReportType()
        {
            sessioninterfaces.ReportType reportType = 0;
            if (isProviderSupportsDomainsSelection)
            {
                // The combo index is the ReportType value, except the fourth type (index 3), which
                // is value 4 as in SessionUserControl.CreateSessionReportRunner.
                reportType = (sessioninterfaces.ReportType)(FlatReportComboBox.SelectedIndex == 3 ? 4 : FlatReportComboBox.SelectedIndex);
            }
            else if (FlatReportComboBox.SelectedIndex == 1)
                reportType = (sessioninterfaces.ReportType)2;
            return reportType;
        }

        /// <summary>
        /// Adjusts the bounds first, because Initialize receives them together with the two
        /// sessions and the output file path. The runner is kept in session_runner for the threads
        /// and the finish handler.
        /// </summary>
        private void Call_Constructor_Of_SessionReportRunner(IChangeReporterSession oldSession, IChangeReporterSession newSession, System.DateTime oldCBFD, System.DateTime oldCBTD, object options)
        {
            Set_Session_Date(oldSession, newSession, ref oldCBFD, ref oldCBTD);
            
            session_runner = _providerReference.ProviderInterfaces.Provider.InitializeSessionReportRunner(_providerReference);
            session_runner.Initialize(oldSession, newSession, GetReportsPathByNow2(), oldCBFD, oldCBTD, options);

        }

        /// <summary>
        /// Passes the picker moments as explicit bounds whenever either picker differs from its
        /// snapshot timestamp. When both match exactly, the caller's bounds are kept, which is
        /// DateTime.MinValue in the two-snapshot path. Either session being null makes this
        /// dereference throw.
        /// </summary>
        private void Set_Session_Date(IChangeReporterSession oldSession, IChangeReporterSession newSession, ref DateTime oldCBFD, ref DateTime oldCBTD)
        {
            if (dateTimePickerFlatTo.Value != newSession.DateTimeGenerated || oldSession.DateTimeGenerated != cbIntervalTo.Value)
            {
                oldCBFD = cbIntervalTo.Value;
                oldCBTD = dateTimePickerFlatTo.Value;
            }
        }

        /// <summary>
        /// Reached from the Save As button. It aborts the report thread, kills the provider's
        /// session process, aborts the progress thread, stops the runner and reports an
        /// unsuccessful finish on the UI thread. The aborted report thread swallows its
        /// ThreadAbortException, so the finish is not raised twice. Any failure along the way is
        /// shown in an error box.
        /// </summary>
        private void SessionCancelAll()
        {
            try
            {
                reportThread.Abort();
                Shared_Methods.Kill_Session_Process(eSessionProvider.Provider_FileSystem);
                progressThread.Abort();
                session_runner.Stop();
                ActionsWhenGeneratingFinished(this, new ReportResultEventArgs(false));
                reportThread = null;
                progressThread = null;
            }
            catch (Exception e)
            {
                ErrorHandlerHelper.ErrorBox(ResourcesEx.CannotRunCommandMessage, e, this);
            }
        }

        /// <summary>
        /// Shared by the save link and a successful finish. The report path depends on the current
        /// pickers, server, report type and _reportFormat. A missing file starts a new generation,
        /// and an existing one is opened in the report viewer. Changing any of these inputs after a
        /// run therefore leads to a fresh generation.
        /// </summary>
        private void DisplayResultInFirstTab()
        {
            CorrectIntervalFromTimeOnControl();
            CorrectIntervalSecondFromTimeOnControl();
            if (!File.Exists(GetReportsPathByNow2()))
            {

                try
                {
                    GenerateChanges();
                }
                catch { }

                isReportGenerationFinished = true;
                return;
            }
            else
            {
                isReportGenerationFinished = false;
                try
                {
                    Reporting.ReportViewApplicationRun(GetReportsPathByNow2());
                }
                catch (Exception e)
                {
                    ErrorHandlerHelper.ErrorBox(ResourcesEx.CannotRunCommandMessage, e, this);
                }
            }
        }

        /// <summary>
        /// Returns only a file name, not a full path. The default is ResourceString08 plus the
        /// report type plus the format suffix, and any other format leaves the suffix empty. It is
        /// then replaced by type_server_start_end plus the suffix, and if building that throws, for
        /// example with no server selected, the default is kept.
        /// </summary>
        private string GetReportsPathByNow()
        {
            eSessionProvider provider = GetProviderTypeEnum(_providerReference.ProviderName);
            string resultFileName = string.Empty;
            if (_reportFormat == EmailReportDisposition.AttachmentAsHTML)
                resultFileName = MessageResources.ResourceString05();
            else if (_reportFormat == EmailReportDisposition.AttachmentAsCSV)
                resultFileName = MessageResources.ResourceString01();

            string MOname = _providerReference.ProviderDisplayName;
            string fileName = StringResources.ResourceString08() + FlatReportComboBox.SelectedItem + resultFileName;
            try
            {
                string interval_date = EllaVanLib.AD_Utils.ConstructFileName(cbIntervalTo.Value) + "_" + EllaVanLib.AD_Utils.ConstructFileName(dateTimePickerFlatTo.Value);
                string servername = ServerComboBox.SelectedItem.ToString();
                fileName = FlatReportComboBox.SelectedItem + "_" + servername + "_" + interval_date + resultFileName;
            }
            catch (Exception) { }
            
            // Removes characters that are not allowed in file names and turns backslashes into
            // underscores. For example, a server entry "DOM\HOST" becomes "DOM_HOST" in the name.
            fileName = fileName.Replace(":", string.Empty);
            fileName = fileName.Replace(@"/", string.Empty);
            fileName = fileName.Replace(@"\", "_");
            fileName = fileName.Replace(@"*", string.Empty);
            fileName = fileName.Replace(@"?", string.Empty);
            fileName = fileName.Replace(@"|", string.Empty);
            fileName = fileName.Replace(@"<", string.Empty);
            fileName = fileName.Replace(@">", string.Empty);
            fileName = fileName.Replace("\"", string.Empty);

            return fileName;
        }

        /// <summary>
        /// Full report path: the report folder, then a subfolder named after the provider, then the
        /// file name from GetReportsPathByNow.
        /// </summary>
        private string GetReportsPathByNow2()
        {
            string result = Funcs.Combine(ConfigurationSettings.EllaVanChangeReporterReportFolderPath, _providerReference.ProviderName);
            result = Funcs.Combine(result, GetReportsPathByNow());
            return result;

        }

        /// <summary>
        /// Invoke is synchronous, so a worker thread calling this waits until the UI thread has
        /// finished the handler, including opening the result.
        /// </summary>
        public void ActionsWhenGeneratingFinished(object sender, ReportResultEventArgs e)
        {
            if (this.InvokeRequired)
            {
                ReportFinishedHandler d = new ReportFinishedHandler(ActionWhenGeneratingFinishedNoInvoking);
                object[] args = { e };
                this.Invoke(d, args);
            }
            else
            {
                ActionWhenGeneratingFinishedNoInvoking(e);
            }
        }

        /// <summary>
        /// Lowers the progress flag, restores the cursor and buttons, and disables Save As again. A
        /// runner that ended with an error, or is still in its Created state, shows its errorText.
        /// Only a Finished status opens the result, and the progress bar is reset to Blocks at its
        /// minimum.
        /// </summary>
        private void ActionWhenGeneratingFinishedNoInvoking(ReportResultEventArgs e)
        {
            ReportGenerator.Check_Progress_and_Status = false;
            if (e.isxod) StatusLabel.Text = StringResources.ResourceString02();
            else StatusLabel.Text = StringResources.ResourceString13();
            Cursor.Current = Cursors.Default;
            GenerateReportButton.Enabled = true;
            linkLabel1.Enabled = true;
            SaveReportButton.Enabled = !GenerateReportButton.Enabled;
            StatusLabel.Hide();
            if (session_runner.Status == SessionReportRunnerStatus.FinishedWithError || session_runner.Status == SessionReportRunnerStatus.Created)
            {
                MessageBox.Show(this, session_runner.errorText, ResourcesEx.MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            if (session_runner.Status == SessionReportRunnerStatus.Finished)
            {
                DisplayResultInFirstTab();
            }
            progressBar1.Style = ProgressBarStyle.Blocks; progressBar1.Value = progressBar1.Minimum; progressBar1.Refresh();
        }

        /// <summary>
        /// Off the UI thread, the event's value, text, range and style are forwarded through
        /// Invoke. On the UI thread, a fixed range of 0 to 100, an empty style and a label from
        /// EncodedStrings are used instead.
        /// </summary>
        private void pbListener_PercentCompletedChanged(object sender, PercentCompletedEventArgs e)
        {
            if (this.InvokeRequired)
            {
                ProgressUpdateHandler d = new ProgressUpdateHandler(InitializePB);
                object[] args = { e.PercentCompleted, e.Status, e.PB_min, e.PB_max, e.pbStyle };
                this.Invoke(d, args);
            }
            else
            {
                InitializePB(e.PercentCompleted, EncodedStrings.DecodeString(-606312636), 0, 100, string.Empty);
            }
        }

        /// <summary>
        /// The style is changed only when it differs. Value is assigned after Minimum and Maximum
        /// so it is checked against the new range, and WinForms throws if it falls outside. A blank
        /// label is replaced by ResourceString07.
        /// </summary>
        private void InitializePB(int pb_pos_value, string label_text, int pb_min_value, int pb_max_value, string pb_style)
        {
            ProgressBarStyle PetStyle = SharedMemoryClass.GetPbStyle(pb_style);
            if (progressBar1.Style != PetStyle)
                progressBar1.Style = PetStyle;

            progressBar1.Minimum = pb_min_value; progressBar1.Maximum = pb_max_value; progressBar1.Value = pb_pos_value;
            if (string.IsNullOrEmpty(label_text.Trim()))
                label_text = StringResources.ResourceString07();
            StatusLabel.Text = label_text;
        }

        /// <summary>
        /// Runs on progressThread. The listener is configured with a query frequency of 0 and the
        /// provider-specific values for ProvType, and is subscribed before Progressed_Reporting is
        /// called.
        /// </summary>
        public void RunPBListener()
        {
            ReportGenerator listener = new ReportGenerator();
            listener.FrequencyOfQueryToPB = 0;
            listener.pbar_values = Shared_Methods.GetProviderVariable(ProvType);
            listener.PercentCompletedChanged += new EllaVanLib.SharedMemory.ReportGenerator.PercentCompletedChangedEventHandler(this.pbListener_PercentCompletedChanged);
            listener.Progressed_Reporting();
        }

        private bool IsStatusSessionNormal()
        {
            int fail_status_count = 0;
            for (int i = 0; i < session_provider.Sessions.Count && fail_status_count < 2; i++)
            {
                IChangeReporterSession session = session_provider.Sessions[i];
                if (session.Status != SessionStatus.Failed)
                {
                    fail_status_count++;
                    continue;
                }
            }
            return fail_status_count > 1;
        }

        /// <summary>
        /// Runs on reportThread. The ThreadAbortException from SessionCancelAll is swallowed
        /// because the cancel already raised the finish. The nested try keeps a failure in the
        /// finish handler from escaping the thread.
        /// </summary>
        public void ReportingVoidForThread()
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                session_runner.Run();
                // This is reached only when Run returns without throwing. An aborted run raises
                // nothing here; a failed run raises an unsuccessful finish.
                ActionsWhenGeneratingFinished(this, new ReportResultEventArgs(true));
            }
            catch (ThreadAbortException) { }
            catch { try { ActionsWhenGeneratingFinished(this, new ReportResultEventArgs(false)); } catch { } }
            finally { Cursor.Current = Cursors.Default; }
        }

        /// <summary>
        /// Explicit interface implementation; it returns the reference stored by Initialize, or
        /// null before that.
        /// </summary>
        ProviderReference IQuickReportControl.ProviderReference
        {
            get { return _providerReference; }
        }

        /// <summary>
        /// Disposes the designer component container, which owns both popup menus.
        /// </summary>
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
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {			
			this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(QuickReportUserControl));
            this.label1 = new System.Windows.Forms.Label();
            this.DTPListener = new System.Windows.Forms.PictureBox();
            this.label2 = new System.Windows.Forms.Label();
            this.cbIntervalTo = new System.Windows.Forms.DateTimePicker();
            this.dateTimePickerFlatTo = new System.Windows.Forms.DateTimePicker();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.cbIntervalFrom = new System.Windows.Forms.DateTimePicker();
            this.dateTimePickerFlatFrom = new System.Windows.Forms.DateTimePicker();
            this.ServerComboBox = new System.Windows.Forms.ComboBox();
            this.label7 = new System.Windows.Forms.Label();
            this.GenerateReportInfoLabel = new System.Windows.Forms.Label();
            this.FlatReportComboBox = new System.Windows.Forms.ComboBox();
            this.label12 = new System.Windows.Forms.Label();
            this.GenerateReportText2Label = new System.Windows.Forms.Label();
            this.GenerateReportButton = new System.Windows.Forms.Button();
            this.SaveReportButton = new System.Windows.Forms.Button();
            this.StatusLabel = new System.Windows.Forms.Label();
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.label10 = new System.Windows.Forms.Label();
            this.GenerateReportText1Label = new System.Windows.Forms.Label();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.saveReportAsPopupMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.htmlToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.csvToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.saveReportAsPopupMenuLinkLabel = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.htmlLabelSaveReportAsPopupMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.csvLabelSaveReportAsPopupMenu = new System.Windows.Forms.ToolStripMenuItem();
            ((System.ComponentModel.ISupportInitialize)(this.DTPListener)).BeginInit();
            this.saveReportAsPopupMenu.SuspendLayout();
            this.saveReportAsPopupMenuLinkLabel.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Times New Roman", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label1.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(51)))), ((int)(((byte)(153)))));
            this.label1.Location = new System.Drawing.Point(71, 54);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(89, 21);
            this.label1.TabIndex = 108;
            this.label1.Text = "Quick Report";
            // 
            // DTPListener
            // 
            this.DTPListener.Image = ((System.Drawing.Image)(resources.GetObject("DTPListener.Image")));
            this.DTPListener.Location = new System.Drawing.Point(17, 40);
            this.DTPListener.Name = "DTPListener";
            this.DTPListener.Size = new System.Drawing.Size(48, 48);
            this.DTPListener.TabIndex = 107;
            this.DTPListener.TabStop = false;
            // 
            // label2
            // 
            this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.label2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label2.Location = new System.Drawing.Point(166, 65);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(724, 2);
            this.label2.TabIndex = 110;
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // cbIntervalTo
            // 
            this.cbIntervalTo.CustomFormat = "dd/MM/yyyy HH:mm:ss";
            this.cbIntervalTo.Location = new System.Drawing.Point(162, 170);
            this.cbIntervalTo.Name = "cbIntervalTo";
            this.cbIntervalTo.Size = new System.Drawing.Size(227, 20);
            this.cbIntervalTo.TabIndex = 1;
            // 
            // dateTimePickerFlatTo
            // 
            this.dateTimePickerFlatTo.Location = new System.Drawing.Point(162, 212);
            this.dateTimePickerFlatTo.Name = "dateTimePickerFlatTo";
            this.dateTimePickerFlatTo.Size = new System.Drawing.Size(227, 20);
            this.dateTimePickerFlatTo.TabIndex = 3;
            this.dateTimePickerFlatTo.ValueChanged += new System.EventHandler(this.DateTimePickerFlatTo_ValueChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Times New Roman", 9F);
            this.label3.ForeColor = System.Drawing.Color.Black;
            this.label3.Location = new System.Drawing.Point(89, 215);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(24, 15);
            this.label3.TabIndex = 113;
            this.label3.Text = "To:";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("Times New Roman", 9F);
            this.label4.ForeColor = System.Drawing.Color.Black;
            this.label4.Location = new System.Drawing.Point(89, 170);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(38, 15);
            this.label4.TabIndex = 112;
            this.label4.Text = "From:";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Font = new System.Drawing.Font("Times New Roman", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label6.ForeColor = System.Drawing.Color.Black;
            this.label6.Location = new System.Drawing.Point(86, 91);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(324, 15);
            this.label6.TabIndex = 111;
            this.label6.Text = "Please select a valid period between the reports to compare";
            // 
            // cbIntervalFrom
            // 
            this.cbIntervalFrom.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            this.cbIntervalFrom.Location = new System.Drawing.Point(415, 170);
            this.cbIntervalFrom.Name = "cbIntervalFrom";
            this.cbIntervalFrom.ShowUpDown = true;
            this.cbIntervalFrom.Size = new System.Drawing.Size(96, 20);
            this.cbIntervalFrom.TabIndex = 2;
            // 
            // dateTimePickerFlatFrom
            // 
            this.dateTimePickerFlatFrom.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            this.dateTimePickerFlatFrom.Location = new System.Drawing.Point(415, 210);
            this.dateTimePickerFlatFrom.Name = "dateTimePickerFlatFrom";
            this.dateTimePickerFlatFrom.ShowUpDown = true;
            this.dateTimePickerFlatFrom.Size = new System.Drawing.Size(96, 20);
            this.dateTimePickerFlatFrom.TabIndex = 4;
            // 
            // ServerComboBox
            // 
            this.ServerComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ServerComboBox.FormattingEnabled = true;
            this.ServerComboBox.Location = new System.Drawing.Point(162, 123);
            this.ServerComboBox.Name = "ServerComboBox";
            this.ServerComboBox.Size = new System.Drawing.Size(227, 21);
            this.ServerComboBox.TabIndex = 0;
            this.ServerComboBox.SelectedIndexChanged += new System.EventHandler(this.ServerComboBox_SelectedIndexChanged);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Font = new System.Drawing.Font("Times New Roman", 9F);
            this.label7.ForeColor = System.Drawing.Color.Black;
            this.label7.Location = new System.Drawing.Point(89, 125);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(62, 15);
            this.label7.TabIndex = 125;
            this.label7.Text = "Server(s):";
            // 
            // GenerateReportInfoLabel
            // 
            this.GenerateReportInfoLabel.Font = new System.Drawing.Font("Times New Roman", 9F);
            this.GenerateReportInfoLabel.ForeColor = System.Drawing.Color.Black;
            this.GenerateReportInfoLabel.Location = new System.Drawing.Point(72, 77);
            this.GenerateReportInfoLabel.Name = "GenerateReportInfoLabel";
            this.GenerateReportInfoLabel.Size = new System.Drawing.Size(737, 42);
            this.GenerateReportInfoLabel.TabIndex = 126;
            this.GenerateReportInfoLabel.Text = "The range of time frames you are selecting has to be the time frame or subset of tim" +
                "e frame between reports you are comparing. Please make sure the intervals are val" +
                "id";
            this.GenerateReportInfoLabel.Visible = false;
            // 
            // FlatReportComboBox
            // 
            this.FlatReportComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.FlatReportComboBox.FormattingEnabled = true;
            this.FlatReportComboBox.Location = new System.Drawing.Point(162, 258);
            this.FlatReportComboBox.Name = "FlatReportComboBox";
            this.FlatReportComboBox.Size = new System.Drawing.Size(227, 21);
            this.FlatReportComboBox.TabIndex = 5;
            this.FlatReportComboBox.SelectedIndexChanged += new System.EventHandler(this.FlatReportComboBox_SelectedIndexChanged);
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Font = new System.Drawing.Font("Times New Roman", 9F);
            this.label12.ForeColor = System.Drawing.Color.Black;
            this.label12.Location = new System.Drawing.Point(89, 258);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(58, 15);
            this.label12.TabIndex = 155;
            this.label12.Text = "Report as:";
            // 
            // GenerateReportText2Label
            // 
            this.GenerateReportText2Label.Font = new System.Drawing.Font("Times New Roman", 9F);
            this.GenerateReportText2Label.ForeColor = System.Drawing.Color.Black;
            this.GenerateReportText2Label.Location = new System.Drawing.Point(72, 78);
            this.GenerateReportText2Label.Name = "GenerateReportText2Label";
            this.GenerateReportText2Label.Size = new System.Drawing.Size(737, 41);
            this.GenerateReportText2Label.TabIndex = 156;
            this.GenerateReportText2Label.Text = "You cannot generate the report because there are no snapshots for this data collec" +
                "tion available. Please run the data collection first and try to generate the rep" +
                "ort again.";
            this.GenerateReportText2Label.Visible = false;
            // 
            // GenerateReportButton
            // 
            this.GenerateReportButton.Font = new System.Drawing.Font("Times New Roman", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.GenerateReportButton.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.GenerateReportButton.Location = new System.Drawing.Point(92, 358);
            this.GenerateReportButton.Name = "GenerateReportButton";
            this.GenerateReportButton.Size = new System.Drawing.Size(75, 23);
            this.GenerateReportButton.TabIndex = 6;
            this.GenerateReportButton.Text = "Generate";
            this.GenerateReportButton.UseVisualStyleBackColor = true;
            this.GenerateReportButton.Click += new System.EventHandler(this.GenerateReportButton_Click);
            // 
            // SaveReportButton
            // 
            this.SaveReportButton.Enabled = false;
            this.SaveReportButton.Font = new System.Drawing.Font("Times New Roman", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.SaveReportButton.Location = new System.Drawing.Point(277, 358);
            this.SaveReportButton.Name = "SaveReportButton";
            this.SaveReportButton.Size = new System.Drawing.Size(75, 23);
            this.SaveReportButton.TabIndex = 7;
            this.SaveReportButton.Text = "Save As";
            this.SaveReportButton.UseVisualStyleBackColor = true;
            this.SaveReportButton.Click += new System.EventHandler(this.StopReportButton_Click);
            // 
            // StatusLabel
            // 
            this.StatusLabel.AutoSize = true;
            this.StatusLabel.Font = new System.Drawing.Font("Times New Roman", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.StatusLabel.ForeColor = System.Drawing.Color.Black;
            this.StatusLabel.Location = new System.Drawing.Point(72, 387);
            this.StatusLabel.Name = "StatusLabel";
            this.StatusLabel.Size = new System.Drawing.Size(0, 15);
            this.StatusLabel.TabIndex = 123;
            this.StatusLabel.Visible = false;
            // 
            // linkLabel1
            // 
            this.linkLabel1.AutoSize = true;
            this.linkLabel1.Font = new System.Drawing.Font("Times New Roman", 9F);
            this.linkLabel1.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(102)))), ((int)(((byte)(204)))));
            this.linkLabel1.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.linkLabel1.Location = new System.Drawing.Point(72, 452);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Size = new System.Drawing.Size(67, 15);
            this.linkLabel1.TabIndex = 8;
            this.linkLabel1.TabStop = true;
            this.linkLabel1.Text = "Save report";
            this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            // 
            // label10
            // 
            this.label10.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.label10.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label10.Location = new System.Drawing.Point(9, 315);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(867, 2);
            this.label10.TabIndex = 120;
            this.label10.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // GenerateReportText1Label
            // 
            this.GenerateReportText1Label.AutoSize = true;
            this.GenerateReportText1Label.Font = new System.Drawing.Font("Times New Roman", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.GenerateReportText1Label.ForeColor = System.Drawing.Color.Black;
            this.GenerateReportText1Label.Location = new System.Drawing.Point(72, 340);
            this.GenerateReportText1Label.Name = "GenerateReportText1Label";
            this.GenerateReportText1Label.Size = new System.Drawing.Size(158, 15);
            this.GenerateReportText1Label.TabIndex = 118;
            this.GenerateReportText1Label.Text = "Generation of the report";
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(75, 411);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(277, 23);
            this.progressBar1.TabIndex = 122;
            // 
            // saveReportAsPopupMenu
            // 
            this.saveReportAsPopupMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.htmlToolStripMenuItem1,
            this.csvToolStripMenuItem1});
            this.saveReportAsPopupMenu.Name = "saveReportAsPopupMenu";
            this.saveReportAsPopupMenu.Size = new System.Drawing.Size(146, 48);
            // 
            // htmlToolStripMenuItem1
            // 
            this.htmlToolStripMenuItem1.Name = "htmlToolStripMenuItem1";
            this.htmlToolStripMenuItem1.Size = new System.Drawing.Size(145, 22);
            this.htmlToolStripMenuItem1.Text = "as HTML";
            this.htmlToolStripMenuItem1.Click += new System.EventHandler(this.HTMLToolStripMenuItemClik);
            // 
            // csvToolStripMenuItem1
            // 
            this.csvToolStripMenuItem1.Name = "csvToolStripMenuItem1";
            this.csvToolStripMenuItem1.Size = new System.Drawing.Size(145, 22);
            this.csvToolStripMenuItem1.Text = "as CSV";
            this.csvToolStripMenuItem1.Click += new System.EventHandler(this.CSVToolStripMenuItemClik);
            // 
            // saveReportAsPopupMenuLinkLabel
            // 
            this.saveReportAsPopupMenuLinkLabel.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.htmlLabelSaveReportAsPopupMenu,
            this.csvLabelSaveReportAsPopupMenu});
            this.saveReportAsPopupMenuLinkLabel.Name = "saveReportAsPopupMenu";
            this.saveReportAsPopupMenuLinkLabel.Size = new System.Drawing.Size(153, 70);
            // 
            // htmlLabelSaveReportAsPopupMenu
            // 
            this.htmlLabelSaveReportAsPopupMenu.Name = "htmlLabelSaveReportAsPopupMenu";
            this.htmlLabelSaveReportAsPopupMenu.Size = new System.Drawing.Size(152, 22);
            this.htmlLabelSaveReportAsPopupMenu.Text = "as HTML";
            this.htmlLabelSaveReportAsPopupMenu.Click += new System.EventHandler(this.htmlLabel_Click);
            // 
            // csvLabelSaveReportAsPopupMenu
            // 
            this.csvLabelSaveReportAsPopupMenu.Name = "csvLabelSaveReportAsPopupMenu";
            this.csvLabelSaveReportAsPopupMenu.Size = new System.Drawing.Size(152, 22);
            this.csvLabelSaveReportAsPopupMenu.Text = "as CSV";
            this.csvLabelSaveReportAsPopupMenu.Click += new System.EventHandler(this.csvLabelclik);
            // 
            // QuickReportUserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.GenerateReportText2Label);
            this.Controls.Add(this.label12);
            this.Controls.Add(this.FlatReportComboBox);
            this.Controls.Add(this.GenerateReportInfoLabel);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.ServerComboBox);
            this.Controls.Add(this.dateTimePickerFlatFrom);
            this.Controls.Add(this.cbIntervalFrom);
            this.Controls.Add(this.StatusLabel);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.label10);
            this.Controls.Add(this.linkLabel1);
            this.Controls.Add(this.GenerateReportText1Label);
            this.Controls.Add(this.SaveReportButton);
            this.Controls.Add(this.GenerateReportButton);
            this.Controls.Add(this.cbIntervalTo);
            this.Controls.Add(this.dateTimePickerFlatTo);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.DTPListener);
            this.Name = "QuickReportUserControl";
            this.Size = new System.Drawing.Size(818, 499);
            ((System.ComponentModel.ISupportInitialize)(this.DTPListener)).EndInit();
            this.saveReportAsPopupMenu.ResumeLayout(false);
            this.saveReportAsPopupMenuLinkLabel.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// Generate does not start a run itself; it shows the HTML/CSV popup below the button, and
        /// the chosen item starts generation.
        /// </summary>
        private void GenerateReportButton_Click(object sender, System.EventArgs e)
        {
            saveReportAsPopupMenu.Show(this, new Point(GenerateReportButton.Left, GenerateReportButton.Bottom));
        }

        /// <summary>
        /// Save As is wired to cancellation, so clicking it during a run stops the run.
        /// </summary>
        private void StopReportButton_Click(object sender, EventArgs e)
        {
            SessionCancelAll();
        }

        private void ServerComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        private void DateTimePickerFlatTo_ValueChanged(object sender, EventArgs e)
        {
        }

        private void FlatReportComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Shows the second popup, whose items open an existing report or generate a missing one.
        /// </summary>
        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            saveReportAsPopupMenuLinkLabel.Show(this, new Point(linkLabel1.Left, linkLabel1.Bottom));
        }

        /// <summary>
        /// The format must be set before GenerateChanges because the options and the file name read
        /// it.
        /// </summary>
        private void HTMLToolStripMenuItemClik(object sender, System.EventArgs e)
        {
            _reportFormat = EmailReportDisposition.AttachmentAsHTML;
            GenerateChanges();
        }

        private void CSVToolStripMenuItemClik(object sender, EventArgs e)
        {
            _reportFormat = EmailReportDisposition.AttachmentAsCSV;
            GenerateChanges();
        }

        /// <summary>
        /// Sets the format first because the report path depends on it, then opens or generates the
        /// report.
        /// </summary>
        private void htmlLabel_Click(object sender, EventArgs e)
        {
            _reportFormat = EmailReportDisposition.AttachmentAsHTML;
            DisplayResultInFirstTab();
        }

        private void csvLabelclik(object sender, EventArgs e)
        {
            _reportFormat = EmailReportDisposition.AttachmentAsCSV;
            DisplayResultInFirstTab();
        }

        /// <summary>
        /// Used with Invoke; the single-element argument array passed with it must match this
        /// signature.
        /// </summary>
        private delegate void ReportFinishedHandler(ReportResultEventArgs e);

        /// <summary>
        /// The Invoke argument array in pbListener_PercentCompletedChanged must list values in
        /// exactly this order and these types.
        /// </summary>
        private delegate void ProgressUpdateHandler(int pb_pos_value, string label_text, int pb_min_value, int pb_max_value, string pb_style);
    }
}
