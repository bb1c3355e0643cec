// Part of ELMLib, missing from the tree and written from its callers (004 EventManager): which
// event logs the repository holds for each computer. A log's files are named by a short hash of
// its name; the list maps each hash back to the log (&lt;repository&gt;\&lt;computer&gt;\logs.ixml).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using ELMLib.Logging;

namespace ELMLib
{
    public class LogsInfoManager
    {
        public const string FileName = "logs.ixml";

        readonly string repositoryPath;
        readonly IHealthDataProvider health;
        readonly Dictionary<string, LogsInfo> computers = new Dictionary<string, LogsInfo>(StringComparer.OrdinalIgnoreCase);

        public LogsInfoManager(string repositoryPath, IHealthDataProvider health)
        {
            this.repositoryPath = repositoryPath;
            this.health = health;
        }

        public class LogInfo
        {
            public string LogName { get; set; }
            public string DisplayName { get; set; }
        }

        /// <summary>The logs of one computer, by the hash their files are named with.</summary>
        public class LogsInfo
        {
            public Dictionary<string, LogInfo> Logs { get; } = new Dictionary<string, LogInfo>(StringComparer.OrdinalIgnoreCase);

            public void AddLog(string logName, string displayName)
            {
                Logs[GetHashCode(logName)] = new LogInfo { LogName = logName, DisplayName = displayName };
            }

            /// <summary>The short name a log's files carry: 8 hex digits of the MD5 of its lower-case name.</summary>
            public static string GetHashCode(string logName)
            {
                using (var md5 = MD5.Create())
                {
                    var hash = md5.ComputeHash(Encoding.UTF8.GetBytes((logName ?? string.Empty).ToLowerInvariant()));
                    return BitConverter.ToString(hash, 0, 4).Replace("-", string.Empty);
                }
            }
        }

        string FileOf(string computer) => Path.Combine(repositoryPath, computer, FileName);

        /// <summary>Reads the computer's list; an unreadable list is reported as a warning and started afresh.</summary>
        public void Load(string computer)
        {
            var info = new LogsInfo();
            var file = FileOf(computer);
            if (File.Exists(file))
            {
                try
                {
                    foreach (var log in XDocument.Load(file).Root.Elements("Log"))
                        info.Logs[(string)log.Attribute("Hash")] = new LogInfo { LogName = (string)log.Attribute("Name"), DisplayName = (string)log.Attribute("DisplayName") };
                }
                catch (Exception ex)
                {
                    health?.AppendRecord(EventsHelper.GetCommonWarningEvent("The list of logs is not readable: " + ex.Message, computer));
                }
            }
            computers[computer] = info;
        }

        public LogsInfo GetInfo(string computer)
        {
            if (!computers.TryGetValue(computer, out var info))
                computers[computer] = info = new LogsInfo();
            return info;
        }

        public void SaveAll()
        {
            foreach (var pair in computers)
            {
                var file = FileOf(pair.Key);
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                new XDocument(new XElement("Logs", pair.Value.Logs.Select(l =>
                    new XElement("Log", new XAttribute("Hash", l.Key), new XAttribute("Name", l.Value.LogName ?? string.Empty), new XAttribute("DisplayName", l.Value.DisplayName ?? string.Empty))))).Save(file);
            }
        }

        /// <summary>
        /// A file name with the log's hash in it, given back with the log's name in place of the
        /// hash (the name files had before hashes); unchanged when the hash is not known.
        /// </summary>
        public string GetOldFileName(string fileName, string computer)
        {
            if (!computers.ContainsKey(computer)) Load(computer);
            foreach (var log in GetInfo(computer).Logs)
                if (fileName.Contains(log.Key))
                    return fileName.Replace(log.Key, log.Value.LogName);
            return fileName;
        }
    }

    /// <summary>The events of one log that one alert rule caught.</summary>
    public class AlertBatch
    {
        readonly Rule rule;
        readonly string logFile;
        readonly string logName;
        readonly List<RepositoryLib.EventLogRecord> records = new List<RepositoryLib.EventLogRecord>();

        public AlertBatch(Rule rule, string logFile, string logName)
        {
            this.rule = rule;
            this.logFile = logFile;
            this.logName = logName;
        }

        public Rule GetRule() => rule;
        public List<RepositoryLib.EventLogRecord> GetRecords() => records;
        public string GetLogName() => logName;
        public string GetLogFile() => logFile;
    }
}
