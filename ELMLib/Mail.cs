// Part of ELMLib, missing from the tree and written from its callers (004 EventManager): mail
// (the SMTP sender and the task's daily e-mail report), the alert and import bookkeeping files,
// the rule-to-native-filter conversion, and small helpers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Text;
using EllaVanLib;
using ELMLib.License;
using ELMLib.Logging;

namespace ELMLib
{
    /// <summary>Sends mail through the SMTP server of the settings.</summary>
    public class SmtpMailer
    {
        readonly ISMTPSettings settings;

        public SmtpMailer(ISMTPSettings settings)
        {
            this.settings = settings;
        }

        /// <summary>Throws CommonWarningException when no SMTP server is set, as nothing can be sent.</summary>
        public void Send(MailMessage message)
        {
            if (string.IsNullOrEmpty(settings.SmtpServer))
                throw new CommonWarningException("No SMTP server is configured.");
            using (var client = new SmtpClient(settings.SmtpServer, settings.SmtpPort) { EnableSsl = settings.SmtpUseSSL })
            {
                if (settings.SmtpAuth)
                    client.Credentials = new NetworkCredential(settings.SmtpUserName, settings.SmtpPass);
                client.Send(message);
            }
        }
    }

    public class EmailSender
    {
        readonly SmtpMailer mailer;

        public EmailSender(SmtpMailer mailer)
        {
            this.mailer = mailer;
        }

        public void Send(string from, IEnumerable<string> to, string subject, string body)
        {
            using (var message = new MailMessage { From = new MailAddress(from), Subject = subject, Body = body, IsBodyHtml = true, BodyEncoding = Encoding.UTF8 })
            {
                foreach (var address in to) message.To.Add(address);
                mailer.Send(message);
            }
        }
    }

    /// <summary>The daily e-mail report of a task: the health summary of the day.</summary>
    public class EmailReportHelper
    {
        readonly string from;
        readonly EmailSender sender;
        readonly List<string> recipients;
        readonly string managedObject;
        readonly string server;
        readonly ILicenseManager licenseManager;

        public EmailReportHelper(string from, EmailSender sender, List<string> recipients, string managedObject, string server, ILicenseManager licenseManager)
        {
            this.from = from;
            this.sender = sender;
            this.recipients = recipients ?? new List<string>();
            this.managedObject = managedObject;
            this.server = server;
            this.licenseManager = licenseManager;
        }

        /// <summary>Throws CommonWarningException when the task has no recipients.</summary>
        public void SendReport(IHealthDataProvider health)
        {
            CheckRecipients();
            var summary = health.GetDailyLogEventsSummary();
            summary.TryGetValue(LogEventLevel.Error, out var errors);
            summary.TryGetValue(LogEventLevel.Warning, out var warnings);
            var body = string.Format("<p>Event Log Manager daily report for {0}, generated on {1}.</p><p>Errors: {2}<br/>Warnings: {3}</p>",
                WebUtility.HtmlEncode(managedObject), WebUtility.HtmlEncode(server), errors, warnings);
            sender.Send(from, recipients, "Event Log Manager daily report: " + managedObject, body);
        }

        public void SendLicenseExpired(IHealthDataProvider health)
        {
            CheckRecipients();
            var state = licenseManager == null ? "unavailable" : licenseManager.IsExpired ? "expired" : licenseManager.IsFreeware ? "freeware" : "unavailable";
            sender.Send(from, recipients, "Event Log Manager licence: " + managedObject,
                string.Format("<p>The Event Log Manager licence is {0}; events of {1} are not processed.</p>", state, WebUtility.HtmlEncode(managedObject)));
        }

        void CheckRecipients()
        {
            if (recipients.Count == 0 || string.IsNullOrEmpty(from))
                throw new CommonWarningException("The task has no e-mail recipients.");
        }
    }

    /// <summary>When each alert (by its log file) last fired: one "key|UTC ticks" line each.</summary>
    public static class LastTimeAlertKeeper
    {
        public const string FileName = "LastTimeAlert.txt";

        static string FileOf(string folderOrFile) => Directory.Exists(folderOrFile) || !Path.HasExtension(folderOrFile) ? Path.Combine(folderOrFile, FileName) : folderOrFile;

        public static Dictionary<string, DateTime> Load(string folderOrFile)
        {
            var result = new Dictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);
            var file = FileOf(folderOrFile);
            if (!File.Exists(file)) return result;
            foreach (var line in File.ReadAllLines(file))
            {
                var at = line.LastIndexOf('|');
                if (at > 0 && long.TryParse(line.Substring(at + 1), out var ticks))
                    result[line.Substring(0, at)] = new DateTime(ticks, DateTimeKind.Utc);
            }
            return result;
        }

        /// <summary>Keeps the later time of each key, the new over the stored.</summary>
        public static void Save(Dictionary<string, DateTime> newTimes, Dictionary<string, DateTime> stored, string folderOrFile)
        {
            var merged = new Dictionary<string, DateTime>(stored, StringComparer.OrdinalIgnoreCase);
            foreach (var pair in newTimes)
                if (!merged.TryGetValue(pair.Key, out var old) || old < pair.Value)
                    merged[pair.Key] = pair.Value;
            var file = FileOf(folderOrFile);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllLines(file, merged.Select(p => p.Key + "|" + p.Value.ToUniversalTime().Ticks));
        }
    }

    /// <summary>The files ElmImportTo.exe could not import for a task (*.err in its import folder).</summary>
    public class DBImportErrors : IDisposable
    {
        readonly bool deleteOnDispose;

        public DBImportErrors(string profile, string folder, bool deleteOnDispose)
        {
            this.deleteOnDispose = deleteOnDispose;
            if (Directory.Exists(folder))
                found.AddRange(Directory.GetFiles(folder, "*.err"));
            Errors.AddRange(found);
        }

        public List<string> Errors { get; } = new List<string>();

        readonly List<string> found = new List<string>();

        /// <summary>When asked to, deletes the error files that were taken off the list.</summary>
        public void Dispose()
        {
            if (!deleteOnDispose) return;
            foreach (var file in found.Except(Errors))
                if (File.Exists(file)) File.Delete(file);
        }
    }

    /// <summary>Counts per log file: alerts, events to the database and to the repository (&lt;task&gt;.eds).</summary>
    public class EventsStatistic
    {
        readonly string file;
        readonly Dictionary<string, long[]> counts = new Dictionary<string, long[]>(StringComparer.OrdinalIgnoreCase);

        public EventsStatistic(string file)
        {
            this.file = file;
            if (!File.Exists(file)) return;
            foreach (var line in File.ReadAllLines(file))
            {
                var parts = line.Split('|');
                if (parts.Length == 4)
                    counts[parts[0]] = parts.Skip(1).Select(long.Parse).ToArray();
            }
        }

        long[] Of(string log) => counts.TryGetValue(log, out var c) ? c : counts[log] = new long[3];

        public void AddInfoAboutAlerts(string log, long count) => Of(log)[0] += count;
        public void AddInfoAboutDatabase(string log, long count) => Of(log)[1] += count;
        public void AddInfoAboutRepository(string log, long count) => Of(log)[2] += count;

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllLines(file, counts.Select(p => p.Key + "|" + string.Join("|", p.Value)));
        }
    }

    /// <summary>Writes a task's rules into the native filter set of one computer.</summary>
    public class FilterConverter
    {
        readonly bool fullVersion;
        readonly string server;
        readonly string prefix;

        public FilterConverter(bool fullVersion, string server, string prefix)
        {
            this.fullVersion = fullVersion;
            this.server = server;
            this.prefix = prefix;
        }

        public void ConvertToNative(ICollection<Rule> rules, EventCollectorLib.Filters filters)
        {
            foreach (var rule in rules.Where(r => r.Enabled))
                foreach (var f in rule.IncludingFilters.Where(f => f.Enabled))
                    filters.AddFilter(f.EventLog, (int)f.Flags, string.Join(",", f.EventID), f.Source, f.User, f.Computer, (int)f.EventType, f.EventCategory);
        }
    }

    /// <summary>The operating-system kinds of a computer record (its OSType bits).</summary>
    [Flags]
    public enum AuditComputerOS : uint
    {
        Unknown = 0,
        Client = 1,
        Server = 2
    }

    /// <summary>The display texts of event keywords.</summary>
    public static class LocHelper
    {
        public static class Despatcher_Info
        {
            public const string Audit_Failure = "Audit Failure";
            public const string Audit_Success = "Audit Success";
        }
    }
}
