/*
 * EventManager.exe starts here and runs in one of two modes. In the first, args[0] contains
 * "OutputMode" and carries a task name after '='. Main checks storage settings, sets up tracing
 * and runs HandleTaskOutput, which imports that task's collected data and writes health events. In
 * the second, interactive mode, Main opens a rebuild dialog or a single-instance task window.
 * Every data path first reads the static license manager that Main stores at startup, so
 * InitLicenseManager must run before any of them. The helper types inflate gzip input and wrap the
 * directory container picker. RecordCache indexes '#'/'~'-encoded records from a gzip file and
 * deletes its inflated copy on Dispose.
 */
using ELMLib;
using ELMLib.Configuration;
using ELMLib.Helpers;
using ELMLib.Impersonation;
using ELMLib.License;
using ELMLib.Logging;
using EventManager;
using EventManager.UI;
using EllaVanLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using sessioninterfaces;

/// <summary>
/// Gives a readable, seekable stream over a source file, whether the file is gzip-compressed or
/// plain. The caller owns the returned stream through Close2.
/// </summary>
internal sealed class GzipFileSource
{
    private readonly string _pathToSource;

    private readonly string _tempFolder;

    /// <summary>
    /// Holds the stream from the latest OpenStream call. For gzip input it wraps a delete-on-close
    /// temp file, so closing it also removes the inflated copy.
    /// </summary>
    private Stream _stream;

    public GzipFileSource(string pathToSource, string tempFolder)
    {
        _pathToSource = pathToSource;
        _tempFolder = tempFolder;
    }

    /// <summary>
    /// For gzip input, inflates the whole source into a randomly named file under _tempFolder in 4
    /// KB chunks and returns that file. Any other file is opened read-only in place.
    /// </summary>
    public Stream OpenStream()
    {
        if (IsGzipFile(_pathToSource))
        {
            var tempFile = Path.Combine(_tempFolder, Path.GetRandomFileName());

            // A random name almost never exists already. Deleting it first makes sure File.Create
            // starts from an empty file.
            if (File.Exists(tempFile))
                File.Delete(tempFile);

            using (var gz = new Ellavan.Common.Compression.GZipStream(_pathToSource, Ellavan.Common.Compression.CompressionMode.Decompress, Ellavan.Common.Compression.CompressionLevel.Default))
            {
                // The folder is created before File.Create, because File.Create throws when the
                // target directory is missing.
                Directory.CreateDirectory(_tempFolder);
                // FileOptions.DeleteOnClose ties the temp file's lifetime to _stream, so Close2 is
                // the only cleanup needed.
                _stream = File.Create(tempFile, 4096 , FileOptions.DeleteOnClose);
                using (var binaryReader = new BinaryReader(gz))
                {
                    // set the buffer size to 4 KB
                    var buffer = new byte[4096];

                    // read until Read method returns 0 (end of the stream has been reached)
                    int length;
                    while ((length = binaryReader.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        _stream.Write(buffer, 0, length);
                    }
                }
            }
        }
        else
        {
            _stream = File.OpenRead(_pathToSource);
        }

        // After inflating, the position sits at the end of the written data, so the stream is
        // rewound before callers read it. A freshly opened plain file is already at zero.
        _stream.Seek(0, SeekOrigin.Begin);
        return _stream;
    }

    /// <summary>
    /// A second call does nothing, because _stream is null after the first.
    /// </summary>
    public void Close2()
    {
        _stream?.Close();
        _stream = null;
    }

    /// <summary>
    /// Compares the first two bytes with the gzip magic pair 0x1f 0x8b. A file shorter than two
    /// bytes fails the test because ReadByte returns -1, so an empty file gives false. A missing
    /// file makes File.Open throw. FileShare.ReadWrite lets the check run on a file that another
    /// process holds open for writing.
    /// </summary>
    public static bool IsGzipFile(string fileName)
    {
        // Gzip иммет одинаковый заголовок
        // http://www.zlib.org/rfc-gzip.html#member-format

        var gZipHeader = new[] { 0x1f, 0x8b };

        var isGZip = true;
        using (var fs = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        {
            foreach (var b in gZipHeader)
            {
                if (b != fs.ReadByte())
                {
                    isGZip = false;
                    break;
                }
            }
        }
        return isGZip;
    }
}

internal sealed partial class ContainerBrowser
{
    /// <summary>
    /// Calls the native directory-services container browse dialog through the Unicode entry point.
    /// </summary>
    [DllImport("dsuiext.dll", EntryPoint = "DsBrowseForContainerW", CharSet = CharSet.Unicode)]
    private static extern int BrowseForContainer(ref BrowseInfo browseInfo);

    /// <summary>
    /// Fills in the size and buffer fields the native call needs, shows the dialog, and maps its
    /// return code to a LogonResult. The caller reads the chosen container from p.ResultPath after
    /// the call, because p is passed by ref.
    /// </summary>
    public static LogonResult ShowContainerDialog(ref BrowseInfo p)
    {
        // The native API checks the structure size it receives, so this must be set before the
        // call.
        p.StructSize = Marshal.SizeOf(p);

        // Both strings are padded to 256 characters, so the native side has room to write the path
        // back. The length fields report that buffer size.
        p.Path = PreallocateBuffer(p.Path, 256);
        p.PathLength = p.Path.Length;

        p.ResultPath = PreallocateBuffer(null, 256);
        p.ResultPathLength = p.ResultPath.Length;

        int iRes = BrowseForContainer(ref p);
        var result = GetResult(iRes);
        return result;
    }

    /// <summary>
    /// Null or empty input becomes 256 NUL characters. A shorter string is copied into a 256-char
    /// array padded with NULs; for example, an 8-char path becomes 8 characters plus 248 NULs. A
    /// string at least maxLength long is returned unchanged.
    /// </summary>
    private static string PreallocateBuffer(string curString, int maxLength)
    {
        var result = curString;
        if (string.IsNullOrEmpty(curString))
        {
            result = new string((char)0, 256);
        }
        else
        {
            if (curString.Length < maxLength)
            {
                var array = new char[256];
                curString.CopyTo(0, array, 0, curString.Length);
                result = new string(array);
            }
        }
        return result;
    }

    /// <summary>
    /// Return codes -1, 1 and 2 are cast straight to LogonResult. Any other code, such as 0, throws
    /// ArgumentException.
    /// </summary>
    private static LogonResult GetResult(int iRes)
    {
        switch (iRes)
        {
            case -1:
            case 1:
            case 2:
                return (LogonResult)iRes;

            default:
                throw new ArgumentException("DSUIAPI_ERROR_API_CANCELLED");
        }
    }

    /// <summary>
    /// Sequential Unicode layout must match the native structure field for field, so fields must
    /// not be reordered, added or removed.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct BrowseInfo
    {
        public int StructSize;
        public IntPtr Owner;
        public string Caption;
        public string Title;
        public string Root;
        public string Path;
        public int PathLength;
        public int Flags;
        public IntPtr Callback;
        public IntPtr CallbackData;
        public int FilterFlags;
        public string ObjectClass;
        public string ObjectAttribute;
        public string ResultPath;
        public int ResultPathLength;
    }
}

/// <summary>
/// One record decoded from a '#'-separated line of key~value pairs, tagged with the zero-based line
/// it came from.
/// </summary>
internal sealed class ParsedRecord
{
    /// <summary>
    /// RecordCache.GetRecord uses this zero-based line to find and re-read the record later.
    /// </summary>
    public int LineNumber;
    public uint Index;
    public string Value = string.Empty;
    public string Name = string.Empty;

    /// <summary>
    /// A private constructor, so instances only come from Parse.
    /// </summary>
    private ParsedRecord()
    {
    }

    /// <summary>
    /// Splits the line on '#', dropping empty parts, then splits each part on '~' and unescapes the
    /// value. For example, "Risk~A#RiskAssignmentCount~3#DN~x" gives Name "A" and Index 3, and
    /// gives Value "x" only when the flag is true. Unknown keys are ignored. A part with no '~'
    /// makes riskPropValue[1] throw.
    /// </summary>
    public static ParsedRecord Parse(string riskStr, int iNumber, bool needFillFullRiskProperty)
    {
        var t = new ParsedRecord();
        var riskArray = riskStr.Split(new[] { '#' }, StringSplitOptions.RemoveEmptyEntries);
        foreach (var riskPart in riskArray)
        {
            var riskPropValue = riskPart.Split('~');
            riskPropValue[1] = AD_Utils.UnescapeString(riskPropValue[1]);
            switch (riskPropValue[0])
            {
                case "Risk":
                    t.Name = riskPropValue[1];
                    break;

                case "RiskAssignmentCount":
                    // When the text is not a valid uint, TryParse sets Index to 0.
                    uint.TryParse(riskPropValue[1], out t.Index);
                    break;

                case "DN":
                    // When the flag is false, Value stays empty. RecordCache treats an empty Value
                    // as a sign that the record must be reloaded from the file.
                    if (needFillFullRiskProperty)
                        t.Value = riskPropValue[1];
                    break;
            }
        }

        t.LineNumber = iNumber;

        return t;
    }
}

internal static class Program
{
    /// <summary>
    /// Set once in Main and read by every path that decides whether to process data.
    /// </summary>
    private static ILicenseManager _licenseManager;

    public static ILicenseManager GetLicenseManager()
    {
        return _licenseManager;
    }

    private static void InitLicenseManager(ILicenseManager licenseManager)
    {
        _licenseManager = licenseManager;
    }

    /// <summary>
    ///     The main entry point for the application.
    /// </summary>
    [STAThread]
    static void Main(string[] args)
    {
        try
        {
            // CatchException sends exceptions on the UI thread to Application_ThreadException
            // instead of the default error dialog.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);

            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            Application.ThreadException += Application_ThreadException;

            // The maximum is set before the minimum so that the minimum of 10 never goes above the
            // current maximum. Their return values are not checked.
            ThreadPool.SetMaxThreads(20, 20);
            ThreadPool.SetMinThreads(10, 10);
            var q = new LicenseManager(Ellavan.AuditCore.ConfigServerFactory.GetInstance());
            InitLicenseManager(q);

            // The match uses Contains, so any first argument that includes "OutputMode" selects
            // task-output mode.
            var outputModeRequired = args.Length > 0 && args[0].Contains("OutputMode");
            string nameManagedObj = null;

            if (outputModeRequired)
            {
                #region Output

#pragma warning disable SCS0005
                // Takes the text after the first '='. With no '=', IndexOf gives -1 and the whole
                // argument is used; for example, "OutputMode=Task1" gives "Task1".
                nameManagedObj = args[0].Substring(args[0].IndexOf('=') + 1);
#pragma warning restore SCS0005

                try
                {
                    // When the watchdog reports no configured space, the process only writes a
                    // trace error and exits; no health events are written.
                    var spaceAvailable = ConfigurationManager.IsSpaceAvailableByWatchDog();
                    if (spaceAvailable)
                        ConfigurationManager.CheckNaRoot();
                    else
                    {
                        Trace.TraceError("CollectEngine root is not specified in Watch Dog Settings page. Use Edit Collection Task Wizard to configure.");
                        return;
                    }
                }
                catch (Exception ex)
                {
                    // Tracing is not set up yet at this point, so a configuration failure is
                    // reported as start, error and completed-with-errors events in the event log
                    // before exiting.
                    var logWriter = new EventLogWrapper(ProductInfo.GetProductInfo().EventLogSource, ProductInfo.GetProductInfo().EventLogName);
                    var writer = new HealthLogWriter((IEventLogWrapper)logWriter, new[] { Shared_Methods.ConvertEncodedManObjNameToNormal(nameManagedObj) });
                    writer.LoadOmitList(GetOmmitListDbFolder());
                    writer.AppendRecord(EventsHelper.GetStartTaskEvent());
                    writer.AppendRecord(EventsHelper.GetCommonErrorWithoutTargetEvent(
                        string.Format(CultureInfo.CurrentCulture, MessageTexts.sm(), ex.Message)));
                    writer.AppendRecord(EventsHelper.GetTaskCompletedWithErrorsEvent());
                    return;
                }

                // The trace log name includes the task name, so each task gets its own log file.
                InitTrace(nameManagedObj);

                Tracer.InitFromRegistry();

                Tracer.TraceInfo(0, String.Format(CultureInfo.CurrentCulture, "EventManager.exe {0} started", String.Join(" ", args)));

                HandleTaskOutput(nameManagedObj);
                #endregion
            }
            else
            {
                // In interactive mode, a configuration failure ends the process silently.
                try
                {
                    ConfigurationManager.CheckNaRoot();
                }
                catch (Exception)
                {
                    return;
                }
                // The mode is lower-cased and trimmed, so switches are matched without regard to
                // case.
                var mode = args.Length > 0 ? args[0].ToLower().Trim() : String.Empty;

                if (mode.Equals("-rebuildsecdbase"))
                {
                    InitTrace("Rebuild.log");
                }
                else if (mode.Equals("-rebuildsecdbaseex"))
                {
                    InitTrace("Rebuild_ex.log");
                }
                else
                {
                    InitTrace();
                }

                Tracer.InitFromRegistry();

                Tracer.TraceInfo(0, String.Format(CultureInfo.CurrentCulture, "EventManager.exe {0} started", String.Join(" ", args)));

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                var taskStorage = new ConfigServerCommonConfiguration();
                //Task List
                var taskList = GetTaskList(taskStorage);

                // The optional second argument is handed to the rebuild dialogs as the active
                // storage. It is empty when missing.
                nameManagedObj = args.Length > 1 ? args[1] : String.Empty;

                // "-rebuildsecdbase" opens FormEventViewer through DatabaseRebuildManualExtended.
                // "-rebuildsecdbaseex" opens DbImporter. No argument shows the task window. Any
                // other argument exits after the task list has been loaded.
                switch (mode)
                {
                    case "-rebuildsecdbase":
                        DatabaseRebuildManualExtended(nameManagedObj, taskList, taskStorage);
                        break;
                    case "-rebuildsecdbaseex":
                        DatabaseRebuildManual(nameManagedObj, taskList, taskStorage);
                        break;
                    case "":
                        ShowTasksWindow(taskList, taskStorage);
                        break;
                    default:
                        return;
                }
            }
        }
        catch (Exception ex)
        {
            // This catch-all records only the message text, using the tracer set up earlier in
            // Main.
            Tracer.TraceError(0, "Error in main EventManager function:" + ex.Message);
            return;
        }
        
    }

    private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
    {
        Trace.TraceError($@"Error in main EventManager function: {e.Exception}");
    }

    private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        Trace.TraceError($@"Error in main EventManager function: {e.ExceptionObject}");
    }

    /// <summary>
    /// Imports the task's collected data into short-term storage and writes health events to the
    /// event log and the data under HealthStorage\taskName. The start and summary events are
    /// written only when the daily report is due.
    /// </summary>
    private static void HandleTaskOutput(string taskName)
    {
        var dataPath = Path.Combine(ProductInfo.GetProductInfo().HealthStorage, taskName);

        var logWriter = new EventLogWrapper(ProductInfo.GetProductInfo().EventLogSource, ProductInfo.GetProductInfo().EventLogName);
        var writer = new HealthDataProvider((IEventLogWrapper)logWriter, dataPath, new[] { Shared_Methods.ConvertEncodedManObjNameToNormal(taskName) });

        writer.LoadOmitList(GetOmmitListDbFolder());
       
        var shortTermPath = string.Empty;
        var shortTermStorageSizeExceeded = false;
        var notifyIsDueToday = false;
        try
        {
            var taskStorage = new ConfigServerCommonConfiguration();

            shortTermPath = ProductInfo.GetProductInfo().ShortTermPath;
            var task = TaskInfo.Load(taskName, taskStorage);

            // ExceedingMaxStorageSizeIsInProgress always returns false, so the start and summary
            // events depend only on notifyIsDueToday.
            shortTermStorageSizeExceeded = ExceedingMaxStorageSizeIsInProgress(task);
            
            notifyIsDueToday = TodayReportNotificationIsDue(task) ;

            if (notifyIsDueToday || shortTermStorageSizeExceeded)
                writer.AppendRecord(EventsHelper.GetStartTaskEvent());

            // On an expired, unavailable or freeware license, the method returns before importing
            // anything. The finally block still writes the summary when a start event was written.
            if (GetLicenseManager().IsExpired || GetLicenseManager().IsUnavailable || GetLicenseManager().IsFreeware)
            {
                var message = GetLicenseManager().IsExpired ? FormEventViewer.LicenseExpiredMessage : GetLicenseManager().IsFreeware ? FormEventViewer.FreewareMessage : FormEventViewer.LicenseUnavailableMessage;
                Tracer.TraceInfo(0, "Skipping data processing. " + message);
                return;
            }

            var importer = new ReportCollector(task, taskStorage, writer, shortTermStorageSizeExceeded);

            // Two tokens are used. The open token comes from the legacy credentials for this
            // task's MoGuid, and the creation token comes from the active storage account.
            var credentials = ConfigurationHelper.GetCredentialsFromLegacyRoot(task.MoGuid);
            var networkTokenProviderOpen = new NetworkTokenProvider(credentials.Login,
                credentials.Password);

            var networkTokenProviderCreate = new NetworkTokenProvider(taskStorage.ActiveStorageAccount, taskStorage.ActiveStoragePassword);

            // The creation token is made outside the using block, so the finally block disposes it
            // even when opening the other token fails.
            var creationToken = networkTokenProviderCreate.CreateToken();
            try
            {
                using (var token = networkTokenProviderOpen.CreateToken())
                {
                    //Check whether the base is a long term base
                    var collectEngineAndProductHaveTheSameStorages =
                        TaskInfo.IsLongAndShortTermEquals(task, ProductInfo.GetProductInfo().ShortTermPath);

                    // When long-term and short-term storage are the same path, the open token is
                    // used for both roles.
                    if (collectEngineAndProductHaveTheSameStorages)
                        importer.Run(token, token, ProductInfo.GetProductInfo().ShortTermPath);
                    else
                        importer.Run(token, creationToken, ProductInfo.GetProductInfo().ShortTermPath);
                }
            }
            finally
            {
                creationToken?.Dispose();
            }
        }
        catch (Exception ex)
        {
            // The failure is recorded as an error event and an error session, then rethrown so
            // that Main's catch traces it.
            writer.AppendRecord(EventsHelper.GetCommonErrorWithoutTargetEvent(
                string.Format(MessageTexts.tw(), ex.Message)));
            WriteExceptionLogEntry(shortTermPath, taskName);
            throw;
        }
        finally
        {
            // Writing the summary and clearing the daily counters is limited to runs that wrote a
            // start event, so every start event gets a matching completion event.
            if (notifyIsDueToday || shortTermStorageSizeExceeded)
            {
                WriteSummaryWithErrorsInfoToLog(writer);
                writer.ClearDailyLogEventsSummary();
            }
        }
    }

    /// <summary>
    /// Adds an error session to the task's file-based session store and then trims the store. After
    /// sorting by UTC time, it deletes every non-hidden session except the last. For example, with
    /// three visible sessions the first two are deleted. Hidden sessions are left alone.
    /// </summary>
    private static void WriteExceptionLogEntry(string shortTermStorage, string taskName)
    {
        // The method does nothing when a path is missing. This happens when HandleTaskOutput fails
        // before it reads ShortTermPath.
        if (string.IsNullOrEmpty(shortTermStorage) || string.IsNullOrEmpty(taskName))
            return;

        try
        {
            var tempProvider = new SessionProvider();
            tempProvider.Initialize(shortTermStorage, taskName, eSessionProvider.PROVIDER_FILES);

            tempProvider.AddSession(new Session
            {
                DateTimeGenerated = DateTime.Now.ToUniversalTime(),
                ManagedObjectName = taskName,
                IsHiddenSession = false,
                ErrorText = MessageTexts.su(),
                Status = SessionStatus.Error
            });

            var errorSessions = new List<Session>();

            tempProvider.AllSessions.Sort((m, s) => m.DateTimeGenerated.ToUniversalTime().CompareTo(s.DateTimeGenerated.ToUniversalTime()));

            errorSessions.AddRange(tempProvider.AllSessions.Cast<Session>().Where(t => !t.IsHiddenSession));

            if (errorSessions.Count > 1)
            {
                for (var i = 0; i < errorSessions.Count - 1; i++)
                {
                    tempProvider.DeleteSession(string.Empty, string.Empty, errorSessions[i]);
                }
            }
        }
        catch (Exception ex)
        {
            // Errors are only traced, so the exception that HandleTaskOutput is rethrowing is not
            // replaced.
            Trace.TraceError($@"An error occured while writing log entry: {ex}.");
        }
    }
#region Output

    /// <summary>
    /// An error takes precedence over a warning. The warning event is written only when there is no
    /// error, and the success event only when there is neither.
    /// </summary>
    private static void WriteSummaryWithErrorsInfoToLog(IHealthDataProvider writer)
    {
        if (writer.GetLogEventsSummary().ContainsKey(LogEventLevel.Error))
        {
            writer.AppendRecord(EventsHelper.GetTaskCompletedWithErrorsEvent());
            Trace.TraceInformation("Task was completed with errors!");
        }
        else if (!writer.GetLogEventsSummary().ContainsKey(LogEventLevel.Error) &&
                 writer.GetLogEventsSummary().ContainsKey(LogEventLevel.Warning))
        {
            writer.AppendRecord(EventsHelper.GetTaskCompletedWithWarningsEvent());
            Trace.TraceInformation("Task was completed with warnings!");
        }
        else
        {
            writer.AppendRecord(EventsHelper.GetTaskSuccessfullyCompletedEvent());
            Trace.TraceInformation("Task was completed successfully!");
        }
    }

    /// <summary>
    /// The omit list database is expected beside the running assembly.
    /// </summary>
    private static string GetOmmitListDbFolder()
    {
        var asm = Assembly.GetExecutingAssembly();
        var dir = Path.GetDirectoryName(asm.Location);

        var omitListDbFolder = Path.Combine(dir, "OmitList.db");

        return omitListDbFolder;
    }

#endregion

    /// <summary>
    /// Checks the license like the other paths. A failed check is shown in a message box. Otherwise
    /// the method opens the DbImporter dialog with a token for the active storage account, and the
    /// token is disposed once the dialog closes.
    /// </summary>
    private static void DatabaseRebuildManual(string activeStorage , List<TaskInfo> tasksList, ConfigServerCommonConfiguration properties)
    {
        #region Collect engine system

        if (GetLicenseManager().IsExpired || GetLicenseManager().IsUnavailable || GetLicenseManager().IsFreeware)
        {
            var message = GetLicenseManager().IsExpired ? FormEventViewer.LicenseExpiredMessage : GetLicenseManager().IsFreeware ? FormEventViewer.FreewareMessage : FormEventViewer.LicenseUnavailableMessage;
            Tracer.TraceInfo(0, "Skipping database rebuild. " + message);
            MessageBox.Show(message, ResourceStrings.GetText20(), MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        else
        {
            var networkTokenProvider = new NetworkTokenProvider(properties.ActiveStorageAccount, properties.ActiveStoragePassword);
            using (var impersonationToken = networkTokenProvider.CreateToken())
            {
                var form = new DbImporter(tasksList, activeStorage, new TestHealthDataProvider(), impersonationToken);
                form.ShowDialog();
            }
        }

        #endregion
    }

    /// <summary>
    /// Same license check as above. Here the whole FormEventViewer dialog runs under an
    /// impersonation context on the storage token. The context is disposed before the token.
    /// </summary>
    private static void DatabaseRebuildManualExtended(string activeStorage, List<TaskInfo> tasksList, ConfigServerCommonConfiguration properties)
    {
        #region Collect engine system

        if (GetLicenseManager().IsExpired || GetLicenseManager().IsUnavailable || GetLicenseManager().IsFreeware)
        {
            var message = GetLicenseManager().IsExpired ? FormEventViewer.LicenseExpiredMessage : GetLicenseManager().IsFreeware ? FormEventViewer.FreewareMessage : FormEventViewer.LicenseUnavailableMessage;
            Tracer.TraceInfo(0, "Skipping database rebuild. " + message);
            MessageBox.Show(message, ResourceStrings.GetText20(), MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        else
        {
            var networkTokenProvider = new NetworkTokenProvider(properties.ActiveStorageAccount, properties.ActiveStoragePassword);
            using (var impersonationToken = networkTokenProvider.CreateToken())
            {
                using (var impersonationContext = new ImpersonationContext(impersonationToken))
                {
                    var form = new FormEventViewer(tasksList, activeStorage, new TestHealthDataProvider(), ProductInfo.GetProductInfo().TempPath);
                    form.ShowDialog();
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Each scheduled task's Parameters text gives the task name after the first '='. When there is
    /// no '=', the whole text is used. Each name is then loaded through TaskInfo.Load.
    /// </summary>
    private static List<TaskInfo> GetTaskList(ConfigServerCommonConfiguration taskStorage)
    {
        var allTasks = (Funcs.GetSheduleTasks());
        var taskInfoList = new List<TaskInfo>();

        foreach (var item in allTasks)
        {
            var xml = item.Parameters;
            var name = xml.Substring(xml.IndexOf('=') + 1);

            taskInfoList.Add(TaskInfo.Load(name, taskStorage));
        }

        return taskInfoList;
    }

    /// <summary>
    /// The report is due when the last summary time, stored in UTC and converted to local time,
    /// falls on an earlier day than today and the clock has reached DailyReportTime. With a report
    /// time of 03:00, a summary from yesterday gives true at 08:00 and false at 02:00. A summary
    /// already sent today gives false.
    /// </summary>
    private static bool TodayReportNotificationIsDue(TaskInfo task)
    {
        var additionalInfoFile = Path.Combine(Path.Combine(ProductInfo.GetProductInfo().ConfigurationStorage, task.Profile), TaskInfo.TaskAdditionalInfoFileName);
        var fileExists = false;
        var statesOfNotifier = ReportCollector.LoadNotifierState(additionalInfoFile, out fileExists);

        var todaySummaryTimeUtc = statesOfNotifier.isToday3amNotificationCompl;
        var todaySummaryTime = todaySummaryTimeUtc.ToLocalTime();
        return
            (todaySummaryTime.Date < DateTime.Now.Date) && (DateTime.Now.TimeOfDay >= task.DailyReportTime);
    }

    /// <summary>
    /// Returns false in every case, so the storage-size flag passed to ReportCollector is always
    /// false.
    /// </summary>
    private static bool ExceedingMaxStorageSizeIsInProgress(TaskInfo task)
    {
        return false;
    }

    private static void ShowTasksWindow(List<TaskInfo> tasksList, ConfigServerCommonConfiguration taskStorage)
    {
        Tracer.TraceInfo(0, StringTable.cr(1799756764));
        ShowTasksWindowOnce(tasksList, taskStorage);
        Tracer.TraceInfo(0, StringTable.cr(1799756785));
    }

    /// <summary>
    /// Allows only one task window across processes through a named mutex. The access rule gives
    /// the World SID full control, so processes running under other accounts can open the same
    /// mutex.
    /// </summary>
    private static void ShowTasksWindowOnce(List<TaskInfo> tasksList, ConfigServerCommonConfiguration taskStorage)
    {
        var mutexName = StringTable.cr(1799756305);
        var mutexSecurity = new MutexSecurity();
        mutexSecurity.AddAccessRule(new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), MutexRights.FullControl, AccessControlType.Allow));

        Mutex mutex = null;
        try
        {
            bool createdNew;
            // createdNew is false when another process already holds the name. In that case the
            // window is not shown and only a trace line is written.
            mutex = new Mutex(false, mutexName, out createdNew, mutexSecurity);
            if (createdNew)
            {
                try
                {
                    // The mutex is held for as long as the modal window is open and is released in
                    // the finally block, even if the window throws.
                    mutex.WaitOne();
                    Tracer.TraceInfo(0, StringTable.cr(1799756329));
                    new SingeUI(tasksList, taskStorage).ShowDialog();
                }
                finally
                {
                    mutex.ReleaseMutex();
                }
            }
            else
            {
                Tracer.TraceInfo(0, StringTable.cr(1799756352));
            }
        }
        finally
        {
            // Close runs even when the constructor or the dialog throws, because the mutex
            // variable starts as null.
            mutex?.Close();
        }
    }

    private static void InitTrace(string fileName)
    {
        // The log name joins the process name and fileName, for example "EventManager
        // Rebuild.log".
        TraceHelper.InitTracing(ProductInfo.GetProductInfo().TraceLogDir, string.Format(CultureInfo.InvariantCulture, "{0} {1}", GetProcessName(), fileName));
    }

    private static void InitTrace()
    {
        TraceHelper.InitTracing(ProductInfo.GetProductInfo().TraceLogDir);
    }

    /// <summary>
    /// Uses the main module's file name without extension and disposes the Process object
    /// afterwards.
    /// </summary>
    public static string GetProcessName()
    {
        using (Process curProcess = Process.GetCurrentProcess())
        {
            var processName = Path.GetFileNameWithoutExtension(curProcess.MainModule.FileName);
            return processName;
        }
    }
}

/// <summary>
/// Inflates a gzip file of records into a sibling file, indexes its lines by Name and Index, and
/// returns them on request. Dispose deletes the inflated file, which GetRecord reads again for
/// records whose Value was not kept in memory.
/// </summary>
internal sealed class RecordCache : IDisposable
{
    readonly string _riskAssignmentsFilePath;
    readonly string _criticalRolesFilePath;
    readonly Dictionary<KeyValuePair<string, uint>, ParsedRecord> _riskAssignments;
    /// <summary>
    /// The number of leading lines whose DN value is kept in memory. It comes from the registry
    /// value MaxCriticalRoles.
    /// </summary>
    readonly int _criticalElementCount;

    /// <summary>
    /// Lines at or beyond the limit keep only their keys, which bounds memory use on large files.
    /// </summary>
    public RecordCache(string fileRiskAssignments)
    {
        _riskAssignmentsFilePath = fileRiskAssignments;
        _criticalRolesFilePath = fileRiskAssignments + ProductInfo.ProvidersIdentityFileCriticalRolesExtention;
        // IntPtr.Size equal to 8 means a 64-bit process, which selects the matching registry view.
        using (var hklm = RegistryHelper.GetProviderRegistryKey(IntPtr.Size == 8))
        {
            if (hklm != null)
            {
                var maxCriticalElement = hklm.GetValue("MaxCriticalRoles");
                if (maxCriticalElement == null || !int.TryParse(maxCriticalElement.ToString(), out _criticalElementCount))
                {
                    // 100000 is used when the key is missing, the value is missing, or the value
                    // is not an integer.
                    _criticalElementCount = 100000;
                }
            }
            else
                _criticalElementCount = 100000;
        }

        _riskAssignments = new Dictionary<KeyValuePair<string, uint>, ParsedRecord>();
        // Failures while inflating or indexing are only traced. The constructor does not throw,
        // and the cache may be partly or entirely empty.
        try
        {
            if (File.Exists(fileRiskAssignments))
            {
                UnzipFile();
                FillRisArray();
            }
        }
        catch (Exception ex)
        {
            Trace.TraceError(@"Error for File {0} : {1}", fileRiskAssignments, ex);
        }
    }

    /// <summary>
    /// Returns null for an unknown key. When the cached Value is empty, the method skips LineNumber
    /// lines of the inflated file, reparses the next line with DN kept, and replaces the cache
    /// entry. For example, LineNumber 5 skips five lines and reads the sixth.
    /// </summary>
    public ParsedRecord GetRecord(KeyValuePair<string, uint> userCache)
    {
        ParsedRecord lastPermission = null;
        if (_riskAssignments.ContainsKey(userCache))
        {
            lastPermission = _riskAssignments[userCache];

            if (string.IsNullOrEmpty(lastPermission.Value))
            {
                using (var tfTmp = new StreamReader(_criticalRolesFilePath))
                {
                    int currentPosition;
                    for (currentPosition = 0; currentPosition != lastPermission.LineNumber; currentPosition++)
                    {
                        tfTmp.ReadLine();
                    }
                    var tmpLine = tfTmp.ReadLine();
                    var newPermission = ParsedRecord.Parse(tmpLine, currentPosition, true);
                    _riskAssignments[userCache] = newPermission;
                    lastPermission = _riskAssignments[userCache];
                }
            }
        }

        return lastPermission;
    }

    /// <summary>
    /// Line i keeps its DN only while i is below the limit. When two lines share the same Name and
    /// Index, the first one wins.
    /// </summary>
    private void FillRisArray()
    {
        using (var targetFile = new StreamReader(_criticalRolesFilePath))
        {
            string line;
            int i = 0;
            while ((line = targetFile.ReadLine()) != null)
            {
                var rp = ParsedRecord.Parse(line, i, i < _criticalElementCount);
                var currentDomainAndSid = new KeyValuePair<string, uint>(rp.Name, rp.Index);

                if (!_riskAssignments.ContainsKey(currentDomainAndSid))
                    _riskAssignments.Add(currentDomainAndSid, rp);
                ++i;
            }
        }
    }

    /// <summary>
    /// Inflates in 4 KB reads until Read returns 0. The last write has a length of 0 and writes
    /// nothing. File.Create overwrites any earlier copy.
    /// </summary>
    private void UnzipFile()
    {
        using (FileStream originalFileStream = File.OpenRead(_riskAssignmentsFilePath))
        {
            using (FileStream targetFile = File.Create(_criticalRolesFilePath))
            {
                using (var deCompressionStream = new GZipStream(originalFileStream, CompressionMode.Decompress))
                {
                    int length;
                    do
                    {
                        var buffer = new byte[4096];
                        length = deCompressionStream.Read(buffer, 0, buffer.Length);
                        targetFile.Write(buffer, 0, length);
                    } while (length > 0);
                }
            }
        }
    }

    #region IDisposable Members
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Deletes the inflated file. File.Delete does not throw when the file is already gone.
    /// </summary>
    void Dispose(bool disposing)
    {
        if (disposing)
        {
            File.Delete(_criticalRolesFilePath);
        }
    }
    #endregion
}
