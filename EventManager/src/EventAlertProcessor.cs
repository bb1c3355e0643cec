/*
 * Filters one gzip event file against a task's rules. Each line gets OS fields inserted, is parsed
 * into a record, and is tested against every enabled rule's including and excluding filters.
 * Real-time rules copy matching lines into a repository file, which replaces the source file once
 * reading ends, and into a database file that is later packed and moved to the import folder.
 * Just-in-time rules group matching records per rule and mail them in batches through EmailSender.
 * The constructor must run first: it loads registry settings into shared static fields and parses
 * the log name and period from the event file name, which the filtering and message code rely on.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using Microsoft.Win32;
using Ellavan.Common.Compression;
using RepositoryLib;
using ELMLib;
using ELMLib.Logging;
using ELMLib.Helpers;
using EllaVanLib;
using EventManager;

/// <summary>
/// Handles one event file per instance through ProcessEventFile, combining state parsed from the
/// file name with settings held in static fields.
/// </summary>
internal sealed class EventAlertProcessor
{
    /// <summary>
    /// Path of the gzip event file read by ProcessEventFile; it is deleted and rewritten with the
    /// repository output afterwards.
    /// </summary>
    private readonly string sourceLogFile;
    /// <summary>
    /// Holds the computerName constructor argument; GetAlertKey returns it, and it keys the alert
    /// state, health records and statistics.
    /// </summary>
    private readonly string targetLogFile;
    /// <summary>
    /// Log name parsed from the event file name; filters compare their EventLog to it, and the
    /// exact value "system" turns off wildcard filters and the important-event cache.
    /// </summary>
    private readonly string logName;
    private readonly TaskInfo taskInfo;
    /// <summary>
    /// Period end parsed from the file name, exposed through GetPeriodEnd and SetPeriodEnd.
    /// </summary>
    private DateTime dt;
    private uint highSequence;
    /// <summary>
    /// Period start parsed from the file name, exposed through GetPeriodStart and SetPeriodStart.
    /// </summary>
    private DateTime lowTime;
    private uint lowSequence;

    /// <summary>
    /// Static, so every instance shares the database import root; each constructor overwrites it
    /// from the registry before SaveDataToDatabase reads it.
    /// </summary>
    private static string distination = string.Empty;
    /// <summary>
    /// Static flag re-read by each constructor for its profile; decides whether the .im_ file is
    /// copied next to the database file.
    /// </summary>
    private static bool writeDescriptions = false;
    /// <summary>
    /// Lowercased host name that GetHostName caches across instances; it stays empty, and is looked
    /// up again, while the lookup yields nothing.
    /// </summary>
    private static string cachedHostName = string.Empty;
    /// <summary>
    /// Only records dated after this moment may go to the database file; it is DateTime.MinValue
    /// when database importing is off.
    /// </summary>
    private DateTime deadline;
    private OSInfo osInfo;
    private readonly IHealthDataProvider healthLog;

    /// <summary>
    /// taskInfo must be set before getDatabaseDeadline and the registry reads, because they use its
    /// Profile. A name that ParseEventFileName rejects raises an ArgumentException that is caught
    /// and only traced, so the object is still built and healthLog is still assigned.
    /// </summary>
    public EventAlertProcessor(IHealthDataProvider logger, string log, string log2, TaskInfo ti, string computerName, OSInfo oS_info)
    {
        taskInfo = ti;
        sourceLogFile = log;
        targetLogFile = computerName;
        osInfo = oS_info;
        deadline = getDatabaseDeadline();

        // IntPtr.Size == 8 tells the registry helper whether the process runs as 64-bit.
        distination = RegistryHelper.GetImportToDbPath(IntPtr.Size == 8);
        writeDescriptions = RegistryHelper.GetWriteDescriptionsState(IntPtr.Size == 8, taskInfo.Profile);

        try
        {
            // Splits log2 into the log name, the sequence bounds and the period start and end.
            if (!SafeRepository.ParseEventFileName(
                log2,
                computerName,
                out logName,
                out highSequence,
                out lowTime,
                out lowSequence,
                out dt))
            {
                throw new ArgumentException(computerName, log2);
            }
        }
        catch (Exception ex)
        {
            Trace.TraceError("[{0}] log to alert exception {1}", sourceLogFile, ex);
        }

        healthLog = logger;
    }

    public string GetEventFileName()
    {
        return logName;
    }

    /// <summary>
    /// Returns the computer name given to the constructor, not a rule key.
    /// </summary>
    public string GetAlertKey()
    {
        return targetLogFile;
    }

    public DateTime GetPeriodStart()
    {
        return lowTime;
    }

    public void SetPeriodStart(DateTime d)
    {
        lowTime = d;
    }

    public DateTime GetPeriodEnd()
    {
        return dt;
    }

    public void SetPeriodEnd(DateTime d)
    {
        dt = d;
    }

    /// <summary>
    /// Routes each record to the repository file, the database file or the alert list, then mails
    /// the alerts, hands off the database file and writes statistics. A failure while reading is
    /// logged to the health log and rethrown as a plain exception without the original attached. A
    /// failure in the database hand-off is rethrown the same way, after its finally block has
    /// written statistics and cleaned up.
    /// </summary>
    public void ProcessEventFile()
    {
        NewEventLogRecord rec;
        // Just-in-time matches are collected per rule until the whole file is read; mailing starts
        // only after the streams are closed.
        var alerts = new Dictionary<Rule, List<EventLogRecord>>();
        String line;

        // Alert state is stored per profile under the product's configuration storage and maps
        // alert keys to the UTC time an alert last fired.
        var lastTimeAlertKeeperFilePath = Path.Combine(
            ProductInfo.GetProductInfo().ConfigurationStorage,
            taskInfo.Profile);
        var alertsStates = LastTimeAlertKeeper.Load(lastTimeAlertKeeperFilePath);
        DateTime lastTimeAlertFiredDateUTC;
        // With no stored time the cutoff is now, so on a first run only events generated after
        // this moment can trigger just-in-time alerts.
        if (!alertsStates.ContainsKey(targetLogFile))
        {
            lastTimeAlertFiredDateUTC = DateTime.Now.ToUniversalTime();
        }
        else
        {
            lastTimeAlertFiredDateUTC = alertsStates[targetLogFile];
        }

        // A missing source file only produces a warning; nothing is written, mailed or counted.
        if (!File.Exists(sourceLogFile))
            Trace.TraceWarning("Cannot find events file:" + sourceLogFile);
        else
        {
            // The source is gzip; the reader and both writers are closed in the finally block
            // below.
            var zip = new GZipStream(sourceLogFile, CompressionMode.Decompress);
            var sr = new StreamReader(zip);

            // Temporary repository output; after reading it is packed back under the source file's
            // own path and then deleted.
            String resultFileName = sourceLogFile + "._txt";
            var sLogWriter = new StreamWriter(resultFileName);

            // Temporary database output, opened to overwrite; it is deleted at the end together
            // with its packed ._db copy.
            String dBaseFile = sourceLogFile + ".db_";
            var dBaseWriter = new StreamWriter(dBaseFile, false);

            // Database output needs both the profile's import setting and a full product version.
            var needLogDatabase =
                RegistryHelper.DatabaseImportingEnabled(IntPtr.Size == 8, taskInfo.Profile) &&
                ProductInfo.GetProductInfo().IsFullVersion;

            // The important-event definitions sit next to the source with the extension swapped to
            // .im_, e.g. a source events.gz gives events.im_; the system log gets an empty path
            // instead.
            var importantEventDefinitionSetFilePath =
                Path.Combine(
                Path.GetDirectoryName(sourceLogFile),
                    Path.GetFileNameWithoutExtension(sourceLogFile) + ".im_");
            if (logName == "system")
                importantEventDefinitionSetFilePath = string.Empty;

            // countNotAll and countDatabaseNotAll count lines written to the two files, and a line
            // matching several real-time rules is written and counted once per rule; the long
            // counters only feed the summary trace.
            var countNotAll = 0;
            var countDatabaseNotAll = 0;
            var countSuspicious = 0;
            long countNotInRepository = 0;
            long countNotInDatabase = 0;
            long countNotAlerted = 0;
            long countProcessed = 0;

            try
            {
                var notSavedToRepository = true;
                var notSavedToDatabase = true;
                var notAlerted = true;

                // RecordCache looks up descriptions by source and event ID; it is disposed before
                // the finally block closes the streams.
                using (var recordCache = new RecordCache(importantEventDefinitionSetFilePath))
                {
                    while ((line = sr.ReadLine()) != null)
                    {
                        countProcessed++;

                        // OS fields are inserted before parsing, and the same extended line is
                        // what gets written to both output files.
                        line = InsertOsInfo(line);
                        rec = NewEventLogRecord.Parse(line);
                        var importantRecord = recordCache.GetRecord(
                            new KeyValuePair<string, uint>(rec.EventSource, rec.EventID));
                        // A cached description, with %1 removed, becomes the record's full
                        // description, which alert messages later show.
                        if (importantRecord != null)
                        {
                            rec.CreateFullDescription(
                                importantRecord.Value
                                .Replace("%1", string.Empty));
                        }

                        Tracer.TraceInfo(100, line);

                        foreach (Rule ar in taskInfo.RuleCollection)
                        {
                            if (!ar.Enabled) continue;

                            // Spaces are stripped in place from each enabled including filter's
                            // log name on every line, so "My Log" compares as "MyLog" against
                            // logName.
                            foreach (var f in ar.IncludingFilters)
                            {
                                if (f.Enabled)
                                {
                                    f.EventLog = f.EventLog.Replace(" ", string.Empty);
                                }
                            }

                            switch (ar.Type)
                            {
                                case RuleType.RealTimeAlert:
                                    // The out values say whether the matched including filters ask
                                    // for repository or database storage.
                                    if (MatchToFilters(rec, ar.IncludingFilters, out var matchToRepository,
                                        out var matchToDatabase))
                                    {
                                        Tracer.TraceInfo(95, "RTA alert rule: " + ar.Name);
                                        var matchToExcludingFilters = MatchToFilters(rec, ar.ExcludingFilters,
                                            out var excludeFromRepository, out var excludeFromDatabase);

                                        // An excluding filter removes only the destinations it
                                        // asks for itself: an excluder with SaveToRepository set
                                        // but SaveToDataBase clear still lets the line reach the
                                        // database file.
                                        matchToRepository = matchToRepository &&
                                                            !(matchToExcludingFilters && excludeFromRepository);
                                        matchToDatabase = matchToDatabase && needLogDatabase &&
                                                          !(matchToExcludingFilters && excludeFromDatabase);

                                        if (matchToRepository)
                                        {
                                            sLogWriter.WriteLine(line);
                                            countNotAll++;
                                            notSavedToRepository = false;
                                        }

                                        // Database lines must also be newer than the deadline;
                                        // with MinValue every date passes.
                                        if (matchToDatabase && rec.evtDate > deadline)
                                        {
                                            dBaseWriter.WriteLine(line);
                                            countDatabaseNotAll++;
                                            notSavedToDatabase = false;
                                        }

                                        Tracer.TraceInfo(95,
                                            $"R:{matchToRepository} D: {matchToDatabase} DB: {rec.evtDate > deadline}");
                                    }
                                    break;
                                // The local dt hides the period-end field. Only records generated
                                // after the last fired time are considered, and excluding filters
                                // are not checked for this rule type.
                                case RuleType.JustInTimeAlert:
                                    {
                                        DateTime dt =
                                            Repository.DWORDToTime(rec.TimeGenereted)
                                                .ToUniversalTime();
                                        if (lastTimeAlertFiredDateUTC < dt &&
                                            MatchToFilters(rec, ar.IncludingFilters, out var _, out _))
                                        {
                                            Tracer.TraceInfo(95, "TBA alert rule: " + ar.Name);
                                            // Records are grouped per rule object, so grouping
                                            // follows Rule's equality.
                                            if (!alerts.ContainsKey(ar))
                                            {
                                                alerts.Add(ar, new List<EventLogRecord>());
                                            }
                                            alerts[ar].Add(rec);

                                            countSuspicious++;
                                            notAlerted = false;
                                        }
                                        else
                                        {
                                            Tracer.TraceInfo(110, string.Format(
                                                "Skipping initialized sychronization TBA alert rule [{0}] {1} >= {2}",
                                                lastTimeAlertFiredDateUTC < dt, lastTimeAlertFiredDateUTC, dt));
                                        }
                                    }
                                    break;
                                // Unknown types are traced and skipped; continue moves on to the
                                // next rule.
                                default:
                                    Tracer.TraceWarning(0,
                                        "Invalid rule type: " + ar.Type.ToString());
                                    continue;
                            }
                        }

                        if (notSavedToRepository)
                        {
                            countNotInRepository++;
                        }

                        if (notSavedToDatabase)
                        {
                            countNotInDatabase++;
                        }

                        if (notAlerted)
                        {
                            countNotAlerted++;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The health record carries only the exception message and the alert key; the full
                // exception goes to the trace.
                healthLog.AppendRecord(EventsHelper.GetCommonWarningEvent(string.Format(MessageTexts.GetLogFileProcessedWithErrorsMessage(), logName, ex.Message), targetLogFile));
                Trace.TraceError(string.Format(MessageTexts.GetLogFileProcessedWithErrorsMessage(), logName, ex));

                throw new Exception("To alert error");
            }
            finally
            {
                // The streams must be closed before the files are deleted, packed or handed off.
                sr.Close();
                zip.Close();
                sLogWriter.Close();
                dBaseWriter.Close();

                //Delete file sent to alert processing.
                File.Delete(sourceLogFile);

                // The filtered repository lines are packed under the source file's path, so
                // afterwards that file holds only lines kept by real-time rules.
                var cfc = new CollectEngineLib.FileCompressClass();
                cfc.PackFile(resultFileName, sourceLogFile);
                File.Delete(resultFileName);
            }

            var countErrors = 0;
            // Each rule with collected records becomes one AlertBatch; countErrors adds up the
            // records MailOut reports as sent, and that total is reported as the alert count.
            foreach (var r in alerts)
            {
                if (r.Value.Count > 0)
                {
                    var batch = new AlertBatch(r.Key, targetLogFile, logName);
                    batch.GetRecords().AddRange(r.Value);
                    countErrors += MailOut(batch);
                }
            }

            var countExported = 0;

            //Copy file to database destination
            try
            {
                if (needLogDatabase && (countDatabaseNotAll > 0))
                {
                    // -1 marks that the hand-off ran, so the finally block keeps the real database
                    // count instead of overwriting it.
                    countExported = -1;
                    SaveDataToDatabase(dBaseFile);
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("Error saving data to database: {0}", new object[] { ex.Message });
                throw new Exception("Error saving data to DB storage.");
            }
            finally
            {
                // If a hand-off of 12 lines ran, the trace prints DBCount -1 and the statistics
                // get 12; if no hand-off ran, the count becomes 0.
                if (countExported != -1)
                    countDatabaseNotAll = countExported;

                Trace.TraceInformation(@"#{0} RepositoryCount {1} DBCount {2} AlertCount {3} to-email address:'{4}'", logName, countNotAll, countExported, countErrors, GetAlertKey());
                Tracer.TraceInfo(1u, $"ASA {countNotInRepository} DBA {countNotInDatabase} TBA {countNotAlerted} IA {countProcessed}");

                try
                {
                    // Statistics go to <profile>.eds in the working directory; failures here are
                    // only traced.
                    var es = new EventsStatistic(Path.Combine(RegistryHelper.GetELMWorkingDir(), taskInfo.Profile + ".eds"));
                    es.AddInfoAboutAlerts(targetLogFile, countErrors);
                    es.AddInfoAboutDatabase(targetLogFile, countDatabaseNotAll);
                    es.AddInfoAboutRepository(targetLogFile, countNotAll);
                    es.Save();
                }
                catch (Exception ex)
                {
                    Trace.TraceWarning("Cannot write to events statistic file: {0}", new object[] { ex });
                }

                try
                {
                    // Removes the database file and its packed copy; after a successful hand-off
                    // the copy has already been moved, and File.Delete does not throw for a
                    // missing file.
                    File.Delete(dBaseFile);
                    File.Delete(dBaseFile + "._db");
                }
                catch (Exception ex)
                {
                    Trace.TraceError("Cannot delete temporary events file: {0}", new object[] { ex.Message });
                }
            }
        }
    }

    /// <summary>
    /// Inserts OS fields before the first "\tN/A" in the line, or appends them when that text is
    /// absent. The block starts with a real tab, then holds the minor version, major version, type,
    /// domain and full name, each followed by the characters backslash, t, backslash, t as plain
    /// text.
    /// </summary>
    private string InsertOsInfo(string m)
    {
        var sb = new StringBuilder();
        var dum = m.IndexOf("\tN/A");

        if (dum == -1)
        {
            dum = m.Length;
        }

        sb.Append("\t" + osInfo.VersionMinor.ToString() + "\\t\\");
        sb.Append("t" + osInfo.VersionMajor.ToString() + "\\t\\");
        sb.Append("t" + osInfo.Type.ToString() + "\\t\\");
        sb.Append("t" + osInfo.Domain + "\\t\\");
        sb.Append("t" + osInfo.FullName + "\\t\\");

        String temp = m.Insert(dum, sb.ToString());
        return temp;
    }

    /// <summary>
    /// Reads the number of days from ImportDomainEventsToDB, 14 when the value is absent, and
    /// subtracts it from local now, e.g. 14 on the 20th gives the 6th at the same time. Returns
    /// DateTime.MinValue when importing is disabled.
    /// </summary>
    private DateTime getDatabaseDeadline()
    {
        var dt = DateTime.MinValue;
        var databaseImportingEnabled = RegistryHelper.DatabaseImportingEnabled(IntPtr.Size == 8, taskInfo.Profile);
        if (databaseImportingEnabled)
        {
            using (var key = RegistryHelper.GetDatabaseSettingsRegistryKey(IntPtr.Size == 8, taskInfo.Profile))
            {
                //read the option from the reg
                dt = DateTime.Now.AddDays(-Convert.ToInt32(key.GetValue("ImportDomainEventsToDB", 14)));
            }
        }

        return dt;
    }

    /// <summary>
    /// The argument is the .db_ file path, not the logName field. The target folder is the import
    /// root, then the profile, then the name of the folder holding the file:
    /// ...\host1\events.gz.db_ is packed to a ._db file and moved to
    /// &lt;root&gt;\&lt;profile&gt;\host1\events.gz. File.Move and File.Copy throw when the target
    /// exists, and ProcessEventFile turns that into its own exception.
    /// </summary>
    private void SaveDataToDatabase(String logName)
    {
        string destinationPath;
        string fnWithoutExt;
        var fName = Path.GetFileName(logName);
        var hostName = Path.GetFileName(Path.GetDirectoryName(logName));
        destinationPath = distination + "\\" + taskInfo.Profile + "\\" + hostName;


        if (!Directory.Exists(destinationPath))
            Directory.CreateDirectory(destinationPath);

        if (File.Exists(logName))
        {
            fnWithoutExt = logName + "._db";
            var cf = new CollectEngineLib.FileCompressClass();
            cf.PackFile(logName, fnWithoutExt);
            File.Move(fnWithoutExt, destinationPath + "\\" + fName.Replace(".db_", string.Empty));
        }

        // The .im_ descriptions are copied only when writeDescriptions is on; the file name comes
        // from swapping .db_ for .im_.
        if (File.Exists(logName.Replace(".db_", ".im_")) && writeDescriptions)
        {
            File.Copy(logName.Replace(".db_", ".im_"), destinationPath + "\\" + fName.Replace(".db_", ".im_"));
        }
    }

    /// <summary>
    /// Only filters whose EventLog is "*" or equals the log name, ignoring case, are tried, and
    /// wildcard filters are skipped for a log named exactly "system". Returns true when any tried
    /// filter matches. The out flags OR together the storage flags of every matching filter, so one
    /// filter asking for the database is enough.
    /// </summary>
    private bool MatchToFilters(NewEventLogRecord rec, IEnumerable<Filter> filterList, out bool matchToRepository, out bool matchToDatabase)
    {
        matchToRepository = false;
        matchToDatabase = false;
        var isFilterListPositiveMatching = false;

        foreach (var f in filterList)
        {
            if ((f.EventLog == "*") || (logName.Equals(f.EventLog, StringComparison.OrdinalIgnoreCase)))
            {
                if ((logName.Equals("system")) && (f.EventLog == "*"))
                {
                    continue;
                }
            }
            else
            {
                continue;
            }

            var matchToFilter = MatchToFilter(rec, f);
            if (matchToFilter)
            {
                matchToRepository |= f.SaveToRepository;
                matchToDatabase |= f.SaveToDataBase;
                isFilterListPositiveMatching = true;
            }
        }
        return isFilterListPositiveMatching;
    }

    /// <summary>
    /// Each criterion applies only when its flag is set in filter.Flags, and any failing criterion
    /// returns false; a disabled filter never matches. Wildcard checks pass the record value first
    /// and the pattern second.
    /// </summary>
    private bool MatchToFilter(NewEventLogRecord rec, Filter filter)
    {
        if (!filter.Enabled)
            return false;

        // Checking ID
        if ((FilterFlagsMatched(filter.Flags, FilterFlags.FLT_EVENTID)) && (!MatchIDFilter(rec.EventID, filter.EventID)))
            return false;

        // Checking computer
        if (FilterFlagsMatched(filter.Flags, FilterFlags.FLT_COMPUTER))
        {
            // A computer criterion with no pattern rejects every record.
            if (string.IsNullOrEmpty(filter.Computer))
                return false;

            if (!AD_Utils.IsInWildcards(rec.Computer, filter.Computer))
            {
                Tracer.TraceInfo(102, string.Format("This rec [{0}] not matched to the filter computer [{1}]", rec.Computer, filter.Computer));
                return false;
            }
            else
            {
                Tracer.TraceInfo(101, string.Format("This rec [{0}] matched to the filter computer [{1}]", rec.Computer, filter.Computer));
            }
        }

        // Checking event category
        if ((FilterFlagsMatched(filter.Flags, FilterFlags.FLT_EVENTCATEGORY)) && (rec.EventCategory != filter.EventCategory))
            return false;

        // Checking event type
        if (FilterFlagsMatched(filter.Flags, FilterFlags.FLT_EVENTTYPE) || FilterFlagsMatched(filter.Flags, FilterFlags.FLT_CHECK_FULL_TYPES))
        {
            // The type test passes at once when every bit of the record's EventType is in the
            // filter's EventType, e.g. record 2 against filter 3. Otherwise, or when the record
            // type is 0, Level decides. If filter.Level contains it, the type from
            // GetEventTypeList must lie within FullEventType. If not, the record fails unless an
            // audit type set in the filter has its paired HKeywords bit set.
            if (((rec.EventType & (ushort)filter.EventType) != rec.EventType) || (rec.EventType == 0))
            {
                if (!(filter.Level.Contains(rec.Level.ToString())))
                {
                    var matchRes = true;

                    if (((filter.EventType & NewEventLogRecord.EventTypeList.FailureAudit) == NewEventLogRecord.EventTypeList.FailureAudit))
                        if ((rec.HKeywords & 0x10000000000000UL) == 0x10000000000000UL)
                        {
                            matchRes = false;
                        }

                    if (((filter.EventType & NewEventLogRecord.EventTypeList.SuccessAudit) == NewEventLogRecord.EventTypeList.SuccessAudit))
                        if ((rec.HKeywords & 0x20000000000000UL) == 0x20000000000000UL)
                        {
                            matchRes = false;
                        }

                    if (matchRes)
                    {
                        // matchRes is true here, so this returns false.
                        return !matchRes;
                    }
                }
                else
                {
                    NewEventLogRecord.EventTypeList et = GetEventTypeList(rec);
                    if (!FilterFlagsMatched(filter.FullEventType, et))
                    {
                        return false;
                    }
                }
            }
        }
        // Checking source
        if ((FilterFlagsMatched(filter.Flags, FilterFlags.FLT_SOURCE)))
        {
            // A source criterion with no pattern rejects every record.
            if (string.IsNullOrEmpty(filter.Source))
                return false;

            if (!AD_Utils.IsInWildcards(rec.EventSource, filter.Source))
                return false;
        }


        // Checking user
        if ((FilterFlagsMatched(filter.Flags, FilterFlags.FLT_USER)))
        {
            if (string.IsNullOrEmpty(filter.User))
                return false;

            if (!filter.User.Equals("*")) //any
            {
                if (filter.User.Contains("\\") || filter.User.Contains("@"))
                {
                    string[] userAndDomain = null;

                    if (filter.User.Contains("\\"))
                    {
                        userAndDomain = filter.User.Split(new char[] { '\\' });
                    }
                    else if (filter.User.Contains("@"))
                    {
                        userAndDomain = filter.User.Split(new char[] { '@' });
                    }
                    // Patterns that split into anything other than two parts, such as a\b\c, never
                    // match.
                    if ((userAndDomain == null) || (userAndDomain.Length != 2))
                    {
                        return false;
                    }

                    // E.g. CORP\j* gives domain CORP and user j*, and j*@CORP gives the same pair.
                    var userName = filter.User.Contains("\\") ? userAndDomain[1] : userAndDomain[0];
                    var adDomain = filter.User.Contains("\\") ? userAndDomain[0] : userAndDomain[1];

                    bool matchedDomain = AD_Utils.IsInWildcards(rec.UserDomain, adDomain);
                    bool matchedUserName = AD_Utils.IsInWildcards(rec.UserName, userName);

                    if (!matchedUserName || !matchedDomain)
                    {
                        return false;
                    }
                }
                else
                {
                    // Without a domain part only the user name is compared.
                    if (!AD_Utils.IsInWildcards(rec.UserName, filter.User))
                    {
                        return false;
                    }
                }
            }
        }



        // Checking strings
        if ((FilterFlagsMatched(filter.Flags, FilterFlags.FLT_INSERT_STRING)))
        {
            // Insertion-string criteria fail when either the filter or the record has no strings.
            if ((filter.InsertionStrings.Count == 0) || (rec.Strings.Count == 0))
                return false;

            foreach (InsertionString ins in filter.InsertionStrings)
            {
                // Index is 1-based; a record with fewer strings than Index fails, e.g. Index 3
                // against two strings.
                if (rec.Strings.Count < ins.Index)
                    return false;

                // "*" accepts any value at that position.
                if (ins.String != "*")
                {
                    // trim inline versions of escape characters from string
                    rec.Strings[ins.Index - 1] = TrimEventString(rec.Strings[ins.Index - 1]);
                    // The trimmed value stays in the record, so alert messages show it. When both
                    // it and the pattern are empty the filter matches at once, and any later
                    // insertion strings are not checked.
                    if (string.IsNullOrEmpty(rec.Strings[ins.Index - 1]) && string.IsNullOrEmpty(ins.String))
                    {
                        return true;
                    }

                    if (!AD_Utils.IsInWildcards(rec.Strings[ins.Index - 1], ins.String))
                    {
                        return false;
                    }
                }
            }
        }

        Tracer.TraceInfo(75, @"Event matched successfully filter: " + filter.Name);
        return true;
    }

    /// <summary>
    /// When EventType is 0, Level decides: 0 and 4 give Information, 1 Critical, 2 Error, 3 Warning
    /// and 5 Verbose. Otherwise EventType decides: 1 gives Error, 2 Warning, and 4, 8 and 16
    /// Information. Anything else, including EventType 3, gives None.
    /// </summary>
    private NewEventLogRecord.EventTypeList GetEventTypeList(NewEventLogRecord rec)
    {
        if (rec.EventType == 0)
        {
            switch (rec.Level)
            {
                case 0:
                case 4:
                    return NewEventLogRecord.EventTypeList.Information;
                case 1:
                    return NewEventLogRecord.EventTypeList.Critical;
                case 2:
                    return NewEventLogRecord.EventTypeList.Error;
                case 3:
                    return NewEventLogRecord.EventTypeList.Warning;
                case 5:
                    return NewEventLogRecord.EventTypeList.Verbose;
                default:
                    return NewEventLogRecord.EventTypeList.None;
            }
        }
        else
        {
            switch (rec.EventType)
            {
                case 1:
                    return NewEventLogRecord.EventTypeList.Error;
                case 2:
                    return NewEventLogRecord.EventTypeList.Warning;
                case 3:
                    return NewEventLogRecord.EventTypeList.None;
                case 4:
                case 16:
                case 8:
                    return NewEventLogRecord.EventTypeList.Information;
                default:
                    return NewEventLogRecord.EventTypeList.None;
            }
        }
    }


    //Check that filter contains event ID = we need
    private bool MatchIDFilter(uint logEventID, List<int> filterEventIDs)
    {
        // Compares the record ID with each listed ID; an empty list never matches, so an ID
        // criterion without IDs rejects every record.
        foreach (int filterEventID in filterEventIDs)
        {
            if (logEventID == filterEventID)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Drops every tab, line feed and carriage return and keeps all other characters, e.g.
    /// "a\tb\r\n" becomes "ab".
    /// </summary>
    private string TrimEventString(string m)
    {
        var t = new StringBuilder();
        var s = m;
        for (var i = 0; i < s.Length; i++)
        {
            var c = s[i];
            if (c != '\t' && c != '\n' && c != '\r')
            {
                t.Append(c);
            }
        }

        return t.ToString();
    }

    //Check filter flags
    private bool FilterFlagsMatched(FilterFlags flags, FilterFlags filter)
    {
        // True when every bit of the second argument is set in the first, e.g. flags
        // FLT_EVENTID|FLT_SOURCE pass a check for FLT_EVENTID but not for FLT_USER.
        return ((filter & flags) == filter);
    }

    /// <summary>
    /// Same all-bits test for event types; here the record's derived type must be contained in the
    /// filter's full type set.
    /// </summary>
    private bool FilterFlagsMatched(NewEventLogRecord.EventTypeList flags, NewEventLogRecord.EventTypeList filter)
    {
        return ((filter & flags) == filter);
    }

    /// <summary>
    /// Renders one message per record from the rule's template and sends them in groups of
    /// AlertsPerMassage, joined by &lt;hr/&gt;. Each group adds its size times the count
    /// RealTimeMailing returns. E.g. five records in groups of two are sent at the second and
    /// fourth record and once more after the loop for the fifth, so full success gives 2+2+1 = 5.
    /// </summary>
    private int MailOut(AlertBatch batch)
    {
        var count = 0;
        var errorMessage = string.Empty;

        var hostname = GetHostName(ref errorMessage);

        if (!string.IsNullOrEmpty(errorMessage))
            Trace.TraceError(errorMessage);

        //Emails strings
        var emails = string.Join(";", batch.GetRule().AdminEmails.ToArray());

        // With UseDefaultAdmin the rule's own addresses are replaced on the rule object by the
        // task's SMTP recipients; when none are configured the rule's addresses stay and an error
        // is traced.
        if (batch.GetRule().UseDefaultAdmin)
        {
            if ((taskInfo.SmtpSettings.Emails != null) && (taskInfo.SmtpSettings.Emails.Count > 0))
            {
                batch.GetRule().AdminEmails.Clear();
                foreach (var o in taskInfo.SmtpSettings.Emails)
                {
                    batch.GetRule().AdminEmails.Add(o.ToString());
                }
                emails = string.Join(";", batch.GetRule().AdminEmails.ToArray());
            }
            else
            {
                Trace.TraceError("Invalid SMTP Settings in Settings/Configure SMTP, cannot read recipients emails");
            }
        }

        // An empty body falls back to the default template, which is written onto the rule itself.
        if (string.IsNullOrEmpty(batch.GetRule().CustomTemplate.Body))
            batch.GetRule().CustomTemplate.Body = CustomAlertTemplate.DefaultBody;

        var adClient = new ADChangeSecure();

        var emailMessages = new Queue<string>();
        foreach (EventLogRecord t in batch.GetRecords())
        {
            var rec = (NewEventLogRecord)t;
            emailMessages.Enqueue(
                GetAlertMessage(batch, rec, adClient, hostname)
            );
        }

        var message = new StringBuilder(512);
        var messageCount = 0;

        while (emailMessages.Count > 0)
        {
            message.Append(emailMessages.Dequeue());
            messageCount += 1;

            // The separator goes only between messages in the same group, never after the last one
            // of a group.
            if (messageCount % batch.GetRule().AlertsPerMassage == 0)
            {
                var emailSender = new EventManager.EmailSender(healthLog, taskInfo, message.ToString());
                var successMessagesCount = emailSender.RealTimeMailing(emails, GetAlertSubject(batch), taskInfo.SmtpUserFrom, Encoding.UTF8);
                count += successMessagesCount * batch.GetRule().AlertsPerMassage;
                messageCount = 0;
                message = new StringBuilder(512);
            }
            else
            {
                if (emailMessages.Count > 0)
                {
                    message.Append("<hr/>");
                }
            }
        }
        // The remaining partial group is sent here and counted by its own size.
        if (message.Length != 0)
        {
            var emailSender = new EventManager.EmailSender(healthLog, taskInfo, message.ToString());
            var successMessagesCount = emailSender.RealTimeMailing(emails, GetAlertSubject(batch), taskInfo.SmtpUserFrom, Encoding.UTF8);
            count += successMessagesCount * messageCount;
        }

        GC.Collect();
        Trace.TraceInformation("Alert " + batch.GetRule().Name + " by " + batch.GetRule().Type.ToString() + " with mail addresses: " + emails + " found count:" + batch.GetRecords().Count.ToString());

        return count;
    }

    /// <summary>
    /// Fills the Name and ManagedObject placeholders, each the enum member name wrapped in percent
    /// signs, with the rule name and the decoded profile name; other placeholders stay as written.
    /// </summary>
    private string GetAlertSubject(AlertBatch batch)
    {
        var subject = new StringBuilder(batch.GetRule().CustomTemplate.Subject);

        subject.Replace("%" + CustomAlertTemplateAvalibleWords.Name.ToString() + "%", batch.GetRule().Name);
        subject.Replace("%" + CustomAlertTemplateAvalibleWords.ManagedObject.ToString() + "%",
            sessioninterfaces.Shared_Methods.ConvertEncodedManObjNameToNormal(taskInfo.Profile));

        return subject.ToString();
    }

    /// <summary>
    /// Fills the rule's body template for one record. Computer, log, source, user, description and
    /// insertion strings are HTML-encoded, while the rule name, date, category, type text and
    /// server string go in unchanged. Insertion strings fill %InsertionString1% upward, 1-based.
    /// </summary>
    private string GetAlertMessage(AlertBatch batch, NewEventLogRecord rec, ADChangeSecure adClient, string hostName)
    {
        var message = new StringBuilder(batch.GetRule().CustomTemplate.Body);

        var eventCategory = rec.EventCategory.ToString();
        var eventLogName = batch.GetLogName();
        var computerName = rec.Computer;
        string eventTypeString = string.Empty;
        var userName = string.Empty;

        // The Date placeholder uses TimeWritten in local time, whereas the just-in-time cutoff
        // compares TimeGenereted.
        var timeGenerated = Repository.DWORDToTime(rec.TimeWritten).ToLocalTime();

        // get eventType name from map
        var et = (NewEventLogRecord.EventTypeList)rec.EventType;

        // Values that match none of these cases leave the text empty, and Level then decides with
        // the same mapping as GetEventTypeList.
        switch (et)
        {
            case NewEventLogRecord.EventTypeList.Error:
                eventTypeString = "Error";
                break;
            case NewEventLogRecord.EventTypeList.Warning:
                eventTypeString = "Warning";
                break;
            case NewEventLogRecord.EventTypeList.Information:
                eventTypeString = "Information";
                break;
            case NewEventLogRecord.EventTypeList.SuccessAudit:
                eventTypeString = "Audit Success";
                break;
            case NewEventLogRecord.EventTypeList.FailureAudit:
                eventTypeString = "Audit Failure";
                break;
            case NewEventLogRecord.EventTypeList.Critical:
                eventTypeString = "Critical";
                break;
            case NewEventLogRecord.EventTypeList.Verbose:
                eventTypeString = "Verbose";
                break;
        }

        if (string.IsNullOrEmpty(eventTypeString))
        {
            switch (rec.Level)
            {
                case 0:
                case 4:
                    eventTypeString = "Information";
                    break;
                case 1:
                    eventTypeString = "Critical";
                    break;
                case 2:
                    eventTypeString = "Error";
                    break;
                case 3:
                    eventTypeString = "Warning";
                    break;
                case 5:
                    eventTypeString = "Verbose";
                    break;
            }


        }

        //Event User
        try
        {
            // A missing user name is looked up from the SID on the cached host; lookup failures
            // are ignored and lead to "unknown".
            userName = string.IsNullOrEmpty(rec.UserName) ? adClient.GetNameBySID(rec.Sid, hostName) : rec.UserName;
        }
        catch { }

        if (string.IsNullOrEmpty(userName))
        {
            userName = "unknown";
        }
        else
        {
            if (userName == "n/a")
            {
                userName = "Unknown user";
            }
            else
            {
                if ((!userName.Contains("\\")) && (!string.IsNullOrEmpty(rec.UserDomain)))
                    userName = rec.UserDomain + "\\" + userName;
            }
        }

        // Two message-table references in the description are replaced with readable text before
        // encoding.
        rec.FullDescription = rec.FullDescription.Replace("%%1693", "Security token")
                                                 .Replace("%%1708", "Windows Group Policy module");

        message.Replace("%" + CustomAlertTemplateAvalibleWords.Name.ToString() + "%", batch.GetRule().Name)
            .Replace("%" + CustomAlertTemplateAvalibleWords.Computer.ToString() + "%", System.Net.WebUtility.HtmlEncode(computerName))
            .Replace("%" + CustomAlertTemplateAvalibleWords.Date.ToString() + "%", timeGenerated.ToString())
            .Replace("%" + CustomAlertTemplateAvalibleWords.Category.ToString() + "%", eventCategory)
            .Replace("%" + CustomAlertTemplateAvalibleWords.EventID.ToString() + "%", rec.EventID.ToString())
            .Replace("%" + CustomAlertTemplateAvalibleWords.Log.ToString() + "%", System.Net.WebUtility.HtmlEncode(eventLogName))
            .Replace("%" + CustomAlertTemplateAvalibleWords.Source.ToString() + "%", System.Net.WebUtility.HtmlEncode(rec.EventSource))
            .Replace("%" + CustomAlertTemplateAvalibleWords.Type.ToString() + "%", eventTypeString)
            .Replace("%" + CustomAlertTemplateAvalibleWords.User.ToString() + "%", System.Net.WebUtility.HtmlEncode(userName))
            .Replace("%" + CustomAlertTemplateAvalibleWords.Description.ToString() + "%", System.Net.WebUtility.HtmlEncode(rec.FullDescription))
            .Replace("%" + CustomAlertTemplateAvalibleWords.Server.ToString() + "%", Funcs.GetServerWhereGeneratedString())
            .Replace("%" + CustomAlertTemplateAvalibleWords.ManagedObject.ToString() + "%",
                sessioninterfaces.Shared_Methods.ConvertEncodedManObjNameToNormal(taskInfo.Profile));

        // Replacing strings
        for (int i = 1; i <= rec.Strings.Count; i++)
            message.Replace("%InsertionString" + i.ToString() + "%", System.Net.WebUtility.HtmlEncode(rec.Strings[i - 1]));

        return message.ToString();
    }

    /// <summary>
    /// Looks up the host once for the process user's domain and caches it lowercased in the static
    /// field. A lookup error is passed back through errorMessage instead of being thrown, and an
    /// empty result means the next call tries again.
    /// </summary>
    private string GetHostName(ref string errorMessage)
    {
        string hostname;
        if (string.IsNullOrEmpty(cachedHostName))
        {
            hostname = string.Empty;
            string domainParameter = string.Empty;

            try
            {
                AD_Utils.GetDomainParameters(Environment.UserDomainName, ref hostname, ref domainParameter);
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
            }
            hostname = hostname.ToLower();
            cachedHostName = hostname;
        }
        else
        {
            hostname = cachedHostName;
        }
        return hostname;
    }
}
