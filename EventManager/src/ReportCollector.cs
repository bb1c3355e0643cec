/*
 * Runs one collection pass for a task profile and records its outcome. Shared objects become a
 * filtered, deduplicated computer list, per-computer native filters are built, EventCollectorEx
 * gathers the events, and problems go to the health data provider. Each result is then checked
 * against omissions and alert processing, and a hidden session is saved. SendMailNotification runs
 * either on every pass or once a day after DailyReportTime: it archives data per server and log,
 * merges recent hidden sessions into one visible session, emails the report and saves notifier
 * state. Run fixes this order, and m_reportSession, m_collemptylog and computers_list_arr carry
 * state between its steps.
 */
using ELMLib;
using ELMLib.Configuration;
using ELMLib.Impersonation;
using ELMLib.Logging;
using EventManager;
using EllaVanLib;
using RepositoryLib;
using sessioninterfaces;
using sessioninterfaces.ComputerCollectionTypes;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;

internal sealed partial class ReportCollector
{
    /// <summary>
    /// Task settings read throughout: profile name, repository path, rules, SMTP settings,
    /// archiving period and daily report time.
    /// </summary>
    private readonly TaskInfo m_Task;
    /// <summary>
    /// Number of enabled filters, inside enabled rules, whose EventLog differs from
    /// EventJournalNameDefault. EvaluateNumberOfFilterToCollect fills it, and CollectEvents skips
    /// real collection when it is zero.
    /// </summary>
    private int m_userrulescnt = 0;
    /// <summary>
    /// Number of enabled filters aimed at EventJournalNameDefault; it is only written to the trace.
    /// </summary>
    private int m_allusecnt = 0;
    /// <summary>
    /// Per-computer log information: loaded for each computer in CollectEvents, pruned in
    /// RemoveOldEvents, saved in Run, and asked for earlier file names in ValidateResults.
    /// </summary>
    private readonly LogsInfoManager m_LogsInfoManager;
    /// <summary>
    /// Receives warning and error records. Its daily and current summaries decide the visible
    /// session status in CheckComouterStatus.
    /// </summary>
    private readonly IHealthDataProvider healthDataProvider;
    /// <summary>
    /// Takes the constructor's isDailyMode value. When true, SendMailNotification runs its
    /// notification block on every call instead of waiting for the daily time.
    /// </summary>
    private readonly bool notDailyNotificationMode;
    private readonly ConfigServerCommonConfiguration _sharedObjectsConfiguration;

    /// <summary>
    /// Reports for sources that yield no computers, such as ADSource entries. It is also passed to
    /// each LogFilterCollector, and its items are appended to the collected results.
    /// </summary>
    private readonly List<CollectReportEx> m_collemptylog = new List<CollectReportEx>();

    /// <summary>
    /// Hidden session for this pass. PrintSessionStat fills it, Run may raise its status for mail
    /// errors, and AddReport saves it. Its ErrorText is copied into the merged visible session.
    /// </summary>
    private readonly Session m_reportSession = new Session();

    /// <summary>
    /// Sorted, duplicate-free computer names to collect from. A computer's position in this list is
    /// passed to LogFilterCollector as its index.
    /// </summary>
    private readonly List<string> computers_list_arr = new List<string>();

    /// <summary>
    /// Wildcard patterns from LocalizedLogName.txt. Any computer name matching one of them is
    /// dropped from collection.
    /// </summary>
    private EllaVanLib.HashSet<string> m_localizedLogMask = new EllaVanLib.HashSet<string>();

    /// <summary>
    /// Guards the call that registers a server with the event collector.
    /// </summary>
    private readonly object threadLock = new object();

    /// <summary>
    /// The mask file is loaded first, from the folder of the executing assembly. LogsInfoManager is
    /// bound to the task's full repository path.
    /// </summary>
    public ReportCollector(TaskInfo task, ConfigServerCommonConfiguration sharedObjectsConfiguration, IHealthDataProvider healthDataProvider, bool isDailyMode)
    {
        this.m_Task = task;
        string localizedTags = ReportCollector.GetApplicationPath();
        this.LoadLocalizedLogMask(localizedTags);
        this.m_LogsInfoManager = new LogsInfoManager(task.FullRepositoryPath, healthDataProvider);
        this.healthDataProvider = healthDataProvider;
        this.notDailyNotificationMode = isDailyMode;
        this._sharedObjectsConfiguration = sharedObjectsConfiguration;
    }

    /// <summary>
    /// Returns the path of LocalizedLogName.txt in the same directory as the executing assembly's
    /// file.
    /// </summary>
    private static string GetApplicationPath()
    {
        var currentAssembly = Assembly.GetExecutingAssembly();
        return Path.Combine(Path.GetDirectoryName(currentAssembly.Location), "LocalizedLogName.txt");
    }

    /// <summary>
    /// Opens the profile's DB import error list in the import folder read from the registry. It
    /// raises one health warning per recorded error, then clears the list. Any exception is only
    /// traced as a warning, so this step never stops Run.
    /// </summary>
    private void ProcessOfDbCopyFilesDeletion()
    {
        try
        {
            // IntPtr.Size is 8 only in a 64-bit process, so this flag picks the registry view that
            // matches the process bitness.
            var path = ELMLib.Helpers.RegistryHelper.GetImportToDbPath(IntPtr.Size == 8);

            using (var dBImportResult = new DBImportErrors(m_Task.Profile, Path.Combine(path, m_Task.Profile), true))
            {
                foreach (var errorPath in dBImportResult.Errors)
                {
                    // SetWarning is called once for each entry; the entry's path is not passed on.
                    healthDataProvider.SetWarning();
                }
                dBImportResult.Errors.Clear();
            }
        }
        catch (Exception ex)
        {
            Trace.TraceWarning("Exception when remove DB export setting files", ex);
        }
    }


    /// <summary>
    /// Fills the hidden session header and adds one record per result. Status is Normal when no
    /// code is nonzero, Error when every result has a hard error code, and Warning otherwise. An
    /// empty input gives RunFail. Example: codes 0, 7701, 5, 0 give cnt 1 and cntwarning 1, so the
    /// status is Warning.
    /// </summary>
    private void PrintSessionStat(ICollection<CollectReportEx> eventCollected)
    {
        Trace.TraceInformation("Getting statictics...");

        // Times are stored in UTC; SendMailNotification compares them with the UTC notification
        // time.
        m_reportSession.DateTimeGenerated = DateTime.Now.ToUniversalTime();
        m_reportSession.ManagedObjectName = m_Task.Profile;
        m_reportSession.IsHiddenSession = true;
        if (eventCollected.Count > 0)
        {
            int cnt = 0, cntwarning = 0;
            foreach (var er in eventCollected)
            {
                m_reportSession.AddRecord(er.m_strEventFileName, er.m_strErrorText, er.m_strServer, er.m_strEventLog, er.m_iErrorCode);
                if (er.m_iErrorCode != 0)
                {
                    // Codes 7700 through 7999 count as warnings, not errors. For example, 7750
                    // raises cntwarning and 8000 raises cnt.
                    if (er.m_iErrorCode >= 7700 && er.m_iErrorCode < 8000)
                        cntwarning++;
                    else
                        ++cnt;
                }
            }
            // Error needs every result to be a hard error; a single warning-range code or zero
            // code gives Warning instead.
            if (cnt == 0 && cntwarning == 0)
                m_reportSession.Status = SessionStatus.sipNormal;
            else if (cnt == eventCollected.Count)
                m_reportSession.Status = SessionStatus.sipError;
            else
                m_reportSession.Status = SessionStatus.sipWarning;

            // Any non-normal status gets the MessageTexts.su() text; a Normal session keeps its
            // earlier ErrorText.
            if (m_reportSession.Status != SessionStatus.sipNormal)
                m_reportSession.ErrorText = MessageTexts.su();
        }
        else
        {
            // With no results at all, the run counts as failed.
            m_reportSession.ErrorText = MessageTexts.strNoProcessedOfLogFile;
            m_reportSession.Status = SessionStatus.sipRunFail;
        }

        Trace.TraceInformation("Getting statictics...completed");
    }

    /// <summary>
    /// Builds repository\computer\file for a stored archive name. When TryParse4 returns parts, the
    /// first part is the computer, and it is removed from the file name together with the one
    /// character after it. Otherwise Repository.GetComputerNameFromLogName gives the computer and
    /// the whole name is kept. Example: if TryParse4 splits "A_B" with first part "A", the result
    /// is repository\A\B.
    /// </summary>
    private string GetEventFilePath(string eventFileName)
    {
        var storagePath = m_Task.FullRepositoryPath;

        string computer;

        var splittedNames = SafeRepository.TryParse4(eventFileName);
        if (splittedNames != null)
        {
            computer = splittedNames[0];
            eventFileName = eventFileName.Substring(splittedNames[0].Length + 1);
        }
        else
            computer = Repository.GetComputerNameFromLogName(eventFileName);

        storagePath = Path.Combine(storagePath, computer);
        storagePath = Path.Combine(storagePath, eventFileName);

        return storagePath;
    }

    #region Email Notification
    /// <summary>
    /// Sends notifications and merges session history. It loads notifier state, drops archive names
    /// whose files are gone, and decides whether this call is due. When due, it archives per server
    /// and log, merges hidden sessions newer than the last notification into one visible session,
    /// deletes old sessions, cleans the database, emails the report, and saves the state file.
    /// </summary>
    private void SendMailNotification(IEnumerable<CollectReportEx> eventCollected, IImpersonationToken impersonationToken)
    {
        const string relativeDataStoragePath = @"ChangeReporter\Data\";
        var pathToEventNotifyHistory = Path.Combine(Path.Combine(ProductInfo.GetProductInfo().ConfigurationStorage, m_Task.Profile), NotifyEventHistoryFile);
        // Built by plain concatenation, so FullRepositoryPath must already end with a directory
        // separator.
        var eventDataPath = m_Task.FullRepositoryPath + relativeDataStoragePath;

        bool isNeedSave;

        // isNeedSave comes back true when the state file was missing, unreadable or in the older
        // format, so the state is written even if nothing is sent.
        StatesOfNotifier eventHistory = LoadNotifierState(pathToEventNotifyHistory, out isNeedSave);

        // Walks backwards so that RemoveAt does not shift entries that have not been checked yet.
        int deleteIndex = eventHistory.last_arc_files.Count - 1;
        while (deleteIndex > -1)
        {
            var filePath = GetEventFilePath(eventHistory.last_arc_files[deleteIndex]);
            if (!File.Exists(filePath))
            {
                eventHistory.last_arc_files.RemoveAt(deleteIndex);
                isNeedSave = true;
            }

            deleteIndex--;
        }

        // UTC time of the last daily notification, or DateTime.MinValue when none was recorded.
        var last3amNotification = GetStateOfNotifications(eventHistory);

        // Due in every-scan mode, or when the last notification's local date is before today and
        // the time of day has reached DailyReportTime. Example: last sent yesterday,
        // DailyReportTime 03:00. At 09:00 it sends; at 02:00 it waits.
        if (notDailyNotificationMode || (last3amNotification.ToLocalTime().Date < DateTime.Now.Date && DateTime.Now.TimeOfDay >= m_Task.DailyReportTime))
        {
            ELMLib.Tracer.TraceInfo(0u, "Sending notifications" + (notDailyNotificationMode ? " (Every scan)" : " (Daily)"));
            ELMLib.Tracer.TraceInfo(3u, string.Format("NotifyTime: [{0}]; Now.Day: [{1}]; Now:{2}; [{3}]", last3amNotification.ToLocalTime().Date, DateTime.Now.Date, DateTime.Now.TimeOfDay, m_Task.DailyReportTime));
            if (!notDailyNotificationMode)
            {
                // Only a time that was already set is replaced. A MinValue time is left alone here
                // and set below, before saving, to today's report hour.
                if (eventHistory.isToday3amNotificationCompl != DateTime.MinValue)
                    eventHistory.isToday3amNotificationCompl = DateTime.Now.ToUniversalTime();
            }
            isNeedSave = true;

            // Servers are taken from every result. Log names are taken only from results with code
            // 0 or 7700, so only those logs are archived.
            List<string> serversColl = new List<string>();
            List<string> eventlogsColl = new List<string>();
            foreach (var er in eventCollected)
            {
                if (!serversColl.Contains(er.m_strServer))
                {
                    serversColl.Add(er.m_strServer);
                }

                if (!eventlogsColl.Contains(er.m_strEventLog) && (er.m_iErrorCode == 0 || er.m_iErrorCode == 7700))
                {
                    eventlogsColl.Add(er.m_strEventLog);
                }
            }

            // Same pruning as above. isNeedSave is already true here, so it is not set again.
            int deleteIndex2 = eventHistory.last_arc_files.Count - 1;
            while (deleteIndex2 > -1)
            {
                var filePath = GetEventFilePath(eventHistory.last_arc_files[deleteIndex2]);
                if (!File.Exists(filePath))
                {
                    eventHistory.last_arc_files.RemoveAt(deleteIndex2);
                }

                deleteIndex2--;
            }

            // One archiver per server and log pair. Each is given the earlier archive name found
            // by the log name's hash and the server name. That name is taken off the list, and the
            // archiver's ResultFileName is added back once all archivers finish.
            var archivers = new List<SmallDumpsArchiver>();
            var threadList = new List<AutoResetEvent>();
            foreach (var server in serversColl)
            {
                foreach (var logName in eventlogsColl)
                {
                    try
                    {
                        var resultFileName = eventHistory.last_arc_files.Find(dataLogName => dataLogName.Contains(LogsInfoManager.LogsInfo.GetHashCode(logName)) && dataLogName.Contains(server));

                        var archiver = new SmallDumpsArchiver(eventDataPath, server, logName, resultFileName, impersonationToken);

                        var re = new AutoResetEvent(false);
                        // The same pool limits are set again for each pair, which caps concurrent
                        // archivers at the pool's worker limit.
                        ThreadPool.SetMaxThreads(10, 10);
                        ThreadPool.SetMinThreads(5, 5);
                        // The AutoResetEvent is passed as the work item state. The wait below has
                        // no timeout, so it depends on every archiver signalling its event.
                        ThreadPool.QueueUserWorkItem(archiver.Run, re);
                        archivers.Add(archiver);
                        threadList.Add(re);

                        if (string.IsNullOrEmpty(resultFileName) == false)
                        {
                            eventHistory.last_arc_files.Remove(resultFileName);
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceWarning("List of Compressor files: Invalid path " + ex.Message);
                    }
                }
            }

            if (threadList.Count > 0)
            {
                // Waiting on a one-element array with WaitAny is the same as waiting for that
                // single event, so this loop blocks until every archiver has signalled.
                foreach (AutoResetEvent t in threadList)
                {
                    WaitHandle.WaitAny(new WaitHandle[] { t });
                }
            }

            foreach (var proc in archivers)
            {
                eventHistory.last_arc_files.Add(proc.ResultFileName);
            }

            using (var ctx = new ImpersonationContext(impersonationToken))
            {
                // Folder cleanup runs under the impersonation token because the archive data lives
                // under the repository.
                DeleteNotExistedSharedObjectDumpsFiles(serversColl, eventDataPath);
            }

            // Opens the short-term session store with add and update rights. Only hidden sessions
            // are used: those newer than the last notification give one row per computer and log,
            // stamped with their generation time.
            var sessionProvider = new SessionProvider();
            sessionProvider.Initialize(ProductInfo.GetProductInfo().ShortTermPath, m_Task.Profile, eSessionProvider.spcAdd | eSessionProvider.spcUpdate);
            var listElem = new List<ComputerLogReport>();
            var sessionsCopy = new List<Session>();
            ELMLib.Tracer.TraceInfo(0u, "Search current daily report");

            foreach (IChangeReporterSession changeReporterSession in sessionProvider.AllSessions)
            {
                var curSession = (Session)changeReporterSession;

                if (curSession.IsHiddenSession)
                {
                    if (curSession.DateTimeGenerated.ToUniversalTime() > last3amNotification.ToUniversalTime())
                    {
                        ELMLib.Tracer.TraceInfo(50u, string.Format("Use this session in the merge process [{0}]", curSession.DateTimeGenerated.ToUniversalTime()));
                        listElem.AddRange(
                            curSession.Computers.SelectMany(x => x.LogsList,
                            (x, v) => new ComputerLogReport()
                            {
                                name = x.Name,
                                description = x.Description,
                                logStatus = v,
                                lastTime = curSession.DateTimeGenerated
                            }
                            )
                            );
                    }
                    else
                    {
                        ELMLib.Tracer.TraceInfo(0u, string.Format("Delete this session in the merge process [{0}] it's too old one - [{1}]",
                            curSession.DateTimeGenerated.ToUniversalTime(), last3amNotification.ToUniversalTime()));
                    }

                    // Every hidden session, recent or old, is queued for deletion. Deleting after
                    // the loop keeps AllSessions unchanged while it is being enumerated.
                    sessionsCopy.Add(curSession);
                }
            }

            foreach (var sessionCopy in sessionsCopy)
            {
                sessionProvider.DeleteSession(string.Empty, string.Empty, sessionCopy);
            }

            // Leaves only the newest visible session; the new merged session is added later.
            DeleteUnnessesarySessions(sessionProvider);

            // Sorting by lastTime and then reversing puts the newest rows first. The dedup below
            // therefore keeps the most recent row for each computer, log name and error text.
            listElem.Sort();
            listElem.Reverse();
            var endList = new List<ComputerLogReport>();
            foreach (var item in listElem)
            {
                // Rows are duplicates only when computer name, log name and error text all match.
                var existing = endList.Find(x => x.name == item.name && item.logStatus.Name == x.logStatus.Name && x.logStatus.ErrorText == item.logStatus.ErrorText);
                if (existing == null)
                {
                    endList.Add(item);
                }
                else
                {
                    if (!string.IsNullOrEmpty(existing.name) && existing.logStatus.ErrorText == MessageTexts.tj() && item.logStatus.ErrorText != MessageTexts.tj())
                    {
                        existing.logStatus.ErrorText = item.logStatus.ErrorText;
                    }
                }
            }

            // Make "Computer" list.
            var computers = new Dictionary<string, ELMLib.Computer>();
            // Groups the remaining rows by computer name. Each computer's log list keeps
            // newest-first order.
            foreach (var item in endList)
            {
                if (computers.ContainsKey(item.name))
                {
                    computers[item.name].LogsList.Add(item.logStatus);
                }
                else
                {
                    var comp = new ELMLib.Computer { Name = item.name, Description = item.description, LogsList = new List<LogStatusString> { item.logStatus } };
                    computers.Add(comp.Name, comp);
                }
            }

            // Old database events are removed and the report email is sent before the merged
            // session is stored.
            DeleteOldDatabaseEvents();
            SendMailAttachErrors();

            // The visible session starts with the hidden session's error text. SetLogsStatus and
            // CheckComouterStatus then overwrite the status, and CheckComouterStatus runs last, so
            // its result is the one kept.
            var session = new Session { IsHiddenSession = false,
                    DateTimeGenerated = DateTime.Now.ToUniversalTime(),
                    ErrorText = m_reportSession.ErrorText };
            foreach (var singleComputer in computers.Values)
            {
                session.Computers.Add(singleComputer);
            }

            SetLogsStatus(session);
            CheckComouterStatus(session);

            sessionProvider.AddSession(session);
            ELMLib.Tracer.TraceInfo(0u, "Get archive information...completed");
        }

        if (isNeedSave)
        {
            // The first save without a recorded time stores today at the DailyReportTime hour,
            // with minutes dropped, in UTC. Example: a report time of 03:30 stores today 03:00
            // local.
            if (eventHistory.isToday3amNotificationCompl == DateTime.MinValue)
                eventHistory.isToday3amNotificationCompl = DateTime.Now.Date.AddHours(m_Task.DailyReportTime.Hours).ToUniversalTime();

            string xmlM = XmlUtility.Obj2XmlStr(eventHistory);
            XmlUtility.WriteToFile(xmlM, pathToEventNotifyHistory);
            ELMLib.Tracer.TraceInfo(0u, string.Format("Notification state was saved: {0}", eventHistory.isToday3amNotificationCompl.ToLocalTime()));
        }
    }

    /// <summary>
    /// Sends the emailed report through SMTP built from the task settings. A CommonWarningException
    /// is ignored. Any other exception becomes a trace warning and a health warning record, so Run
    /// continues.
    /// </summary>
    private void SendMailAttachErrors()
    {
        try
        {
            var smtpSender = new SmtpMailer(m_Task);
            var mailer = new ELMLib.EmailSender(smtpSender);
            var report = new EmailReportHelper(
                m_Task.SmtpSettings.From, 
                mailer, 
                m_Task.SmtpSettings.Emails,
                Shared_Methods.ConvertEncodedManObjNameToNormal(m_Task.Profile),
                ELMLib.Funcs.GetServerWhereGeneratedString(),
                Program.GetLicenseManager());
            report.SendReport(healthDataProvider);
        }
        catch (CommonWarningException) { }
        catch (Exception ex)
        {
            var message = string.Format("SMTP Email Report has not been sent due to invalid SMTP server settings. Check SMTP server settings and customize Email Report settings for this protection group on the Managed Object Wizard. Details:\r\n{0}", ex.Message);
            Trace.TraceWarning(message);
            healthDataProvider.AppendRecord(EventsHelper.GetCommonWarningWithoutTargetEvent(message));
        }
    }

    /// <summary>
    /// Sorts AllSessions in place by generation time and deletes every visible session except the
    /// newest. Example: visible sessions at times 1, 2 and 3 lose 1 and 2. With zero or one visible
    /// session nothing is deleted.
    /// </summary>
    private static void DeleteUnnessesarySessions(SessionProvider sessionProvider)
    {
        var sessions = new List<Session>();
        sessionProvider.AllSessions.Sort((x, y) => x.DateTimeGenerated.CompareTo(y.DateTimeGenerated));
        sessions.AddRange(sessionProvider.AllSessions.Cast<Session>().Where(ses => !ses.IsHiddenSession));
        if (sessions.Count > 1)
        {
            for (int index = 0; index < sessions.Count - 1; index++)
            {
                sessionProvider.DeleteSession(string.Empty, string.Empty, sessions[index]);
            }
        }
    }

    /// <summary>
    /// Status comes from the health summaries, checked in this order. A daily error gives Error. A
    /// daily warning with no current error or warning gives Normal. After that, a current error
    /// gives Error and a current warning gives Warning; otherwise Normal. Only Normal clears
    /// ErrorText.
    /// </summary>
    private void CheckComouterStatus(Session session)
    {
        if (healthDataProvider.GetDailyLogEventsSummary().ContainsKey(LogEventLevel.Error))
        {
            session.Status = SessionStatus.sipError;
            session.ErrorText = MessageTexts.su();
        }
        else if (healthDataProvider.GetDailyLogEventsSummary().ContainsKey(LogEventLevel.Warning) &&
            !healthDataProvider.GetLogEventsSummary().ContainsKey(LogEventLevel.Error) &&
            !healthDataProvider.GetLogEventsSummary().ContainsKey(LogEventLevel.Warning))
        {
            session.Status = SessionStatus.sipNormal;
            session.ErrorText = string.Empty;
        }
        else if (healthDataProvider.GetLogEventsSummary().ContainsKey(LogEventLevel.Error))
        {
            session.Status = SessionStatus.sipError;
            session.ErrorText = MessageTexts.su();
        }
        else if (healthDataProvider.GetLogEventsSummary().ContainsKey(LogEventLevel.Warning))
        {
            session.Status = SessionStatus.sipWarning;
            session.ErrorText = MessageTexts.su();
        }
        else
        {
            session.Status = SessionStatus.sipNormal;
            session.ErrorText = string.Empty;
        }
    }

    /// <summary>
    /// For each server folder under storagePath, deletes custom files from the data and backup
    /// subfolders. The first missing server folder ends the whole method, so servers listed after
    /// it are not processed.
    /// </summary>
    private static void DeleteNotExistedSharedObjectDumpsFiles(IEnumerable<string> sharedObjectStorageFullNames, string storagePath)
    {
        ELMLib.Tracer.TraceInfo(0u, "Deleting files with errors");

        var foldersListForProcessing = sharedObjectStorageFullNames.Select(serverName => Path.Combine(storagePath, serverName));
        foreach (var sharedObjectStorageFullPath in foldersListForProcessing)
        {
            if (Directory.Exists(sharedObjectStorageFullPath) == false)
            {
                return;
            }

            SmallDumpsArchiver.DeleteCustomFiles(sharedObjectStorageFullPath, DataFolderName);
            SmallDumpsArchiver.DeleteCustomFiles(sharedObjectStorageFullPath, BackupFolderName);
        }
    }

    /// <summary>
    /// Runs only when database importing is enabled for the profile in the registry, the product is
    /// a full version, and SQL reporting settings exist and are enabled. DeleteOldEvents runs
    /// inside the database impersonator. Failures become a health warning and an error trace.
    /// </summary>
    private void DeleteOldDatabaseEvents()
    {
        bool needToUseIntegratedSecurity = ELMLib.Helpers.RegistryHelper.DatabaseImportingEnabled(IntPtr.Size == 8, m_Task.Profile) && ELMLib.ProductInfo.GetProductInfo().IsFullVersion;
        if (needToUseIntegratedSecurity)
        {
            try
            {
                var sqlReportingSettings = ELMLib.Configuration.ConfigurationHelper.GetSqlReportingSettings();
                if (sqlReportingSettings != null && sqlReportingSettings.Enabled)
                {
                    var dbtool = new DbHelper(m_Task.Profile, sqlReportingSettings);

                    var impersonatorFactory = new ELMLib.Impersonation.ImpersonatorFactory();
                    var impersonator = impersonatorFactory.CreateDataBaseImpersonator(sqlReportingSettings.IsIntegratedSecurityEnabled, sqlReportingSettings.User, ELMLib.SecureStringServices.StringToSecureString(sqlReportingSettings.Password));
                    using (impersonator)
                    {
                        dbtool.DeleteOldEvents();
                    }
                }
            }
            catch (Exception ex)
            {                    
                healthDataProvider.AppendRecord(EventsHelper.GetCommonWarningWithoutTargetEvent(string.Format(MessageTexts.tz(), ex.Message)));                    
                Trace.TraceError(MessageTexts.tz(), ex.Message);
            }
        }
    }

    /// <summary>
    /// Reads notifier state from XML and has three outcomes. The current format gives needCreateNew
    /// false. The older states_of_notifier format is converted with LastJunkMerge at MinValue and
    /// needCreateNew true. A missing or unreadable file gives defaults (MinValue times, empty
    /// archive list) and needCreateNew true.
    /// </summary>
    public static StatesOfNotifier LoadNotifierState(string pathToState, out bool needCreateNew)
    {
        StatesOfNotifier prevStateOfNotif;

        if (File.Exists(pathToState))
        {
            try
            {
                var xmlN = File.ReadAllText(pathToState);
                prevStateOfNotif = XmlUtility.XmlStr2Obj<StatesOfNotifier>(xmlN);
                needCreateNew = false;
            }
            catch (Exception)
            {
                try
                {
                    // The file is read again because the first attempt may have failed while
                    // reading as well as while parsing.
                    var xmlN = File.ReadAllText(pathToState);
                    var statesOfNotifierOld = XmlUtility.XmlStr2Obj<states_of_notifier>(xmlN);
                    prevStateOfNotif = new StatesOfNotifier
                    {
                        isToday3amNotificationCompl = statesOfNotifierOld.is_today_3am_notification_compl,
                        last_arc_files = statesOfNotifierOld.last_arc_files,
                        LastJunkMerge = DateTime.MinValue
                    };
                    needCreateNew = true;
                    Trace.TraceInformation("Configuration file has been successfully imported from previous version of the product and would be upgraded");
                }
                catch (Exception exc)
                {
                    needCreateNew = true;
                    prevStateOfNotif = new StatesOfNotifier
                    {
                        isToday3amNotificationCompl = DateTime.MinValue,
                        last_arc_files = new List<string>(),
                        LastJunkMerge = DateTime.MinValue
                    };
                    Trace.TraceError("Not found notification settings. Default settings will be used: {0}", exc.ToString());
                }
            }
        }
        else
        {
            needCreateNew = true;
            prevStateOfNotif = new StatesOfNotifier
            {
                isToday3amNotificationCompl = DateTime.MinValue,
                last_arc_files = new List<string>(),
                LastJunkMerge = DateTime.MinValue
            };
        }

        Trace.TraceInformation("Last state of notification:{0}", prevStateOfNotif.isToday3amNotificationCompl.ToLocalTime());
        return prevStateOfNotif;
    }

    private DateTime GetStateOfNotifications(StatesOfNotifier state)
    {
        return state.isToday3amNotificationCompl;
    }

    /// <summary>
    /// Sets each computer's status from its logs, then the session's status from its computers.
    /// Warning logs count as warnings; Error and RunFail logs count as errors. All-error gives
    /// Error, none gives Normal, and a mix gives Warning. Example: three logs with two errors give
    /// Warning. An empty log list or no computers gives Normal.
    /// </summary>
    private void SetLogsStatus(Session session)
    {
        int errorComputersCount = 0, warningComputersCount = 0;

        foreach (ELMLib.Computer computer in session.Computers)
        {
            int errorCount = 0, warningCount = 0;
            foreach (LogStatusString log in computer.LogsList)
            {
                switch (log.Status)
                {
                    case SessionStatus.sipWarning:
                        warningCount++;
                        break;
                    case SessionStatus.sipError:
                    case SessionStatus.sipRunFail:
                        errorCount++;
                        break;
                    default:
                        break;
                }
            }

            if (errorCount == 0 && warningCount == 0)
            {
                computer.Status = SessionStatus.sipNormal;
            }
            else if (errorCount >= computer.LogsList.Count)
            {
                computer.Status = SessionStatus.sipError;
                errorComputersCount++;
            }
            else
            {
                computer.Status = SessionStatus.sipWarning;
                warningComputersCount++;
            }
        }

        if (errorComputersCount == 0 && warningComputersCount == 0)
        {
            session.Status = SessionStatus.sipNormal;
        }
        else if (errorComputersCount >= session.Computers.Count)
        {
            session.Status = SessionStatus.sipError;
        }
        else
        {
            session.Status = SessionStatus.sipWarning;
        }
    }

    /// <summary>
    /// True when the name matches at least one pattern from the localized mask file.
    /// </summary>
    private bool IsContainMask(string name)
    {
        var mask = from entry in m_localizedLogMask where AD_Utils.IsInWildcards(name, entry) select entry;
        return mask.Any();
    }

    /// <summary>
    /// Counts the enabled filters inside enabled rules, splitting them into filters for
    /// EventJournalNameDefault and all other user filters.
    /// </summary>
    private void EvaluateNumberOfFilterToCollect()
    {
        var filters = m_Task.RuleCollection.Where(rule => rule.Enabled).SelectMany(rule => rule.IncludingFilters);
        foreach (var filter in filters)
        {
            if (filter.Enabled && filter.EventLog == EventJournalNameDefault)
                m_allusecnt++;
            else if (filter.Enabled)
                m_userrulescnt++;
        }

        ELMLib.Tracer.TraceInfo(3u, "Filters for all logs: " + m_allusecnt.ToString() + "; user filters: " + m_userrulescnt.ToString());
    }

    /// <summary>
    /// Each line is trimmed; blank lines and lines starting with '#' are skipped. A missing file
    /// leaves the mask empty and traces a warning, so no computer is excluded.
    /// </summary>
    private void LoadLocalizedLogMask(string filePath)
    {
        m_localizedLogMask = new EllaVanLib.HashSet<string>();
        if (File.Exists(filePath) == false)
        {
            Trace.TraceWarning("Not found file of localized Windows logs");
            return;
        }

        var boatanString = from entry in File.ReadAllLines(filePath) select entry.Trim();
        var logsString = from entry in boatanString where string.IsNullOrEmpty(entry) == false && entry.StartsWith("#") == false select entry;
        foreach (string entry in logsString)
        {
            m_localizedLogMask.Add(entry);
        }
    }
    #endregion

    /// <summary>
    /// Runs one full pass. impersonateToken covers source discovery and collection;
    /// impersonationToken covers repository and archive access; pathToArchive roots the report
    /// directory. The hidden session is saved before SendMailNotification, so the merge step
    /// already sees this pass's session.
    /// </summary>
    public void Run(IImpersonationToken impersonateToken, IImpersonationToken impersonationToken, string pathToArchive)
    {
        ELMLib.Tracer.TraceInfo(0u, m_Task.ToString());

        EvaluateNumberOfFilterToCollect();

        var eventsCollected = CollectEvents(impersonateToken, impersonationToken, pathToArchive);

        // Health records are raised from the raw results before ValidateResults clears omitted
        // errors, so omitted problems still reach the health provider.
        ProcessHealthStatus(eventsCollected);

        using (var impersonator = new ImpersonationContext(impersonationToken))
        {
            CleanOldAndInvalidEvents();
            m_LogsInfoManager.SaveAll();
        }

        var lastErrors = new List<LastError>();
        var collOfTimesNotifyAppears = new Dictionary<string, DateTime>();
        // Results are changed in place here: codes and texts may be cleared by omissions or
        // extended after a processing failure.
        ValidateResults(ref eventsCollected, ref collOfTimesNotifyAppears, ref lastErrors, impersonationToken);

        var pathToConfigStore = Path.Combine(ProductInfo.GetProductInfo().ConfigurationStorage, m_Task.Profile);
        // Passes this pass's latest period end per alert key, together with the stored values, to
        // LastTimeAlertKeeper.Save.
        LastTimeAlertKeeper.Save(collOfTimesNotifyAppears, LastTimeAlertKeeper.Load(pathToConfigStore), pathToConfigStore);

        // Runs after validation, so omitted errors already have code 0 and count as normal.
        PrintSessionStat(eventsCollected);

        // Pending mail errors add a record with code -1 and log "NO_E". They raise a Normal or
        // RunFail status to Warning but leave Error unchanged.
        if (EventManager.EmailSender.SendMailErrors.Count > 0)
        {
            this.m_reportSession.AddRecord(string.Empty, MessageTexts.su(), sessioninterfaces.Shared_Methods.ConvertEncodedManObjNameToNormal(this.m_Task.Profile), "NO_E", -1);
            this.m_reportSession.ErrorText = MessageTexts.su();
            if (m_reportSession.Status != SessionStatus.sipError)
            {
                m_reportSession.Status = SessionStatus.sipWarning;
            }
        }

        ProcessOfDbCopyFilesDeletion();

        AddReport(m_reportSession);
        SendMailNotification(eventsCollected, impersonationToken);

        ELMLib.Tracer.TraceInfo(0u, "Finish using statistics");
    }

    /// <summary>
    /// Sends the license-expired email. The finally block always records today's report hour as the
    /// last notification, even when sending throws something other than CommonWarningException.
    /// That exception is then still passed to the caller.
    /// </summary>
    public void SendLicenseExpiredNotice()
    {
        Trace.TraceInformation("Send License Expired Notification");
        try
        {
            var smtpSender = new SmtpMailer(m_Task);
            var mailer = new ELMLib.EmailSender(smtpSender);
            var report = new EmailReportHelper(
                m_Task.SmtpSettings.From, 
                mailer, 
                m_Task.SmtpSettings.Emails,
                Shared_Methods.ConvertEncodedManObjNameToNormal(m_Task.Profile),
                ELMLib.Funcs.GetServerWhereGeneratedString(),
                Program.GetLicenseManager());
            report.SendLicenseExpired(healthDataProvider);
        }
        catch (CommonWarningException) { }
        finally
        {
            var pathToEventNotifyHistory = Path.Combine(Path.Combine(ProductInfo.GetProductInfo().ConfigurationStorage, m_Task.Profile), NotifyEventHistoryFile);
            bool tempVar;
            var eventHistory = LoadNotifierState(pathToEventNotifyHistory, out tempVar);
            eventHistory.isToday3amNotificationCompl = DateTime.Now.Date.AddHours(m_Task.DailyReportTime.Hours).ToUniversalTime();
            string xmlM = XmlUtility.Obj2XmlStr(eventHistory);
            XmlUtility.WriteToFile(xmlM, pathToEventNotifyHistory);
        }
    }

    /// <summary>
    /// Stores a session in the short-term store. Failures are only traced, so a lost session does
    /// not stop the pass.
    /// </summary>
    private void AddReport(Session session)
    {
        try
        {
            var prov = new SessionProvider();
            prov.Initialize(ProductInfo.GetProductInfo().ShortTermPath, m_Task.Profile, eSessionProvider.spcAdd | eSessionProvider.spcUpdate);
            prov.AddSession(session);
        }
        catch (Exception e)
        {
            const string format = "Cannot save session data. Reason: {0}";
            var message = string.Format(format, e);
            Trace.TraceError(message);
        }
    }

    /// <summary>
    /// Keeps names in their original order, skipping names that match the localized mask and
    /// repeats of a name already added.
    /// </summary>
    private List<string> ExtendAndFilterComputerList(IEnumerable<string> validComputers)
    {
        string computerListStr = null;
        var computerList = new List<string>();
        foreach (var str4connect in validComputers)
        {
            computerListStr = str4connect;
            if (IsContainMask(computerListStr) == false && computerList.Contains(computerListStr) == false)
                computerList.Add(computerListStr);
            else
                ELMLib.Tracer.TraceInfo(3u, "Item banned from list or already added to list: " + computerListStr);
        }

        return computerList;
    }

    /// <summary>
    /// Returns one entry per collection result plus the reports from m_collemptylog. Any exception
    /// is recorded as a health error and ends with whatever the list held, usually empty.
    /// </summary>
    private List<CollectReportEx> CollectEvents(IImpersonationToken impersonateToken, IImpersonationToken impersonationToken, string pathToArchive)
    {
        ELMLib.Tracer.TraceInfo(0u, "Collect events...");

        var preCollectedEvents = new List<CollectReportEx>();
        try
        {
            List<string> computerList;
            using (var impersonator = new ImpersonationContext(impersonateToken))
            {
                var currentSourseList = ExtractValidSource(m_Task.SharedObjectList, true);
                computerList = ExtendAndFilterComputerList(currentSourseList);
            }

            // The sorted names are merged into computers_list_arr, which only grows and never
            // holds a name twice.
            computerList.Sort();
            foreach (var computer in computerList)
            {
                if (!computers_list_arr.Contains(computer))
                {
                    computers_list_arr.Add(computer);
                }
            }

            // With computers but no user filters, no computer is contacted. A single report with
            // code -1 and "NO_E" server and log is returned, and m_collemptylog is not included.
            if (computerList.Count > 0 && m_userrulescnt == 0)
            {
                ELMLib.Tracer.TraceWarning(0u, "Touch all HOSTS");
                var reportEx = new CollectReportEx
                {
                    m_bLastEventFound = false,
                    m_iErrorCode = -1,
                    m_strErrorText = MessageTexts.ss(),
                    m_strEventLog = "NO_E",
                    m_strServer = "NO_E",
                    m_tm = DateTime.Now
                };
                preCollectedEvents.Add(reportEx);
                return preCollectedEvents;
            }

            // No computers: only the reports gathered during source extraction are returned.
            if (computerList.Count == 0)
            {
                preCollectedEvents.AddRange(this.m_collemptylog);
                return preCollectedEvents;
            }

            var reportDirectoryPath = Path.Combine(Path.Combine(pathToArchive, ProductInfo.GetProductInfo().DataRootName), this.m_Task.Profile);
            // Enabled rules are cloned, and the EventJournalNameDefault filters reached through
            // the clones are disabled.
            var ruleListFiltered = GetAppropriateRuleCollection(this.m_Task.RuleCollection);

            var eventCollector = new EventCollectorEx(this.m_Task.FullRepositoryPath, reportDirectoryPath, impersonateToken, impersonationToken, 100);
            int idx = 0;
            // For each computer, its log info is loaded under impersonation. A fresh clone of the
            // rules is built for its LogFilterCollector, and its native filters are registered.
            while (idx < computers_list_arr.Count)
            {
                using (var impersonartor = new ImpersonationContext(impersonationToken))
                {
                    this.m_LogsInfoManager.Load(this.computers_list_arr[idx]);
                }

                var ruleCollectionCopy = ruleListFiltered.Select(x => (Rule)x.Clone()).ToList();
                var proccessor = new LogFilterCollector(ruleCollectionCopy, 
                    this.computers_list_arr[idx], idx, this.m_Task.UseAgents, this.m_Task.Profile, this.m_LogsInfoManager, this.m_collemptylog, impersonateToken);

                EventCollectorLib.Filters ffilter;
                try
                {
                    // A null filter set leaves the server unregistered. An exception is traced and
                    // the loop moves on to the next computer.
                    ffilter = proccessor.GetNativeFilters();
                    lock (threadLock)
                    {
                        if (ffilter != null)
                        {
                            eventCollector.AddServer(this.computers_list_arr[idx], this.m_Task.UseAgents, ffilter);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ELMLib.Tracer.TraceError(0u, "Exception: " + ex.ToString());
                }
                idx++;
            }

            // Any reports added to m_collemptylog during the loop are included as well.
            preCollectedEvents = eventCollector.Collect();
            preCollectedEvents.AddRange(this.m_collemptylog);
        }
        catch (Exception e)
        {
            healthDataProvider.AppendRecord(EventsHelper.GetCommonErrorWithoutTargetEvent(string.Format(MessageTexts.uf(), e.Message)));
            ELMLib.Tracer.TraceError(0u, string.Format(MessageTexts.uf(), e.Message));
        }

        ELMLib.Tracer.TraceInfo(0u, "Collect events...OK");

        return preCollectedEvents;
    }

    /// <summary>
    /// Turns results into health records. Code 0 with warning text gives warning records; a nonzero
    /// code gives error records. When both server and log are real, an extra record with the log
    /// name formatted in is added. Example: server S, log L, code 5 gives two error records for S.
    /// Server "NO_E" gives one untargeted record.
    /// </summary>
    private void ProcessHealthStatus(IEnumerable<CollectReportEx> preCollectedEvents)
    {
        foreach (var colItem in preCollectedEvents)
        {
            if (colItem.m_iErrorCode == 0)
            {
                if (!string.IsNullOrEmpty(colItem.m_strWarning))
                {
                    var isCommonWarning = colItem.m_strServer != "NO_E" && colItem.m_strEventLog != "NO_E";
                    if (isCommonWarning)
                    {
                        healthDataProvider.AppendRecord(EventsHelper.GetCommonWarningEvent(string.Format(MessageTexts.tx(), colItem.m_strEventLog, colItem.m_strWarning),
                            colItem.m_strServer));
                    }
                    healthDataProvider.AppendRecord(colItem.m_strServer != "NO_E" ?
                        EventsHelper.GetCommonWarningEvent(colItem.m_strWarning, colItem.m_strServer)
                        : EventsHelper.GetCommonWarningWithoutTargetEvent(colItem.m_strWarning)
                        );
                }
                continue;
            }

            if (colItem.m_strServer != "NO_E" && colItem.m_strEventLog != "NO_E")
            {
                healthDataProvider.AppendRecord(EventsHelper.GetCommonErrorEvent(string.Format(MessageTexts.tx(), colItem.m_strEventLog, colItem.m_strErrorText),
                    colItem.m_strServer));
            }

            healthDataProvider.AppendRecord(colItem.m_strServer != "NO_E" ? 
                EventsHelper.GetCommonErrorEvent(colItem.m_strErrorText, colItem.m_strServer) 
                : EventsHelper.GetCommonErrorWithoutTargetEvent(colItem.m_strErrorText));
        }
    }

    /// <summary>
    /// Chooses the events allowed into mail. "NO_E" log events always pass. For other events, the
    /// first enabled filter whose pattern matches the log decides. A Configuration rule adds the
    /// event once per server and log. Otherwise one placeholder per server, named
    /// EmailNotificationsDetailsName, is added, unless a mail error already mentions that name.
    /// </summary>
    private static List<CollectReportEx> GetFilteredEventsForMail(ICollection<Rule> userRules, IEnumerable<CollectReportEx> eventsCollected)
    {
        var notificationAllowedEvents = new List<CollectReportEx>();
        var userFilteredItemList = new List<string>();

        var serverMailAppearAlready = EventManager.EmailSender.SendMailErrors.Any(mailMessage => mailMessage.Contains(MessageTexts.EmailNotificationsDetailsName));
        foreach (var evnt in eventsCollected)
        {
            if (evnt.m_strEventLog == "NO_E")
            {
                notificationAllowedEvents.Add(evnt);
                continue;
            }

            foreach (var oneRule in userRules.Where(y => y.Enabled))
            {
                foreach (var userFilter in oneRule.IncludingFilters)
                {
                    if (userFilter.Enabled && AD_Utils.IsInWildcards(evnt.m_strEventLog, userFilter.EventLog))
                    {
                        // The key is the server and log name joined together, so each pair is
                        // added at most once.
                        if (!userFilteredItemList.Contains(evnt.m_strServer + evnt.m_strEventLog) && oneRule.Type == RuleType.Configuration)
                        {
                            userFilteredItemList.Add(evnt.m_strServer + evnt.m_strEventLog);
                            notificationAllowedEvents.Add(evnt);
                            break;
                        }
                        else if (!userFilteredItemList.Contains(evnt.m_strServer + MessageTexts.EmailNotificationsDetailsName) && !serverMailAppearAlready)
                        {
                            var attachedData = new CollectReportEx
                            {
                                m_strServer = evnt.m_strServer,
                                m_iErrorCode = 0,
                                m_strEventLog = MessageTexts.EmailNotificationsDetailsName,
                                m_strErrorText = MessageTexts.tk()
                            };
                            userFilteredItemList.Add(evnt.m_strServer + attachedData.m_strEventLog);
                            notificationAllowedEvents.Add(attachedData);
                            break;
                        }
                    }
                }// for each user defined filter
            }// for each user rule
        }
        return notificationAllowedEvents;
    }

    #region Event collection validaty checkers
    /// <summary>
    /// Events older than LongArchivingPeriod months are removed when long archiving is on and the
    /// product is a full version; otherwise the limit is one month. Example: a period of 6 removes
    /// events older than six months. Errors are traced only.
    /// </summary>
    private void CleanOldAndInvalidEvents()
    {
        var expirationDate = DateTime.Now.AddMonths(m_Task.UseLongArchiving && ProductInfo.GetProductInfo().IsFullVersion ? -m_Task.LongArchivingPeriod : -1);
        try
        {
            ELMLib.Tracer.TraceInfo(0u, "Post import rpocessing... ");
            RemoveExpiredEvents(expirationDate);
        }
        catch (Exception e)
        {
            Trace.TraceError(MessageTexts.tm(), e.ToString());
        }
    }

    /// <summary>
    /// Creates the repository when it is missing. Each top-level folder is one shared object, named
    /// after its server. Repository.ManageOldEvents returns the event names that RemoveOldEvents
    /// keeps, and log info entries absent from that list are dropped. A failure on one folder gives
    /// a health warning, and the loop continues.
    /// </summary>
    private void RemoveExpiredEvents(DateTime expirationDate)
    {
        const bool isRecursive = true;
        if (Directory.Exists(m_Task.FullRepositoryPath) == false)
        {
            Directory.CreateDirectory(this.m_Task.FullRepositoryPath);
        }

        var sharedObjectsCollection = Directory.GetDirectories(this.m_Task.FullRepositoryPath, "*", SearchOption.TopDirectoryOnly);
        foreach (var oneSharedObjectFullName in sharedObjectsCollection)
        {
            try
            {
                var listReal = Repository.ManageOldEvents(oneSharedObjectFullName, expirationDate, isRecursive);
                var server = Path.GetFileName(oneSharedObjectFullName);
                RemoveOldEvents(server, listReal);
            }
            catch (Exception e)
            {
                healthDataProvider.AppendRecord(EventsHelper.GetCommonWarningWithoutTargetEvent(string.Format(MessageTexts.ua(), e.Message)));
                ELMLib.Tracer.TraceError(0u, string.Format(MessageTexts.ua(), e.Message));
            }
        }
    }

    /// <summary>
    /// ToList takes a snapshot of the keys to drop, so the removals below do not change the
    /// collection while it is being read.
    /// </summary>
    private void RemoveOldEvents(string shareObjectName, IEnumerable<string> eventCollectedName)
    {
        // Remove from .ixml old events
        var oldEvents = (from e in m_LogsInfoManager.GetInfo(shareObjectName).Logs
                         let isNotCollected = eventCollectedName.All(name => e.Key != name)
                         where isNotCollected
                         select e.Key).ToList();
        foreach (var logName in oldEvents)
        {
            ELMLib.Tracer.TraceInfo(0u, string.Format("EventManager: Remove ixml Log = {0}, Log path {1}", m_LogsInfoManager.GetInfo(shareObjectName).Logs[logName].LogName, logName));
            m_LogsInfoManager.GetInfo(shareObjectName).Logs.Remove(logName);
        }
    }

    /// <summary>
    /// Returns clones of the enabled rules only. Disabled rules are dropped entirely, not returned
    /// with their filters off.
    /// </summary>
    private static List<Rule> GetAppropriateRuleCollection(IEnumerable<Rule> ruleCollection)
    {
        var ruleCollectionCopy = new List<Rule>();
        var readyToProcess = from rule in ruleCollection where rule.Enabled select (Rule)rule.Clone();

        foreach (var rule in readyToProcess)
        {
            ruleCollectionCopy.Add(rule);
            foreach (var filter in from filter in rule.IncludingFilters where filter.EventLog == EventJournalNameDefault select filter)
            {
                filter.Enabled = false;
            }
        }

        return ruleCollectionCopy;
    }

    /// <summary>
    /// Expands the shared objects whose platform ID test against 4 equals includeMatches. IP ranges
    /// add every address, computer names add one name, and AD containers add their computers. Files
    /// add every valid host line. An ADSource adds no computers, only an error report in
    /// m_collemptylog. A null list throws ArgumentNullException.
    /// </summary>
    private IEnumerable<string> ExtractValidSource(IEnumerable<DiscoverySharedObject> sharedObjectList, bool includeMatches)
    {
        if (sharedObjectList == null)
        {
            throw new ArgumentNullException("sharedObjectList");
        }

        var computerList = new List<string>();
        foreach (var oneSharedObject in sharedObjectList.Where(q => (q.Platform.ID == 4) == includeMatches))
        {
            var ipRangeSource = oneSharedObject.Source as IPRangeSource;
            if (ipRangeSource != null)
            {
                var addresses = IPRangeSource.GetAllAddresses(ipRangeSource);
                long cnt = 0L;
                foreach (var address in addresses)
                {
                    computerList.Add(address.ToString());
                    // cnt starts at 0, so DoEvents runs at the 1st, 101st, 201st address and so
                    // on, keeping the message loop responsive during large ranges.
                    if (cnt++ % 100L == 0L)
                        System.Windows.Forms.Application.DoEvents();
                }
                continue;
            }

            var nameSource = oneSharedObject.Source as ComputerNameSource;
            if (nameSource != null)
            {
                computerList.Add(nameSource.Name);
                continue;
            }

            if (oneSharedObject.Source is ADSource)
            {
                var reportEx = CreateErrorReport(ShowSpecialErrorText(ResourceStrings.GetText24(), MessageTexts.sl()), string.Format(MessageTexts.ContainerErrorInName, oneSharedObject.Source, ResourceStrings.GetText24()), 0);
                m_collemptylog.Add(reportEx);
                Trace.TraceError(MessageTexts.sl());
                continue;
            }

            var adSource = oneSharedObject.Source as ADContainerSource;
            if (adSource != null)
            {
                try
                {
                    computerList.AddRange(adSource.GetComputers());
                }
                catch (Exception exc)
                {
                    Trace.TraceError(string.Format(MessageTexts.ue(), exc.Message));
                    // A failed container lookup is recorded but ends nothing; the other sources
                    // are still expanded.
                    healthDataProvider.AppendRecord(EventsHelper.GetCommonErrorWithoutTargetEvent(string.Format(MessageTexts.ue(), exc.Message)));
                }
                continue;
            }

            var fileSource = oneSharedObject.Source as FilePathSource;
            if (fileSource != null)
            {
                // This report is never added to m_collemptylog. Only its warning text is used, as
                // the health error message when the file cannot be read or is missing.
                var reportEx = CreateErrorReport(string.Format(MessageTexts.uc(), Path.GetFileName(fileSource.Path)), fileSource.Path, 0);
                if (File.Exists(fileSource.Path))
                {
                    try
                    {
                        var arrrayOf = File.ReadAllLines(fileSource.Path);
                        foreach (var str in arrrayOf)
                        {
                            // Each trimmed line is accepted if it matches either the host name
                            // pattern or the NetBIOS pattern; other lines are only traced.
                            if ((Regex.IsMatch(str.Trim(), WithoutSpaceHostNameMask) == true) || (Regex.IsMatch(str.Trim(), NetBiosMask) == true))
                            {
                                computerList.Add(str.Trim());
                                continue;
                            }

                            Trace.TraceWarning(MessageTexts.sInvalidFileRecordGa, str);

                        }
                    }
                    catch (Exception exp)
                    {
                        Trace.TraceError(exp.ToString());
                        healthDataProvider.AppendRecord(EventsHelper.GetCommonErrorWithoutTargetEvent(reportEx.m_strWarning));
                    }
                }
                else
                {
                    Trace.TraceError(MessageTexts.sErrorMissingFile, fileSource.Path);
                    healthDataProvider.AppendRecord(EventsHelper.GetCommonErrorWithoutTargetEvent(reportEx.m_strWarning));
                }
            }
        }

        return computerList;
    }

    /// <summary>
    /// Builds a failure report with log "NO_E". The message goes into the warning text, and the
    /// given name, which may be a path or text, goes into the server field.
    /// </summary>
    private static CollectReportEx CreateErrorReport(string errorMessage, string serverName, int errcode)
    {
        var reportEx = new CollectReportEx
        {
            m_bLastEventFound = false,
            m_iErrorCode = errcode,
            m_strWarning = errorMessage,
            m_strEventLog = "NO_E",
            m_strServer = serverName,
            m_tm = DateTime.Now
        };
        return reportEx;
    }

    /// <summary>
    /// Picks the error text by comparing computerExist with the resource texts. For GetText24 or
    /// GetText23, the text is replaced with MessageTexts.sx() formatted with that resource, unless
    /// errorText is already MessageTexts.sw(). For GetText22 it becomes MessageTexts.sw() formatted
    /// with GetText23. Any other input returns errorText unchanged.
    /// </summary>
    private static string ShowSpecialErrorText(string computerExist, string errorText)
    {
        var resultStr = errorText;

        if (computerExist == ResourceStrings.GetText24() && errorText != MessageTexts.sw())
        {
            resultStr = string.Format(MessageTexts.sx(), ResourceStrings.GetText24());
        }
        else if (computerExist == ResourceStrings.GetText23() && errorText != MessageTexts.sw())
        {
            resultStr = string.Format(MessageTexts.sx(), ResourceStrings.GetText23());
        }
        else if (computerExist == ResourceStrings.GetText22())
        {
            resultStr = string.Format(MessageTexts.sw(), ResourceStrings.GetText23());
        }

        return resultStr;
    }


    /// <summary>
    /// Normalizes each result, applies omissions, and runs alert processing on successful results
    /// that have an event file. It records the latest period end per alert key and adds a LastError
    /// for each remaining problem. Afterwards it may start the database import process.
    /// </summary>
    private void ValidateResults(ref List<CollectReportEx> eventsCollected,
        ref Dictionary<string, DateTime> collOfTimesNotifyAppears, ref List<LastError> errors, IImpersonationToken impersonationToken)
    {
        var curAssm = Assembly.GetEntryAssembly();

        string omissionFolder = string.Empty;
        if (curAssm != null)
        {
            omissionFolder = Path.GetDirectoryName(curAssm.Location);
            omissionFolder = Path.Combine(omissionFolder, @"Config\");
        }
        // Omission rules are read from the Config folder beside the entry assembly. Without an
        // entry assembly, an empty folder path is used.
        var omissions = new RepositoryLib.Omission(omissionFolder);

        foreach (var result in eventsCollected)
        {
            var isOmissionFailed = false;
            var errorText = string.Empty;
            result.m_strErrorText = result.m_strErrorText ?? string.Empty;
            result.m_strWarning = result.m_strWarning ?? string.Empty;
            var errText = result.m_strErrorText.Trim();
            var warText = result.m_strWarning.Trim();
            // True when error text exists but the code is still 0.
            var isErrorField = string.IsNullOrEmpty(errText) == false && result.m_iErrorCode == 0;
            // Despite its name, true means there is no warning text. It is computed before
            // omissions run, so an omitted warning still leads to a LastError below.
            var isWarningfield = string.IsNullOrEmpty(warText);

            // With neither error nor warning text, any nonzero code is reset to 0.
            if (string.IsNullOrEmpty(errText) && string.IsNullOrEmpty(warText))
                result.m_iErrorCode = 0;

            if (omissions.IsOmitErrOrWarning(result.m_strWarning))
            {
                Trace.TraceInformation("Warning has been omitted");
                result.m_strWarning = string.Empty;
                result.m_iErrorCode = 0;
            }

            if (omissions.IsOmitErrOrWarning(result.m_strErrorText))
            {
                Trace.TraceInformation("Error has beed omitted");
                result.m_strErrorText = string.Empty;
                result.m_iErrorCode = 0;
            }

            if (result.m_iErrorCode == 0)
            {
                if (string.IsNullOrEmpty(result.m_strEventFileName) == false)
                {
                    var filePath = Path.Combine(m_Task.FullRepositoryPath, result.m_strServer);
                    filePath = Path.Combine(filePath, result.m_strEventFileName);

                    var dataFileName = Path.GetFileName(filePath);
                    // When no earlier file name is known, the full new path is passed as the data
                    // file name.
                    dataFileName = m_LogsInfoManager.GetOldFileName(dataFileName, result.m_strServer);
                    if (string.IsNullOrEmpty(dataFileName))
                    {
                        dataFileName = filePath;
                    }

                    var valid = new EventAlertProcessor(healthDataProvider, filePath, dataFileName, m_Task, result.m_strServer, result.m_osInfo);
                    try
                    {
                        using (var chk = new ImpersonationContext(impersonationToken))
                        {
                            // Any exception from processing the file marks an omission failure;
                            // the message is kept and appended to the texts below.
                            valid.ProcessEventFile();
                        }
                    }
                    catch (Exception exc)
                    {
                        isOmissionFailed = true;
                        errorText = exc.Message;
                    }

                    // Keeps the latest period end for each alert key across all results.
                    if (collOfTimesNotifyAppears.ContainsKey(valid.GetAlertKey()) == false)
                        collOfTimesNotifyAppears.Add(valid.GetAlertKey(), valid.GetPeriodEnd());
                    else if (collOfTimesNotifyAppears[valid.GetAlertKey()] < valid.GetPeriodEnd())
                        collOfTimesNotifyAppears[valid.GetAlertKey()] = valid.GetPeriodEnd();
                }
            }

            // A LastError is recorded when the code is nonzero, warning text was present, or event
            // processing failed.
            if (result.m_iErrorCode != 0 || isWarningfield == false || isOmissionFailed)
            {
                var lastErrorEvent = new LastError
                {
                    logname = result.m_strEventLog,
                    err_code = result.m_iErrorCode,
                    server = result.m_strServer
                };

                // A processing failure on an otherwise successful result gets code 380 and the
                // OmissionFailedEvent text.
                if (isOmissionFailed && result.m_iErrorCode == 0)
                {
                    result.m_iErrorCode = 380;
                    result.m_strErrorText = MessageTexts.OmissionFailedEvent;
                }

                // Text choice. With warning text and no zero-code error text, both are joined:
                // "Access denied" and "Timeout" give "Access denied. Timeout", and error text
                // already ending in "." gets only a space. With zero-code error text, only the
                // warning is used. Without warning, the error text is used, unless it is zero-code
                // error text; then err_text is left unset.
                if (isErrorField == false && isWarningfield == false)
                {
                    lastErrorEvent.err_text = string.Format(errText.EndsWith(".") ? "{0} {1}" : "{0}. {1}", errText, warText);
                }
                else if (isErrorField && isWarningfield == false)
                {
                    lastErrorEvent.err_text = warText;
                }
                else
                    if (isErrorField == false)
                        lastErrorEvent.err_text = errText;

                if (isOmissionFailed)
                {
                    // ReSharper disable ConditionIsAlwaysTrueOrFalse
                    if (lastErrorEvent.err_text == null)
                    {
                        lastErrorEvent.err_text = string.Empty;
                    }

                    // Text ending in "." gets OmissionErrorPostfix, other non-empty text gets a
                    // space, and then the exception message is appended.
                    if (lastErrorEvent.err_text.EndsWith("."))
                        lastErrorEvent.err_text += MessageTexts.OmissionErrorPostfix;
                    else if (lastErrorEvent.err_text.Length > 0)
                        lastErrorEvent.err_text += " ";
                    lastErrorEvent.err_text += errorText;

                    if (result.m_strErrorText.EndsWith("."))
                        result.m_strErrorText += MessageTexts.OmissionErrorPostfix;
                    else if (result.m_strErrorText.Length > 0)
                        result.m_strErrorText += " ";
                    // ReSharper disable once ConditionIsAlwaysTrueOrFalse
                    if (result.m_strErrorText == null)
                    {
                        result.m_strErrorText = string.Empty;
                    }

                    // The result's own error text ends with " Error: " followed by the combined
                    // text, so traces and session records show the processing failure.
                    result.m_strErrorText = result.m_strErrorText + " Error: " + lastErrorEvent.err_text;
                }

                lastErrorEvent.date_notif = 0L;
                errors.Add(lastErrorEvent);

                if (result.m_strErrorText.Length > 0)
                {
                    // Traced only when error text exists; the warning part is added only when
                    // warning text is not blank.
                    var failResult = string.Format(@"Time:{0}, server \{1}\{2}, message:""{3}"", code:{4}{5}",
                        new object[]
                                  {
                                      Convert.ToString(result.m_tm),
                                      result.m_strServer,
                                      result.m_strEventLog, result.m_strErrorText, result.m_iErrorCode,
                                      string.IsNullOrEmpty(result.m_strWarning.Trim()) ? string.Empty : string.Format(" , warning message:{0}", result.m_strWarning.Trim())
                                  });
                    Trace.TraceError(string.Format("Agentless collection failed:{0}", failResult));
                }
            }
        }

        var needToUseIntegratedSecurity = ELMLib.Helpers.RegistryHelper.DatabaseImportingEnabled(IntPtr.Size == 8, m_Task.Profile) && ELMLib.ProductInfo.GetProductInfo().IsFullVersion;
        var sqlReportingSettings = ELMLib.Configuration.ConfigurationHelper.GetSqlReportingSettings();
        // The same three conditions as in DeleteOldDatabaseEvents gate the import.
        bool needImportToDB = needToUseIntegratedSecurity && sqlReportingSettings != null && sqlReportingSettings.Enabled;
        if (needImportToDB)
        {
            Trace.TraceInformation("Run task import to db");
            var path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // ElmImportTo.exe is started from the executing assembly's folder and not waited for,
            // so the import can still be running after Run returns.
            Process.Start(Path.Combine(path, "ElmImportTo.exe"));
        }
    }
    #endregion

    /// <summary>
    /// Returns the text after the last directory separator. When there is no separator, or the only
    /// one is the first character, it returns an empty string. Example: "a\b" gives "b", and "\b"
    /// gives "".
    /// </summary>
    private static string ParseLogName(string log_name)
    {
        var lastIndexOfSlash = log_name.LastIndexOf(Path.DirectorySeparatorChar);
        return (lastIndexOfSlash > 0) ? log_name.Substring(lastIndexOfSlash + 1) : string.Empty;
    }

    /// <summary>
    /// One computer and log pair from a hidden session, stamped with that session's generation
    /// time, used while merging sessions.
    /// </summary>
    private sealed class ComputerLogReport : IComparable<ComputerLogReport>
    {
        public string description;
        public string name;
        public DateTime lastTime;
        public LogStatusString logStatus;

        /// <summary>
        /// Orders by lastTime only. Any instance compares greater than null, so null items sort
        /// first.
        /// </summary>
        public int CompareTo(ComputerLogReport item)
        {
            int result;
            if (item == null)
            {
                result = 1;
            }
            else
            {
                result = this.lastTime.CompareTo(item.lastTime);
            }
            return result;
        }
    }
}
