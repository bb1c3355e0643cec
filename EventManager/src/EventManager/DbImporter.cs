/*
 * Lets the user pick a profile and a day range and imports that profile's repository event files
 * (*.edf) into a SQL Server reporting database. The constructor loads one LogsInfoManager per
 * profile and fills the profile list. The Import button builds a UTC period, and Import calls
 * FindAllInRepo to choose the files whose span fits the period, widened by dates the database
 * already holds for each computer. A named mutex and a waiting dialog gate the run against other
 * holders. The progress form then drives RunTask, which opens the connection, runs
 * ElmDataBaseImporter and signals waitHandle so Import can report the result.
 */
using ELMLib;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;

using ELMLib.Configuration;
using ELMLib.Helpers;
using ELMLib.Impersonation;
using ELMLib.Logging;

using EventManager.UI;

using IImpersonator = ELMLib.Impersonation.IImpersonator;
using ImpersonationContext = ELMLib.Impersonation.ImpersonationContext;
using ImpersonatorFactory = ELMLib.Impersonation.ImpersonatorFactory;

using EllaVanLib;

using RepositoryLib;
using sessioninterfaces;

namespace EventManager
{
    /// <summary>
    /// Dialog that also acts as the ILongTask driven by the progress form; RunTask, CancelTask and
    /// IsCanceled are its side of that contract.
    /// </summary>
    public class DbImporter : Form, ILongTask
    {
        /// <summary>
        /// Keyed by the encoded profile name from TaskInfo.Profile, filled by LoadRepositories;
        /// FindAllInRepo converts the combo box's display text back to this key.
        /// </summary>
        private readonly Dictionary<string, LogsInfoManager> dic = new Dictionary<string, LogsInfoManager>();
        /// <summary>
        /// One entry per profile, in the same order as the combo box items, so a combo box index is
        /// also an index into this list.
        /// </summary>
        private readonly List<TaskInfo> _tasksInfo;
        /// <summary>
        /// Waits on the import mutex off the UI thread while the waiting dialog is shown; its
        /// completion closes that dialog.
        /// </summary>
        private readonly BackgroundWorker backgroundWorkerWriteLog = new BackgroundWorker();
        private readonly WaitingForm waiting = new WaitingForm();
        /// <summary>
        /// Log names of the files chosen by FindAllInRepo, added in step with the file list and
        /// passed to the importer in RunTask.
        /// </summary>
        private readonly List<string> logNames = new List<string>();

        
        /// <summary>
        /// Reset before each run and set at the end of RunTask, so Import blocks until the import
        /// thread is done.
        /// </summary>
        private readonly ManualResetEvent waitHandle;
        /// <summary>
        /// Task of the currently selected profile, set by cbProfile_SelectedIndexChanged.
        /// </summary>
        private TaskInfo _taskInfo;

        /// <summary>
        /// Start of the import period in UTC: local midnight of the From day.
        /// </summary>
        private DateTime _periodFrom;
        /// <summary>
        /// End of the import period in UTC: 23:59:59 local time on the To day.
        /// </summary>
        private DateTime _periodTo;


        /// <summary>
        /// Created on the first Import and reused on later runs.
        /// </summary>
        private ElmDataBaseImporter eDatabaseImporter;
        /// <summary>
        /// Empty means the last RunTask succeeded; otherwise the message to show, cleared once it
        /// has been shown.
        /// </summary>
        private string worker_error;
        private Mutex mutex;
        
        private DbHelper _dbHelper;
        private SQLReportingSettings _sqlReportingSettings;

        private readonly IHealthDataProvider healthDataProvider;
        private readonly IImpersonationToken _impersonationAAToken;

        private Button btnImport;
        private Button btnCancel;
        private Label label1;
        private DateTimePicker dtpPeriodFrom;
        private Label label2;
        private Label label3;
        private DateTimePicker dtpPeriodTo;
        private ComboBox cbProfile;
        private Label label4;
        private IContainer components = null;


        public DbImporter(
            List<TaskInfo> tasksInfo, 
            string profile,
            IHealthDataProvider healthProvider,
            IImpersonationToken impersonationAAToken )
        {
            _tasksInfo = tasksInfo;
            healthDataProvider = healthProvider;
            _impersonationAAToken = impersonationAAToken;

            // initialize LogWriting BackgroundWorker and attach events
            backgroundWorkerWriteLog.DoWork += delegate(object m, DoWorkEventArgs e) {
                // Argument is the flag from RegistryHelper.CreateMutex, handed over by Import.
                bool createdNew = (bool)e.Argument;
                try
                {
                    if (!createdNew)
                    {
                        // When another holder owns the mutex, this waits until it is released and
                        // then releases at once, so the wait only acts as a gate; the UI thread
                        // takes the mutex itself afterwards.
                        mutex.WaitOne();
                        mutex.ReleaseMutex();
                    }
                }
                catch (Exception ex)
                {
                    // Errors are traced and swallowed so the worker still completes and the
                    // waiting dialog is closed.
                    Tracer.TraceError(0u, StringTable.cr(1799765827) + ex.ToString());
                }
            };
            backgroundWorkerWriteLog.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorkerWriteLog_RunWorkerCompleted);
            InitializeComponent();
            try
            {
                // With no tasks the form opens with Import disabled and no profile selected.
                if (tasksInfo.Count > 0)
                {
                    // The repositories are read under the supplied token, so the logs are loaded
                    // with that identity.
                    using (new ImpersonationContext(impersonationAAToken))
                    {
                        this.LoadRepositories();
                    }
                    this.FillProfile();

                    this._sqlReportingSettings = ConfigurationHelper.GetSqlReportingSettings();

                    // Missing settings are treated the same as reporting being turned off.
                    bool currentProductIsEnabled = this._sqlReportingSettings != null && this._sqlReportingSettings.Enabled;

                    if (currentProductIsEnabled)
                    {
                        // Built for the first profile; the selection change at the next step
                        // rebuilds it for the chosen profile.
                        this._dbHelper = new DbHelper(tasksInfo[0].Profile, _sqlReportingSettings);

                        this.FillPeriodFromFullRepository();
                    }
                    else
                        btnImport.Enabled = false;

                    // Moving the index from -1 to 0 fires cbProfile_SelectedIndexChanged, which is
                    // what first sets _taskInfo.
                    cbProfile.SelectedIndex = 0;
                }
                else
                    btnImport.Enabled = false;


                this.waitHandle = new ManualResetEvent(false);

                worker_error = String.Empty;

                if (!String.IsNullOrEmpty(profile))
                {
                    // Every matching profile updates the selection, so if several decode to the
                    // same name, the last one wins.
                    for (int i = 0; i < _tasksInfo.Count; i++)
                    {
                        if (Shared_Methods.ConvertEncodedManObjNameToNormal(_tasksInfo[i].Profile) == profile)
                        {
                            cbProfile.SelectedIndex = i;
                        }
                    }
                }

            }
            catch(Exception ex)
            {
                // Any setup failure is shown to the user and the dialog closes.
                string message = String.Format(StringTable.cr(1799765783), ex.Message);
                MessageBox.Show(message, MessageTexts.sr(),MessageBoxButtons.OK, MessageBoxIcon.Error);
                Close();
            }
        }

        private void backgroundWorkerWriteLog_RunWorkerCompleted(Object sender, RunWorkerCompletedEventArgs e)
        {
            // Ends the modal ShowDialog in Import, which then carries on.
            this.waiting.Close();
        }

        private void FillProfile()
        {
            foreach (TaskInfo task in _tasksInfo)
            {
                this.cbProfile.Items.Add(Shared_Methods.ConvertEncodedManObjNameToNormal(task.Profile));
            }
        }

        public void CancelTask()
        {
            // Sets the importer's cancel flag; it expects Import to have created eDatabaseImporter
            // first.
            this.eDatabaseImporter.bCancel = true;
        }

        /// <summary>
        /// Runs on the progress form's side of the ILongTask contract. Any exception ends up in
        /// worker_error rather than being thrown, and waitHandle is set in every case.
        /// </summary>
        public void RunTask()
        {
            try
            {
                ImpersonatorFactory impersonatorFactory = new ImpersonatorFactory();
                // The database identity comes from the reporting settings: integrated security, or
                // the configured user and password.
                using (
                    IImpersonator impersonator = impersonatorFactory.CreateDataBaseImpersonator( 
                        this._sqlReportingSettings.IsIntegratedSecurityEnabled, 
                        this._sqlReportingSettings.User,
                        this._sqlReportingSettings.Password.StringToSecureString ()))
                {
                    using (SqlConnection connection = new SqlConnection(this._dbHelper.ConnectionString))
                    {
                        connection.Open();
                        // The database identity is only needed to open the connection; it is
                        // reverted straight after, and the import itself runs under the repository
                        // token.
                        impersonator.Undo();

                        Trace.TraceInformation("Import operation started.");

                        using (new ImpersonationContext(this._impersonationAAToken))
                        {
                            this.eDatabaseImporter.Run(connection, logNames);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceInformation("Import operation cancelled by error: " + ex);
                this.worker_error = ex.Message;
                // SQL Server error number 1105 gets its own message text instead of the raw
                // exception message.
                if (ex is SqlException exception && exception.Number == 1105)
                {
                    worker_error = MessageTexts.tu();
                }
            }

            // This sits outside the try, so it runs after success or failure and always releases
            // the wait in Import.
            this.eDatabaseImporter.pBar.Complete();
            this.waitHandle.Set();

        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        // import button handler
        private void btnImport_Click(object sender, EventArgs e)
        {
            // readjust import period
            DateTime dat = dtpPeriodFrom.Value;
            DateTime time = dtpPeriodFrom.Value;
            // Removes the time of day. For example, a picker value of 14:30 gives 00:00 local on
            // the same day, which is then converted to UTC.
            _periodFrom = dat.Subtract(time.TimeOfDay);
            
            _periodFrom = _periodFrom.ToUniversalTime();

            dat = dtpPeriodTo.Value;
            time = dtpPeriodTo.Value;
            _periodTo = dat.Subtract(time.TimeOfDay);
            // Moves the end to the last second of the To day, so a one-day range runs from
            // 00:00:00 to 23:59:59.
            _periodTo = _periodTo.Add(new TimeSpan ( 23,59,59));
            _periodTo = _periodTo.ToUniversalTime();

            // Only a To day before the From day is rejected; the same day on both pickers is a
            // valid one-day import.
            if ((_periodTo - _periodFrom).Ticks < 0)
            {
                MessageBox.Show(MessageTexts.tb(), MessageTexts.sr(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else
            {
                // Drops all pooled connections before the import opens new ones.
                SqlConnection.ClearAllPools();

                // run import task
                try
                {
                    this.Import();
                }
                catch (Exception t)
                {
                    MessageBox.Show(t.Message, MessageTexts.sr(),
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private void FillPeriodFromFullRepository()
        {
        }

        /// <summary>
        /// Catches any exception raised while handling a window message and shows it to the user,
        /// so the dialog stays open.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            try
            {
                base.WndProc(ref m);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, MessageTexts.sr(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        // do import operation
        private void Import()
        {
            bool toExit;
            ImpersonationContext impersonationContext;
            bool hlp;
            string nm;

            ImportPlan startEndDates;
            Trace.TraceInformation("Import started from " + this._periodFrom.ToString() + " to " + this._periodTo.ToString());
            try
            {
                // On later runs the importer is kept and only its file list is reset before new
                // paths are added.
                if (this.eDatabaseImporter == null)
                {
                    this.eDatabaseImporter = new ElmDataBaseImporter(ProductInfo.GetProductInfo().TempPath);
                }
                else
                {
                    this.eDatabaseImporter.ClearLogPaths();
                }

                startEndDates = new ImportPlan();

                using (impersonationContext = new ImpersonationContext(this._impersonationAAToken))
                {
                    // The repository is scanned under the repository token, but FindAllInRepo
                    // switches to the database identity for its date queries.
                    startEndDates = this.FindAllInRepo();
                }

                // Copies this profile's database tuning and retention settings onto the importer
                // for this run.
                this.eDatabaseImporter.BatchSize = this._dbHelper.BatchSize;
                this.eDatabaseImporter.BulkCopyTimeout = this._dbHelper.BulkCopyTimeout;
                this.eDatabaseImporter.DeadLockErrorCount = this._dbHelper.DeadLockErrorCount;
                this.eDatabaseImporter.StoreRecDays = this._dbHelper.StoreRecDays;
                this.eDatabaseImporter.DeleteOldRecs = this._dbHelper.DeleteOldRecs;

                this.eDatabaseImporter.SetDateFilter(this._periodFrom, this._periodTo);
                this.eDatabaseImporter.AddLogPaths(startEndDates.Files);

                // Reads the registry setting, passing whether this is a 64-bit process (pointer
                // size 8) along with the selected profile.
                this.eDatabaseImporter.WriteDescriptions = RegistryHelper.GetWriteDescriptionsState(
                    IntPtr.Size == 8,
                    this._taskInfo.Profile);

                if (startEndDates.Files.Count > 0)
                {
                    DateTime currTime = DateTime.Now;
                    currTime = currTime.Date;
                    currTime = currTime.ToUniversalTime();
                    currTime = currTime.AddDays(-this._dbHelper.StoreRecDays);
                    // The cutoff is local midnight today, in UTC, minus StoreRecDays; with 30
                    // days, records older than 30 days count as old. Because the click handler
                    // ensures _periodTo ≥ _periodFrom, this holds exactly when the cutoff is later
                    // than _periodFrom.
                    bool needDeleteOldData = this._dbHelper.DeleteOldRecs && (currTime > this._periodFrom || currTime > this._periodTo);

                    if (needDeleteOldData)
                    {
                        string text = MessageTexts.sv();
                        currTime = currTime.ToLocalTime();
                        DialogResult result = MessageBox.Show(
                            String.Format(text,
                            currTime.ToShortDateString()),
                            MessageTexts.sr(),
                            MessageBoxButtons.YesNo,
                            MessageBoxIcon.Warning);

                        // Anything but Yes cancels the import.
                        toExit = result != DialogResult.Yes;

                        if (toExit)
                        {
                            // Resets the pickers to a window that ends now and starts StoreRecDays
                            // ago, inside the retention range.
                            this.dtpPeriodTo.Value = DateTime.Now;
                            dtpPeriodFrom.Value = DateTime.Now.AddDays(-_dbHelper.StoreRecDays);
                            return;
                        }
                    }

                    // Asks for the named mutex already owned; hlp is handed to the worker as its
                    // createdNew flag.
                    this.mutex = RegistryHelper.CreateMutex(true, StringTable.cr(1799758110), out hlp);

                    using (this.mutex)
                    {
                        backgroundWorkerWriteLog.RunWorkerAsync(hlp); // Writing of last entries asynchronously
                        // Blocks the UI until the worker has passed the mutex gate and closed this
                        // dialog.
                        waiting.ShowDialog(this);

                        // When the mutex already existed, the UI thread takes ownership itself
                        // here. Because a Mutex belongs to the thread that owns it, the release in
                        // the finally block must run on this same thread.
                        if (!hlp)
                            this.mutex.WaitOne();

                        try
                        {
                            using (ProgressBarF progressbar = new ProgressBarF())
                            {
                                this.eDatabaseImporter.pBar = progressbar;
                                // Reset first so a signal left over from an earlier run cannot end
                                // the wait below early.
                                waitHandle.Reset();
                                progressbar.Do(this);

                                // Waits for RunTask to finish on the progress form's side before
                                // the mutex is released.
                                waitHandle.WaitOne();
                            }
                        }
                        finally
                        {
                            this.mutex.ReleaseMutex();
                        }
                    }

                    // Errors take precedence over cancel, and cancel takes precedence over
                    // success, when choosing the message.
                    if (worker_error.Length > 0)
                    {
                        MessageBox.Show(worker_error, MessageTexts.sr(),
                                    MessageBoxButtons.OK, MessageBoxIcon.Error);

                        this.worker_error = String.Empty;
                    }
                    else
                    {
                        if (this.IsCanceled())
                        {
                            MessageBox.Show(MessageTexts.tg(), MessageTexts.sr(),
                                    MessageBoxButtons.OK, MessageBoxIcon.Warning);

                        }
                        else
                        {
                            Trace.TraceInformation("import operation completed. Records imported: {0}", this.eDatabaseImporter.TotalRecordsImported);

                            MessageBox.Show(MessageTexts.sz(), MessageTexts.sr(),
                                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                    }
                }
                else if (startEndDates.HasOutsideEvents)
                {
                    // Reached only when no file qualified but some files overlap the period; the
                    // range from FindDateBorders is offered as a replacement period.
                    nm = string.Format(MessageTexts.th(),
                        startEndDates.RangeStart.ToString("dd.MM.yyyy"),
                        startEndDates.RangeEnd.ToString("dd.MM.yyyy"));
                    DialogResult result = MessageBox.Show(nm, MessageTexts.sr(),
                                         MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

                    bool toFill = result == DialogResult.Yes;

                    if (toFill)
                    {
                        this.dtpPeriodFrom.Value = startEndDates.RangeStart;
                        this.dtpPeriodTo.Value = startEndDates.RangeEnd;
                    }
                }
                else
                {
                    MessageBox.Show(MessageTexts.td(), MessageTexts.sr(),
                                         MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception t)
            {
                Trace.TraceError(t.StackTrace);
                MessageBox.Show(t.Message, MessageTexts.sr(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private DateTime FindMinDate( string connectionString, DateTime defaultMin, string profile )
        {
            DateTime min = defaultMin;

            try
            {
                using (SqlConnection con = new SqlConnection(connectionString))
                {
                    con.Open();
                    using (SqlCommand cmd = new SqlCommand("sw_FindMinDate", con))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add(new SqlParameter("@source", SqlDbType.NVarChar, 255));
                        cmd.Parameters.Add(new SqlParameter("@oldest", SqlDbType.DateTime));
                        cmd.Parameters["@source"].Value = profile;
                        cmd.Parameters["@oldest"].Value = defaultMin;
                        cmd.Parameters.Add(new SqlParameter("@min", SqlDbType.DateTime));
                        cmd.Parameters["@min"].Direction = ParameterDirection.Output;
                        cmd.ExecuteNonQuery();
                        // A DBNull output fails this test and keeps the default.
                        if (cmd.Parameters["@min"].Value is DateTime)
                        {
                            min = (DateTime)cmd.Parameters["@min"].Value;
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(StringTable.cr(1799758267), ex.Message);
            }

            return min;
        }

        private DateTime FindMaxDate( string connectionString, DateTime defaultMax, string profile)
        {
            DateTime max = defaultMax;
            
            try
            {
                using (SqlConnection con = new SqlConnection(connectionString))
                {
                    con.Open();
                    using (SqlCommand cmd = new SqlCommand("sw_FindMaxDate", con))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add(new SqlParameter("@source", SqlDbType.NVarChar, 255));
                        cmd.Parameters.Add(new SqlParameter("@oldest", SqlDbType.DateTime));
                        cmd.Parameters["@source"].Value = profile;
                        cmd.Parameters["@oldest"].Value = defaultMax;
                        cmd.Parameters.Add(new SqlParameter("@max", SqlDbType.DateTime));
                        cmd.Parameters["@max"].Direction = ParameterDirection.Output;
                        cmd.ExecuteNonQuery();
                        if (cmd.Parameters["@max"].Value is DateTime)
                        {
                            max = (DateTime)cmd.Parameters["@max"].Value;
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(StringTable.cr(1799757858), ex.Message);
            }

            return max;
        }

        public bool IsCanceled()
        {
            bool hlp = this.eDatabaseImporter.bCancel;
            return hlp;
        }

        private void cbProfile_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cbProfile.SelectedIndex >= 0)
            {
                // The index also points into _tasksInfo, because FillProfile added one item per
                // task in order.
                this._taskInfo = _tasksInfo[cbProfile.SelectedIndex];

                // Settings are read again on every selection, and DbHelper is rebuilt for the
                // newly selected profile.
                this._sqlReportingSettings = ConfigurationHelper.GetSqlReportingSettings();
                bool currentProductIsEnabled = this._sqlReportingSettings != null && this._sqlReportingSettings.Enabled;

                if (currentProductIsEnabled)
                {
                    this._dbHelper = new DbHelper(this._taskInfo.Profile, this._sqlReportingSettings);
                    this.FillPeriodFromFullRepository();
                }
                else
                    btnImport.Enabled = false;
            }
        }
        
        
        /// <summary>
        /// Lists every .edf file under the selected repository and keeps those to import, filling
        /// logNames to match. It also flags files that overlap the period but fail the fit test,
        /// and returns the fallback range from FindDateBorders for Import to offer.
        /// </summary>
        private ImportPlan FindAllInRepo()
        {
            this.logNames.Clear();

            DateTime periodStart;
            DateTime periodEnd;

            if (!Directory.Exists(_taskInfo.FullRepositoryPath))
            {
                Directory.CreateDirectory(_taskInfo.FullRepositoryPath);
            }

            string[] files = Directory.GetFiles(_taskInfo.FullRepositoryPath, "*.edf", SearchOption.AllDirectories);

            // Local cache that hides the field of the same name: each computer's database date
            // range is queried once, on its first file.
            Dictionary<string, ProfileDateRange> dic = new Dictionary<string, ProfileDateRange>();
            RepositoryBounds bounds = this.FindDateBorders(this._periodFrom, this._periodTo);

            DateTime minFileDate = _periodFrom < bounds.Earliest ? bounds.Earliest : _periodFrom;

            List<string> ret = new List<string>();
            ImportPlan retVal = new ImportPlan();
            retVal.HasOutsideEvents = false;
            retVal.Files = ret;
            retVal.RangeStart = bounds.FileStart;
            retVal.RangeEnd = bounds.FileEnd;

            foreach (string file in files)
            {
                try
                {
                    string currentFileName = Path.GetFileName(file);

                    // The computer name is the name of the file's parent folder.
                    string currentComputerName = Path.GetFileName(Path.GetDirectoryName(file));

                    // Maps the file to its older name through the selected profile's
                    // LogsInfoManager; an empty result means the full path is parsed instead. A
                    // missing profile key throws and is handled as a broken file.
                    currentFileName = this.dic[Shared_Methods.ConvertNormalToEncodedManObjName(cbProfile.SelectedItem.ToString())].GetOldFileName(currentFileName, currentComputerName);
                    
                    if (string.IsNullOrEmpty(currentFileName))
                    {
                        currentFileName = file;
                    }

                    uint left, right;

                    string computerName = currentComputerName;

                    if (SafeRepository.ParseEventFileName(
                        currentFileName,
                        computerName,
                        out string logname,
                        out left,
                        out DateTime minDate,
                        out right,
                        out DateTime maxDate) == false)
                    {
                        // A name that cannot be parsed throws here; the catch at the end of the
                        // loop logs the file as broken and skips it.
                        throw new ArgumentException(computerName, currentFileName);
                    }

                                  
                    if (dic.ContainsKey ( currentComputerName) == false)
                    {
                        ImpersonatorFactory factory = new ImpersonatorFactory();
                        using (IImpersonator impersonator = factory.CreateDataBaseImpersonator(
                            this._sqlReportingSettings.IsIntegratedSecurityEnabled,
                            this._sqlReportingSettings.User,
                            this._sqlReportingSettings.Password.StringToSecureString()))
                        {
                            periodStart = this.FindMinDate( this._dbHelper.ConnectionString, this._periodFrom, currentComputerName  );
                            periodEnd = this.FindMaxDate(this._dbHelper.ConnectionString, this._periodTo, currentComputerName);
                        }
                        dic.Add(currentComputerName, new ProfileDateRange(periodStart, periodEnd));
                    }
                    else
                    {
                        periodStart = dic[currentComputerName].Start;
                        periodEnd = dic[currentComputerName].End;
                    }

                    // Widens the window to include the dates already stored for this computer: the
                    // earlier start and the later end win.
                    DateTime myPeriodFrom = periodStart < minFileDate ? periodStart : minFileDate;
                    DateTime myPeriodTo = periodEnd > _periodTo ? periodEnd : _periodTo;


                    // The file must overlap the period and lie inside the widened window. For
                    // example, with a period from day 1 to day 3 and a database range starting on
                    // day 2, a file from day 0 to day 2 fails here because day 0 is before day 1.
                    if (minDate >= myPeriodFrom && minDate < _periodTo && maxDate <= myPeriodTo && maxDate > _periodFrom)
                    {
                        Tracer.TraceInfo(20u, "Compare file period: " + file + " From: " + myPeriodFrom.ToString() + "; To: " + myPeriodTo.ToString() + " runDtFrom: " + minDate.ToString() + " runDtTo: " + maxDate.ToString() + " (add)");
                        ret.Add(file);
                        this.logNames.Add(logname);

                        // Only the first included file of a computer records its window; the
                        // window is the same for every file of that computer anyway.
                        if (!this.eDatabaseImporter.EventsToDelete.ContainsKey(currentComputerName))
                        {
                            this.eDatabaseImporter.EventsToDelete.Add(currentComputerName, new KeyValuePair<DateTime, DateTime>(myPeriodFrom, myPeriodTo));
                        }
                    }
                    else
                    {
                        // True when the two spans overlap in any way, so the file holds events in
                        // the period but could not be imported as a whole.
                        if ((_periodFrom <= minDate && minDate <= _periodTo) ||
                            (_periodFrom <= maxDate && maxDate <= _periodTo) ||
                            (minDate <= _periodFrom && _periodFrom <= maxDate) ||
                            (minDate <= _periodTo && _periodTo <= maxDate))
                        {
                            Tracer.TraceInfo(20u, "Compare file period: " + file + " From: " + _periodFrom.ToString() + "; To: " + _periodTo.ToString() + " runDtFrom: " + minDate.ToString() + " runDtTo: " + maxDate.ToString() + " (repeat)");
                            retVal.HasOutsideEvents = true;
                        }
                        else
                        {
                            // Files outside the period are only traced; nothing else happens to
                            // them.
                            Tracer.TraceInfo(20u, "Compare file period: " + file + " From: " + myPeriodFrom.ToString() + "; To: " + myPeriodTo.ToString() + " runDtFrom: " + minDate.ToString() + " runDtTo: " + maxDate.ToString() + " (delete)");
                        }
                    }
                }
                catch (Exception)
                {
                    Trace.TraceInformation("Compare file period: Broken file: " + file);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Scans the repository file names for spans around the requested period. Earliest drops to
        /// the start of any file that straddles runDtFrom. FileStart and FileEnd take the span of a
        /// matching file that starts earlier than the current FileStart; with no match they stay at
        /// the requested range.
        /// </summary>
        private RepositoryBounds FindDateBorders(DateTime runDtFrom, DateTime runDtTo)
        {
            RepositoryBounds bounds = new RepositoryBounds();
            bounds.Earliest = runDtFrom;
            bounds.FileStart = runDtFrom;
            bounds.FileEnd = runDtTo;

            if (!System.IO.Directory.Exists(_taskInfo.FullRepositoryPath))
            {
                System.IO.Directory.CreateDirectory(_taskInfo.FullRepositoryPath);
            }

            foreach (string hlp in System.IO.Directory.GetFiles(_taskInfo.FullRepositoryPath, "*.edf", System.IO.SearchOption.AllDirectories)) 
            {
                Repository.ParseEventFileName(hlp, out string n, out string n1, out uint val3, out DateTime dt, out uint val4, out DateTime dti);

                // A file straddles runDtFrom when it starts before it and ends after it.
                if ((runDtFrom > dt && runDtFrom < dti && bounds.Earliest > dt))
                {
                    bounds.Earliest = dt;
                }

                if (runDtFrom < dt && runDtTo > dt && bounds.FileStart > dt)
                {
                    bounds.FileStart = dt;
                    bounds.FileEnd = dti;
                }
                else if ((dt < runDtFrom && runDtFrom < dti && bounds.FileStart > dt))
                {
                    bounds.FileStart = dt;
                    bounds.FileEnd = dti;
                }
            }


            return bounds;
        }

        /// <summary>
        /// Result of FindDateBorders; each field starts at the requested bounds.
        /// </summary>
        private struct RepositoryBounds
        {
            public DateTime Earliest;
            public DateTime FileStart;
            public DateTime FileEnd;
        }

        /// <summary>
        /// Cached database date range for one computer; the constructor replaces the DateTime.Now
        /// initial values.
        /// </summary>
        private sealed class ProfileDateRange
        {
            public readonly DateTime Start = DateTime.Now;
            public readonly DateTime End = DateTime.Now;

            public ProfileDateRange(DateTime start, DateTime end)
            {
                this.Start = start;
                this.End = end;
            }
        }

        /// <summary>
        /// Result of FindAllInRepo: files to import, whether any overlapping file was left out, and
        /// the suggested replacement range.
        /// </summary>
        private struct ImportPlan
        {
            public List<string> Files;
            public bool HasOutsideEvents;
            public DateTime RangeStart;
            public DateTime RangeEnd;
        }

        /// <summary>
        /// Builds one LogsInfoManager per profile and loads every computer folder in its
        /// repository. Dictionary.Add throws on a duplicate profile, which makes the constructor
        /// show an error and close.
        /// </summary>
        private void LoadRepositories()
        {
            foreach (TaskInfo task in this._tasksInfo)
            {
                dic.Add(task.Profile, new LogsInfoManager(task.FullRepositoryPath, this.healthDataProvider));

                List<string> computers = Repository.GetComputers(task.FullRepositoryPath);

                foreach (string computer in computers)
                {
                    this.dic[task.Profile].Load(computer);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Standard form pattern: designer components are disposed only on an explicit Dispose,
            // never from the finalizer.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls; resource keys and control names come from StringTable. Enter
        /// triggers Import and Escape triggers Cancel, and the profile list only allows listed
        /// items.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(DbImporter));
            this.btnImport = new Button();
            this.btnCancel = new Button();
            this.label1 = new Label();
            this.dtpPeriodFrom = new DateTimePicker();
            this.label2 = new Label();
            this.label3 = new Label();
            this.dtpPeriodTo = new DateTimePicker();
            this.cbProfile = new ComboBox();
            this.label4 = new Label();
            this.SuspendLayout();
            // 
            // btnImport
            // 
            resources.ApplyResources(this.btnImport, StringTable.cr(1799757976));
            this.btnImport.Name = StringTable.cr(1799757976);
            this.btnImport.UseVisualStyleBackColor = true;
            this.btnImport.Click += new EventHandler(this.btnImport_Click);
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, StringTable.cr(1799757960));
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Name = StringTable.cr(1799757960);
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, StringTable.cr(1799758008));
            this.label1.Name = StringTable.cr(1799758008);
            // 
            // dtpPeriodFrom
            // 
            resources.ApplyResources(this.dtpPeriodFrom, StringTable.cr(1799757995));
            this.dtpPeriodFrom.Checked = false;
            this.dtpPeriodFrom.Name = StringTable.cr(1799757995);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, StringTable.cr(1799758022));
            this.label2.Name = StringTable.cr(1799758022);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, StringTable.cr(1799758025));
            this.label3.Name = StringTable.cr(1799758025);
            // 
            // dtpPeriodTo
            // 
            resources.ApplyResources(this.dtpPeriodTo, StringTable.cr(1799758076));
            this.dtpPeriodTo.Name = StringTable.cr(1799758076);
            // 
            // cbProfile
            // 
            resources.ApplyResources(this.cbProfile, StringTable.cr(1799758057));
            this.cbProfile.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbProfile.FormattingEnabled = true;
            this.cbProfile.Name = StringTable.cr(1799758057);
            this.cbProfile.SelectedIndexChanged += new EventHandler(this.cbProfile_SelectedIndexChanged);
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, StringTable.cr(1799762785));
            this.label4.Name = StringTable.cr(1799762785);
            // 
            // DbImporter
            // 
            this.AcceptButton = this.btnImport;
            resources.ApplyResources(this, StringTable.cr(1799758619));
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.cbProfile);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.dtpPeriodTo);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.dtpPeriodFrom);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnImport);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = StringTable.cr(1799758607);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
