// Part of UAVR.Common, missing from the tree and written from its callers (157
// ActivityRecordsUploader, 175 SessionImporter and MailSender): the user activities of a recorded
// session, as the server reads them from the session's action log (one record a line).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UAVR.Common
{
    public class LogRecord
    {
        /// <summary>The activities that count; the value is the archive record's action.</summary>
        public enum ChangeType
        {
            SessionStart = 0,
            SessionEnd = 1,
            Window = 2,
            AccountLocked = 3,
            AccountUnlocked = 4
        }

        public const string OwnerProperty = "Owner";

        /// <summary>The action as the agent wrote it.</summary>
        public string action;
        /// <summary>The action as a ChangeType; null for an action that is not one.</summary>
        public ChangeType? Type;
        /// <summary>UTC.</summary>
        public DateTime time;
        /// <summary>The activity's text, e.g. the window's title.</summary>
        public string FullText;
        /// <summary>Further named values (e.g. Owner, the account the window's process runs as).</summary>
        public Dictionary<string, string> properties;

        /// <summary>
        /// Reads one line of an action log: time (ISO 8601), action, text, then name=value pairs,
        /// separated by tabs. Null for an empty line.
        /// </summary>
        public static LogRecord Parse(string line)
        {
            if (string.IsNullOrWhiteSpace(line))
                return null;
            var parts = line.Split('\t');
            var record = new LogRecord
            {
                time = DateTime.Parse(parts[0], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal),
                action = parts.Length > 1 ? parts[1] : string.Empty,
                FullText = parts.Length > 2 ? parts[2] : string.Empty,
                properties = parts.Skip(3).Select(x => x.Split(new[] { '=' }, 2))
                    .ToDictionary(x => x[0], x => x.Length > 1 ? x[1] : string.Empty)
            };
            if (Enum.TryParse(record.action, false, out ChangeType type) && Enum.IsDefined(typeof(ChangeType), type))
                record.Type = type;
            return record;
        }

        /// <summary>The account the activity's process ran as, null when not recorded.</summary>
        public string GetOwner()
        {
            string owner = null;
            properties?.TryGetValue(OwnerProperty, out owner);
            return owner;
        }

        /// <summary>Whether the process ran as another account than the session's user.</summary>
        public bool IsRunAsPerformed(SessionInfo sessionInfo)
        {
            var owner = GetOwner();
            return !string.IsNullOrEmpty(owner) && !string.Equals(owner, sessionInfo.FullUserName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>What the activity acted on: a window, else the session.</summary>
        public string GetObjectTypeString(SessionInfo sessionInfo) => Type == ChangeType.Window ? "Window" : "Session";
    }

    /// <summary>
    /// How many records of a session's action log have been uploaded, kept in a file (the number as
    /// text) so that a later run resumes after them.
    /// </summary>
    public class SessionPosition : IDisposable
    {
        readonly string fileName;

        public SessionPosition(string fileName)
        {
            this.fileName = fileName;
            if (File.Exists(fileName))
                RecordCount = long.Parse(File.ReadAllText(fileName).Trim(), CultureInfo.InvariantCulture);
        }

        public long RecordCount { get; private set; }

        public void Save(long recordCount)
        {
            RecordCount = recordCount;
            File.WriteAllText(fileName, recordCount.ToString(CultureInfo.InvariantCulture));
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// The records of an action log, read when enumerated. With a session position, the records
    /// already uploaded are skipped, and UpdateSessionPosition records those read so far.
    /// </summary>
    public class ActionLogReader : IEnumerable<LogRecord>, IDisposable
    {
        readonly string fileName;
        readonly SessionPosition position;
        long read;

        public ActionLogReader(string fileName) : this(fileName, null)
        {
        }

        public ActionLogReader(string fileName, SessionPosition position)
        {
            if (!File.Exists(fileName))
                throw new FileNotFoundException("The session's action log is missing", fileName);
            this.fileName = fileName;
            this.position = position;
        }

        public IEnumerator<LogRecord> GetEnumerator()
        {
            read = position?.RecordCount ?? 0;
            foreach (var record in File.ReadLines(fileName).Select(LogRecord.Parse).Where(x => x != null).Skip((int)read))
            {
                read++;
                yield return record;
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>Records the records read so far as uploaded.</summary>
        public void UpdateSessionPosition()
        {
            position?.Save(read);
        }

        public void Dispose()
        {
        }
    }
}
