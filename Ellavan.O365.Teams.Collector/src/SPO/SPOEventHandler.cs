/*
 * Reads event files from one folder, where each file is named by a UTC timestamp and holds one
 * event per line as '#'-separated, URI-escaped fields, and turns warning and error events into
 * health-log records. HandleEvents walks the folder and deletes each file whose name matches the
 * pattern. HandleEventsFile skips files older than the start time and skips lines already seen in
 * this run. ConvertRawEvent and GetCompletionCode parse and classify each line. RecordEvent first
 * lets RemoveCommonTags rewrite the fields by tag, then picks the record kind by field count.
 * Completion codes of all events are OR-combined into the run result.
 */
using Ellavan.O365.Teams.Common;
using Ellavan.O365.Teams.Common.Events;
using Ellavan.O365.Teams.Common.Logging;
using Ellavan.O365.Teams.Common.Logging.HealthLog;
using Ellavan.O365.Teams.Common.Properties;
using Ellavan.O365.Teams.Common.Utils;
using Ellavan.O365.Teams.Common.Utils.Extensions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Ellavan.O365.Teams.Collector.SPO
{
    public class SPOEventHandler : IEventHandler
    {
        /// <summary>
        /// A file name must match this pattern exactly, with no extension, or the file is neither
        /// processed nor deleted.
        /// </summary>
        public const string FILE_NAME_PATTERN = "yyyy-MM-dd_HH-mm-ss-fff";

        /// <summary>
        /// Raw lines already seen during the current HandleEvents call. It is cleared at the start
        /// of each call, so a duplicate is suppressed across files in one run but not between runs.
        /// </summary>
        readonly HashSet<string> handledEvents = new HashSet<string>();

        readonly IHealthLog _healthLog;
        readonly string _eventsFolder;
        /// <summary>
        /// When set, files whose name time is earlier than this are skipped. When null, every
        /// matching file is processed.
        /// </summary>
        readonly DateTime? _startTime;

        public SPOEventHandler(IHealthLog healthLog, string eventsFolder, DateTime? startTime = default)
        {
            _healthLog = healthLog;
            _eventsFolder = eventsFolder;
            _startTime = startTime;
        }

        public CompletionCode HandleEvents()
        {
            handledEvents.Clear();
            // Each file's code is OR-ed in, so a run with both warnings and errors carries both
            // flags.
            var result = CompletionCode.None;
            if (_startTime != null)
            {
                Logger.Info($"The collector runs in history mode from {_startTime} UTC. Processing events from folder {_eventsFolder}");
            }
            else
            {
                Logger.Info("The collector runs in default mode. Processing events from folder " + _eventsFolder + " and subfolders.");
            }
            var atLeastOneFile = false;

            if (Directory.Exists(_eventsFolder))
            {
                // Only files directly in the folder are listed. A missing folder leaves the result
                // at None and logs that no events were found.
                var files = Directory.GetFiles(_eventsFolder);

                foreach (var file in files)
                {
                    // Decides deletion in the finally block. Only a name that fails to parse keeps
                    // its file, so a file whose handling threw a SystemException is still deleted.
                    var filenameCanBeDeleted = true;
                    try
                    {
                        // AssumeUniversal with AdjustToUniversal reads the name as UTC and yields
                        // a UTC value, which is then compared with _startTime.
                        if (DateTime.TryParseExact(Path.GetFileName(file), FILE_NAME_PATTERN, null,
                                            DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var fileTime))
                        {
                            atLeastOneFile = true;
                            result |= HandleEventsFile(file, fileTime);
                        }
                        else
                        {
                            Logger.Debug("Unexpected filename: " + file);
                            filenameCanBeDeleted = false;
                        }
                    }
                    catch (SystemException ex)
                    {
                        Logger.Warning("Failed to handle file: " + file + ". Details: " + ex.Message);
                    }
                    finally
                    {
                        if (filenameCanBeDeleted)
                        {
                            FileUtil.SafeDeleteFile(file);
                        }
                    }
                }
            }

            if (!atLeastOneFile)
            {
                Logger.Info("No actual events found.");
            }

            return result;
        }

        private CompletionCode HandleEventsFile(string filePath, DateTime fileTime)
        {
            var result = CompletionCode.None;
            Logger.Info("Processing the file: " + filePath + "...");
            // A skipped file returns None but is still deleted by HandleEvents because its name
            // parsed.
            if (_startTime != null && fileTime < _startTime.Value)
            {
                Logger.Info("Dated earlier than 24 hours before the agent start, ignored");
                return result;
            }

            // Lines are split on Environment.NewLine and empty lines are dropped.
            var events = File.ReadAllText(filePath).Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var line in events)
            {
                Logger.Info("Processing raw event: " + line);
                // collector can generate events more than once
                if (handledEvents.Add(line))
                {
                    try
                    {
                        var data = ConvertRawEvent(line, out var eventType);
                        result |= GetCompletionCode(eventType, out var eventLevel);
                        // Information, SuccessAudit and unknown types still add their code to the
                        // result but are never written to the health log.
                        if (eventLevel == EventLevel.Info) // do not store "info" messages in HealthLog
                        {
                            Logger.Info("Ignoring \"info\" event " + line);
                            continue;
                        }
                        RecordEvent(data, eventLevel);
                    }
                    catch (Exception e)
                    {
                        Logger.Warning("Failed to process the event: " + line + ". Details: " + e.Message);
                    }
                }
                else
                {
                    Logger.Info("Event has already been processed: " + line);
                }
            }

            return result;
        }

        /// <summary>
        /// Splits on '#' and unescapes each part. Field 0 is the tag checked by RemoveCommonTags
        /// and field 1 is an EventLogEntryType name. For example, "T#Warning#a%20b" gives ["T",
        /// "Warning", "a b"].
        /// </summary>
        private List<string> ConvertRawEvent(string line, out EventLogEntryType type)
        {
            var data = line.Split(new[] { '#' })
                .Select(p => Uri.UnescapeDataString(p))
                .ToList();

            if (data.Count < 2)
            {
                throw new ArgumentException("Unexpected string format");
            }

            // Enum.Parse throws on a name it does not know. HandleEventsFile catches this and
            // skips the line.
            type = (EventLogEntryType)Enum.Parse(typeof(EventLogEntryType), data[1]);
            return data;
        }

        /// <summary>
        /// Maps the entry type to both the run's completion code and the level used for the
        /// health-log record.
        /// </summary>
        private CompletionCode GetCompletionCode(EventLogEntryType type, out EventLevel eventLevel)
        {
            switch (type)
            {
                case EventLogEntryType.Information:
                case EventLogEntryType.SuccessAudit:
                    eventLevel = EventLevel.Info;
                    return CompletionCode.Success;

                case EventLogEntryType.Warning:
                    eventLevel = EventLevel.Warn;
                    return CompletionCode.Warning;

                case EventLogEntryType.Error:
                case EventLogEntryType.FailureAudit:
                    eventLevel = EventLevel.Error;
                    return CompletionCode.Error;

                // Reached for values outside the named cases, such as a number that Enum.Parse
                // accepted. The event is then treated as info and not recorded.
                default:
                    Logger.Warning($"Unexpected EventLogEntryType: {type}");
                    eventLevel = EventLevel.Info;
                    return CompletionCode.None;
            }
        }

        /// <summary>
        /// Only Warn and Error levels reach this point. Any level other than Warn is written as an
        /// error record. The field count after tag rewriting decides which record is written.
        /// </summary>
        private void RecordEvent(List<string> data, EventLevel eventLevel)
        {
            // This can change the count: some tags append a field, and one tag merges the last two
            // fields.
            RemoveCommonTags(data);
            var message = Resources.SPOCollectorMessage;
            switch (data.Count)
            {
                // Only the tag and the type are left, so there is no text to report.
                case 2:
                    Logger.Info("No affected items specified in event message: " + String.Join(", ", data));
                    return;
                // The third field is the whole message text.
                case 3:
                    // the message does not specify monitoring plan, doesn't match report expectations
                    // just write the error record
                    message = message.AsFormat(string.Join(Environment.NewLine, data.Skip(2)));
                    _healthLog.WriteEvent(Events.CommonErrorWithoutMonitoringPlan(message));
                    break;
                // The third field is not written here. The message is taken from the fourth field.
                case 4:
                    // affected item isn't specified - write warning or error record without item
                    message = message.AsFormat(string.Join(Environment.NewLine, data.Skip(3)));
                    _healthLog.WriteEvent(eventLevel == EventLevel.Warn
                        ? Events.CommonWarningWithoutItemEvent(message) : Events.CommonErrorWithoutItemEvent(message));
                    break;
                // The fourth field is the item and every later field joins the message. For
                // example, ["T", "Error", "p", "item", "m1", "m2"] writes an error for "item" with
                // "m1" and "m2" on separate lines.
                case 5:
                default:
                    // specified all data - write warning or error record
                    message = message.AsFormat(string.Join(Environment.NewLine, data.Skip(4)));

                    // handle the case when scanner instructs to recollect all items
                    if (data[3].Equals("ALL", StringComparison.OrdinalIgnoreCase))
                    {
                        _healthLog.WriteEvent(eventLevel == EventLevel.Warn
                            ? Events.CommonWarningAllItemsEvent(message)
                            : Events.CommonErrorAllItemsEvent(message));
                        return;
                    }

                    _healthLog.WriteEvent(eventLevel == EventLevel.Warn
                        ? Events.CommonWarningEvent(data[3], message) : Events.CommonErrorEvent(data[3], message));
                    break;
            }
        }

        /// <summary>
        /// Matches field 0 against a fixed set of tags, in lower- or upper-case form where both
        /// cases are listed, and edits the list in place. An unknown tag leaves the list unchanged.
        /// </summary>
        private void RemoveCommonTags(List<string> data)
        {
            var eventTag = data[0];
            switch (eventTag)
            {
                case "c694970cc4b84693a108e3d7f2bcb261":
                case "C694970CC4B84693A108E3D7F2BCB261":
                    Rollback("Exception details: ", ref data);
                    break;
                case "b73600a1bb71415a9b053a80d884f561":
                case "B73600A1BB71415A9B053A80D884F561":
                    Rollback("Error: ", ref data);
                    // For example, a last field "x" becomes "Error: ", "x" and "Error code: " on
                    // three lines.
                    AppendLast("Error code: ", ref data);
                    break;
                case "00663a6b741746fdb4e0e7b473d5628a":
                case "00663A6B741746FDB4E0E7B473D5628A":
                    // Appending a field raises the count by one. A 4-field event becomes 5 fields
                    // and takes the per-item branch in RecordEvent.
                    data.Add("Impersonated onedrive address was not set.");
                    break;
                case "da36f147f51a4e15aceb32933550afb9":
                case "DA36F147F51A4E15ACEB32933550AFB9":
                    data.Add("The user does not exist in the Active Directory anymore.");
                    break;
                case "21409610eff14f4886b33a591170fdb3":
                case "21409610EFF14F4886B33A591170FDB3":
                    // Merges the last two fields into one. For [..., "a", "b"] the last field
                    // becomes "Outer details:" followed by a new line and "Error: a Inner details:
                    // b...", and the count drops by one.
                    data[data.Count - 2] = "Outer details:" + Environment.NewLine + "Error: " + data[data.Count - 2] + " Inner details: " + data[data.Count - 1] + "...";
                    data.RemoveAt(data.Count - 1);
                    break;
                case "5e873f1f09d849b995c2135373abd976":
                case "5E873F1F09D849B995C2135373ABD976":
                    Rollback("Inner exception:", ref data);
                    break;
                case "d00648b5a06f4335bb888a88a019abe4":
                case "D00648B5A06F4335BB888A88A019ABE4":
                    Rollback("Outer exception:", ref data);
                    break;
                case "8e2a73e25d204e34ad24b746198adec1":
                    Rollback("Details:", ref data);
                    break;
                case "c9e4a730f55f4fd1800128c83fc4be31":
                    Rollback("Server stack trace:", ref data);
                    break;
                case "6c95cd231fee48018ce938c31e881698":
                    Rollback("Inner details:", ref data);
                    break;
                case "b4fe37241d734fa88c509877d312f29f":
                    Rollback("Outer details:", ref data);
                    break;
                case "bd6bcb52f82b4ba18abd9a7729cb15ef":
                    Rollback("Exception:", ref data);
                    break;
                case "fc48fabcb5ca44dfb8ed012e0f3fde81":
                    Rollback("Error details:", ref data);
                    break;
            }
        }

        // helper methods for removing common tags from events

        private static void Rollback(string tag, ref List<string> data)
        {
            data[data.Count - 1] = tag + Environment.NewLine + data[data.Count - 1];
        }

        /// <summary>
        /// Adds a new line and the tag after the last field, in place.
        /// </summary>
        private static void AppendLast(string tag, ref List<string> data)
        {
            data[data.Count - 1] = data[data.Count - 1] + Environment.NewLine + tag;
        }
    }
}
