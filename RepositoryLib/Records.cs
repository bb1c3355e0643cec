// Part of RepositoryLib, missing from the tree and written from its callers (004 EventManager): the
// event records ELM stores. A record is one line: its fields separated by tabs, in the order of
// NewEventLogRecord.Fields, the insertion strings last (themselves separated by U+001F); tabs and
// line breaks inside a field are escaped as \t, \n and \\.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace RepositoryLib
{
    public enum EventType
    {
        Error = 1,
        Warning = 2,
        Information = 4,
        SuccessAudit = 8,
        AuditSuccess = 8,
        AuditFailure = 16
    }

    /// <summary>A classic event record.</summary>
    public class EventLogRecord
    {
        public int RecordNumber { get; set; }
        /// <summary>Seconds since 1970-01-01 UTC, as the Windows event log keeps them.</summary>
        public uint TimeGenereted { get; set; }
        public uint TimeWritten { get; set; }
        public uint EventID { get; set; }
        public ushort EventType { get; set; }
        public ushort EventCategory { get; set; }
        public string EventSource { get; set; } = string.Empty;
        public string Computer { get; set; } = string.Empty;
        public string LongCompName { get; set; } = string.Empty;
        public string Domain { get; set; } = string.Empty;
        public string Sid { get; set; } = string.Empty;
        public string UserName { get; set; } = string.Empty;
        public string UserDomain { get; set; } = string.Empty;
        public uint OSType { get; set; }
        public uint VersionMajor { get; set; }
        public uint VersionMinor { get; set; }
        public string FullDescription { get; set; } = string.Empty;
        public List<string> Strings { get; set; } = new List<string>();

        /// <summary>The local time the event was generated.</summary>
        public DateTime evtDate => Repository.DWORDToTime(TimeGenereted).ToLocalTime();

        /// <summary>The description: the stored text, else the insertion strings joined.</summary>
        public string CreateFullDescription(string messageTemplate)
        {
            if (!string.IsNullOrEmpty(FullDescription)) return FullDescription;
            var text = messageTemplate ?? string.Empty;
            for (int i = Strings.Count; i >= 1; i--)
                text = text.Replace("%" + i, Strings[i - 1]);
            return string.IsNullOrEmpty(text) ? string.Join(" ", Strings) : text;
        }
    }

    /// <summary>An event record of the newer (Windows Vista and later) event log, with its extra fields.</summary>
    public class NewEventLogRecord : EventLogRecord
    {
        [Flags]
        public enum EventTypeList : ushort { None = 0, Error = 1, Warning = 2, Information = 4, SuccessAudit = 8, FailureAudit = 16, Critical = 32, Verbose = 64 }

        public byte Level { get; set; }
        public ulong HKeywords { get; set; }
        public string Keywords { get; set; } = string.Empty;
        public byte OpCode { get; set; }
        public uint Qualifiers { get; set; }
        public byte VersionID { get; set; }
        public string ActivityID { get; set; } = string.Empty;
        public string RelatedActivityID { get; set; } = string.Empty;

        const char StringSeparator = '\u001f';

        public override string ToString()
        {
            var fields = new[]
            {
                RecordNumber.ToString(CultureInfo.InvariantCulture), TimeGenereted.ToString(CultureInfo.InvariantCulture), TimeWritten.ToString(CultureInfo.InvariantCulture),
                EventID.ToString(CultureInfo.InvariantCulture), EventType.ToString(CultureInfo.InvariantCulture), EventCategory.ToString(CultureInfo.InvariantCulture),
                EventSource, Computer, LongCompName, Domain, Sid, UserName, UserDomain,
                OSType.ToString(CultureInfo.InvariantCulture), VersionMajor.ToString(CultureInfo.InvariantCulture), VersionMinor.ToString(CultureInfo.InvariantCulture),
                Level.ToString(CultureInfo.InvariantCulture), HKeywords.ToString(CultureInfo.InvariantCulture), Keywords, OpCode.ToString(CultureInfo.InvariantCulture),
                Qualifiers.ToString(CultureInfo.InvariantCulture), VersionID.ToString(CultureInfo.InvariantCulture), ActivityID, RelatedActivityID, FullDescription,
                string.Join(StringSeparator.ToString(), Strings)
            };
            return string.Join("\t", fields.Select(Escape));
        }

        /// <summary>Reads a record line; throws FormatException when it does not hold all the fields.</summary>
        public static NewEventLogRecord Parse(string line)
        {
            var f = (line ?? string.Empty).Split('\t').Select(Unescape).ToArray();
            if (f.Length < 26) throw new FormatException("Not an event record: " + line);
            var c = CultureInfo.InvariantCulture;
            return new NewEventLogRecord
            {
                RecordNumber = int.Parse(f[0], c), TimeGenereted = uint.Parse(f[1], c), TimeWritten = uint.Parse(f[2], c),
                EventID = uint.Parse(f[3], c), EventType = ushort.Parse(f[4], c), EventCategory = ushort.Parse(f[5], c),
                EventSource = f[6], Computer = f[7], LongCompName = f[8], Domain = f[9], Sid = f[10], UserName = f[11], UserDomain = f[12],
                OSType = uint.Parse(f[13], c), VersionMajor = uint.Parse(f[14], c), VersionMinor = uint.Parse(f[15], c),
                Level = byte.Parse(f[16], c), HKeywords = ulong.Parse(f[17], c), Keywords = f[18], OpCode = byte.Parse(f[19], c),
                Qualifiers = uint.Parse(f[20], c), VersionID = byte.Parse(f[21], c), ActivityID = f[22], RelatedActivityID = f[23], FullDescription = f[24],
                Strings = f[25].Length == 0 ? new List<string>() : f[25].Split(StringSeparator).ToList()
            };
        }

        static string Escape(string s) => (s ?? string.Empty).Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\r", "\\r").Replace("\n", "\\n");

        static string Unescape(string s)
        {
            var sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\\' && i + 1 < s.Length)
                {
                    var n = s[++i];
                    sb.Append(n == 't' ? '\t' : n == 'n' ? '\n' : n == 'r' ? '\r' : n);
                }
                else sb.Append(s[i]);
            }
            return sb.ToString();
        }
    }
}
