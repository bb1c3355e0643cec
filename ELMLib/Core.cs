// Part of ELMLib, missing from the tree and written from its callers (004 EventManager): the
// product's settings and folders, its tasks with their rules and filters, the sessions a task
// leaves, tracing and the small helpers. Only the members the callers use.
//
// Here ELM keeps everything under one folder, "ELM" in the shared data folder of the product
// (ELLAVAN_AUDITCORE_DATA, as Ellavan.AuditCore reads it): Configuration\<task>\TaskInfo.xml
// holds a task, ShortTerm\ the short-term storage (sessions), Health\ the health state, Logs\ the
// trace files and Temp\ the temporary files.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security;
using System.Xml.Serialization;
using EllaVanLib;
using sessioninterfaces;

namespace ELMLib
{
    public sealed class ProductInfo
    {
        public const string ProvidersIdentityFileCriticalRolesExtention = ".unzipped";

        static readonly ProductInfo Instance = new ProductInfo();

        public static ProductInfo GetProductInfo() => Instance;

        public string Root
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("ELLAVAN_AUDITCORE_DATA");
                if (string.IsNullOrEmpty(folder))
                    folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Ellavan", "AuditCore");
                return Path.Combine(Path.GetFullPath(folder), "ELM");
            }
        }

        public string ConfigurationStorage => Path.Combine(Root, "Configuration");
        public string ShortTermPath => Path.Combine(Root, "ShortTerm");
        public string HealthStorage => Path.Combine(Root, "Health");
        public string TraceLogDir => Path.Combine(Root, "Logs");
        public string TempPath => Path.Combine(Root, "Temp");
        public string DataRootName => "Data";
        public string EventLogSource => "EventManager";
        public string EventLogName => "Ellavan";
        public string ProductCode => "ELM";
        /// <summary>The full version keeps long archives and imports to SQL: only with a current ELM licence that is not freeware.</summary>
        public bool IsFullVersion
        {
            get
            {
                var license = new License.LicenseManager(Ellavan.AuditCore.ConfigServerFactory.GetInstance());
                return !license.IsUnavailable && !license.IsExpired && !license.IsFreeware;
            }
        }
    }

    /// <summary>Trace output with a level: a message is written when its level is at most the configured one.</summary>
    public static class Tracer
    {
        static uint level = 100;

        /// <summary>The level is read from the product's registry key (TraceLevel), when it holds one.</summary>
        public static void InitFromRegistry()
        {
            try
            {
                using (var key = Helpers.RegistryHelper.GetProviderRegistryKey(IntPtr.Size == 8))
                {
                    var value = key?.GetValue("TraceLevel");
                    if (value != null && uint.TryParse(value.ToString(), out var configured))
                        level = configured;
                }
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("Trace level not read: " + ex.Message);
            }
        }

        public static void TraceInfo(uint messageLevel, string message)
        {
            if (messageLevel <= level) Trace.TraceInformation(message);
        }

        public static void TraceWarning(uint messageLevel, string message)
        {
            if (messageLevel <= level) Trace.TraceWarning(message);
        }

        public static void TraceError(uint messageLevel, string message) => Trace.TraceError(message);
    }

    public static class SecureStringServices
    {
        public static SecureString StringToSecureString(this string value)
        {
            var result = new SecureString();
            foreach (var c in value ?? string.Empty) result.AppendChar(c);
            result.MakeReadOnly();
            return result;
        }
    }

    public static class Funcs
    {
        /// <summary>"Generated on &lt;machine&gt;": the server a report comes from.</summary>
        public static string GetServerWhereGeneratedString() => Environment.MachineName;

        /// <summary>The name of an exported event file: computer, log and the covered dates.</summary>
        public static string EvtFileName(string computer, string log, DateTime start, DateTime end) =>
            string.Format("{0}_{1}_{2:yyyyMMdd}-{3:yyyyMMdd}", computer, log, start, end);

        /// <summary>
        /// The scheduled collection tasks of ELM, each run as "EventManager.exe OutputMode=&lt;task&gt;".
        /// Here they are the tasks of the configuration folder (one folder with a TaskInfo.xml each).
        /// </summary>
        public static List<EllaVanLib.TaskScheduler.Task> GetSheduleTasks()
        {
            var tasks = new List<EllaVanLib.TaskScheduler.Task>();
            var root = ProductInfo.GetProductInfo().ConfigurationStorage;
            if (!Directory.Exists(root)) return tasks;
            foreach (var dir in Directory.GetDirectories(root).OrderBy(d => d, StringComparer.Ordinal))
            {
                if (!File.Exists(Path.Combine(dir, TaskInfo.TaskFileName))) continue;
                var name = Path.GetFileName(dir);
                tasks.Add(new EllaVanLib.TaskScheduler.Task(name) { ApplicationName = "EventManager.exe", Parameters = "OutputMode=" + name });
            }
            return tasks;
        }
    }

    public enum RuleType
    {
        Configuration,
        RealTimeAlert,
        JustInTimeAlert,
        // The ELM provider's (089) rules: the archiving rule and the alert rules its console node lists.
        Archiving,
        ELMRule
    }

    [Flags]
    public enum FilterFlags
    {
        FLT_NONE = 0,
        FLT_EVENTID = 0x1,
        FLT_COMPUTER = 0x2,
        FLT_EVENTCATEGORY = 0x4,
        FLT_EVENTTYPE = 0x8,
        FLT_SOURCE = 0x10,
        FLT_USER = 0x20,
        FLT_INSERT_STRING = 0x40,
        FLT_CHECK_FULL_TYPES = 0x80
    }

    public class InsertionString
    {
        public int Index { get; set; }
        public string String { get; set; } = string.Empty;
    }

    /// <summary>One event filter of a rule: which log, and which events of it.</summary>
    public partial class Filter : ICloneable
    {
        public string Name { get; set; } = string.Empty;
        public bool Enabled { get; set; } = true;
        public string EventLog { get; set; } = "*";
        public FilterFlags Flags { get; set; }
        public List<int> EventID { get; set; } = new List<int>();
        public string Computer { get; set; } = string.Empty;
        public ushort EventCategory { get; set; }
        public RepositoryLib.NewEventLogRecord.EventTypeList EventType { get; set; }
        public RepositoryLib.NewEventLogRecord.EventTypeList FullEventType { get; set; }
        public string Source { get; set; } = string.Empty;
        public string User { get; set; } = string.Empty;
        public List<string> Level { get; set; } = new List<string>();
        public List<InsertionString> InsertionStrings { get; set; } = new List<InsertionString>();
        public bool SaveToDataBase { get; set; }
        public bool SaveToRepository { get; set; } = true;

        public object Clone()
        {
            var copy = (Filter)MemberwiseClone();
            copy.Level = new List<string>(Level);
            copy.EventID = new List<int>(EventID);
            copy.InsertionStrings = InsertionStrings.Select(i => new InsertionString { Index = i.Index, String = i.String }).ToList();
            return copy;
        }
    }

    public class CustomAlertTemplate
    {
        public const string DefaultBody = "%Type% event %EventID% from %Source% in the %Log% log of %Computer% at %Date%: %Description%";

        public string Subject { get; set; } = "%ManagedObject%: event %EventID% on %Computer%";
        public string Body { get; set; } = string.Empty;
    }

    /// <summary>The words an alert template may hold, each written %Word%.</summary>
    public enum CustomAlertTemplateAvalibleWords
    {
        Name, ManagedObject, Server, Computer, Log, Date, EventID, Source, Type, Category, User, Description
    }

    /// <summary>A rule of a task: what to collect (Configuration) or what to alert on.</summary>
    public partial class Rule : ICloneable
    {
        /// <summary>The classic Windows logs a rule on "all logs" covers.</summary>
        public static readonly string[] DefaultLogNames = { "Application", "Security", "System" };

        public string Name { get; set; } = string.Empty;
        public bool Enabled { get; set; } = true;
        public RuleType Type { get; set; }
        public List<Filter> IncludingFilters { get; set; } = new List<Filter>();
        public List<Filter> ExcludingFilters { get; set; } = new List<Filter>();
        public List<string> AdminEmails { get; set; } = new List<string>();
        public bool UseDefaultAdmin { get; set; }
        /// <summary>How many alerts go into one e-mail.</summary>
        public int AlertsPerMassage { get; set; } = 1;
        public CustomAlertTemplate CustomTemplate { get; set; } = new CustomAlertTemplate();

        public object Clone()
        {
            var copy = (Rule)MemberwiseClone();
            copy.IncludingFilters = IncludingFilters.Select(f => (Filter)f.Clone()).ToList();
            copy.ExcludingFilters = ExcludingFilters.Select(f => (Filter)f.Clone()).ToList();
            copy.AdminEmails = new List<string>(AdminEmails);
            copy.CustomTemplate = new CustomAlertTemplate { Subject = CustomTemplate.Subject, Body = CustomTemplate.Body };
            return copy;
        }
    }

    /// <summary>The mail settings of a task: the sender and the recipients of its reports.</summary>
    public partial class TaskSmtpSettings
    {
        public string From { get; set; } = string.Empty;
        public List<string> Emails { get; set; } = new List<string>();
    }

    /// <summary>A computer as a task names it (the XML form of a scope item).</summary>
    public class TaskSource
    {
        public string Name { get; set; } = string.Empty;
    }

    /// <summary>
    /// One collection task (a "managed object" of ELM): its computers, its rules, where it keeps its
    /// repository and whom it mails. Stored as Configuration\&lt;Profile&gt;\TaskInfo.xml.
    /// </summary>
    public partial class TaskInfo : ISMTPSettings, IDisposable
    {
        public const string TaskFileName = "TaskInfo.xml";
        public const string TaskAdditionalInfoFileName = "TaskAdditionalInfo.xml";

        public string Profile { get; set; } = string.Empty;
        public Guid MoGuid { get; set; }
        /// <summary>The long-term repository of collected logs; empty means the short-term storage.</summary>
        public string RepositoryPath { get; set; } = string.Empty;
        public bool UseAgents { get; set; }
        public bool UseLongArchiving { get; set; }
        public int LongArchivingPeriod { get; set; } = 12;
        [XmlIgnore] public TimeSpan DailyReportTime { get; set; } = TimeSpan.FromHours(3);
        [XmlElement("DailyReportTime")] public string DailyReportTimeText { get => DailyReportTime.ToString(); set => DailyReportTime = TimeSpan.Parse(value); }
        public List<TaskSource> Computers { get; set; } = new List<TaskSource>();
        public List<Rule> RuleCollection { get; set; } = new List<Rule>();
        public TaskSmtpSettings SmtpSettings { get; set; } = new TaskSmtpSettings();
        // Kept in SmtpSettings, where the ELM provider (089) writes them.
        public string SmtpServer { get => SmtpSettings.Server; set => SmtpSettings.Server = value; }
        public int SmtpPort { get => SmtpSettings.Port; set => SmtpSettings.Port = value; }
        public bool SmtpAuth { get => SmtpSettings.UseAuthentication; set => SmtpSettings.UseAuthentication = value; }
        public string SmtpUserName { get => SmtpSettings.Login; set => SmtpSettings.Login = value; }
        public string SmtpPass { get => SmtpSettings.Password; set => SmtpSettings.Password = value; }
        public bool SmtpUseSSL { get => SmtpSettings.UseSSL; set => SmtpSettings.UseSSL = value; }
        public bool UseSSLImplicit { get => SmtpSettings.UseSSLImplicit; set => SmtpSettings.UseSSLImplicit = value; }
        public string SmtpUserFrom { get => SmtpSettings.From; set => SmtpSettings.From = value; }

        [XmlIgnore]
        public string FullRepositoryPath =>
            AppendSeparator(string.IsNullOrEmpty(RepositoryPath) ? Path.Combine(ProductInfo.GetProductInfo().ShortTermPath, Profile) : RepositoryPath);

        /// <summary>The task's computers as sources for the collector.</summary>
        [XmlIgnore]
        public List<sessioninterfaces.ComputerCollectionTypes.DiscoverySharedObject> SharedObjectList
        {
            get => Computers.Select(c => new sessioninterfaces.ComputerCollectionTypes.DiscoverySharedObject(
                sessioninterfaces.ComputerCollectionTypes.PlatformCollection.DefaulCollection.First(),
                new sessioninterfaces.ComputerCollectionTypes.ComputerNameSource(c.Name))).ToList();
            // The ELM provider (089) hands the managed object's computers in.
            set => Computers = value.Select(d => new TaskSource { Name = d.Source.ToString() }).ToList();
        }

        public static string GetTaskFile(string name) => Path.Combine(ProductInfo.GetProductInfo().ConfigurationStorage, name, TaskFileName);

        /// <summary>Throws FileNotFoundException when no task of that name is configured.</summary>
        public static TaskInfo Load(string name, Configuration.ConfigServerCommonConfiguration storage)
        {
            var file = GetTaskFile(name);
            if (!File.Exists(file))
                throw new FileNotFoundException("The task '" + name + "' is not configured.", file);
            var task = XmlUtility.XmlStr2Obj<TaskInfo>(File.ReadAllText(file));
            task.Profile = name;
            return task;
        }

        public void Save()
        {
            var file = GetTaskFile(Profile);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            XmlUtility.WriteToFile(XmlUtility.Obj2XmlStr(this), file);
        }

        /// <summary>Whether the task's repository is the short-term storage itself.</summary>
        public static bool IsLongAndShortTermEquals(TaskInfo task, string shortTermPath) =>
            string.IsNullOrEmpty(task.RepositoryPath) ||
            string.Equals(Path.GetFullPath(task.RepositoryPath).TrimEnd(Path.DirectorySeparatorChar), Path.GetFullPath(shortTermPath).TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase);

        public override string ToString() =>
            string.Format("Task {0}: repository {1}, {2} computer(s), {3} rule(s), agents {4}", Profile, FullRepositoryPath, Computers.Count, RuleCollection.Count, UseAgents);

        public void Dispose() { }

        static string AppendSeparator(string path) => path.EndsWith(Path.DirectorySeparatorChar.ToString()) ? path : path + Path.DirectorySeparatorChar;
    }

    /// <summary>What the notifier remembers between runs: the last daily report and the archived files.</summary>
    public class StatesOfNotifier
    {
        public DateTime isToday3amNotificationCompl { get; set; }
        public List<string> last_arc_files { get; set; } = new List<string>();
        public DateTime LastJunkMerge { get; set; }
    }

    /// <summary>The notifier state as older versions wrote it.</summary>
    public class states_of_notifier
    {
        public DateTime is_today_3am_notification_compl { get; set; }
        public List<string> last_arc_files { get; set; } = new List<string>();
    }

    /// <summary>The last error reported for one log of one server.</summary>
    public class LastError
    {
        public string server { get; set; }
        public string logname { get; set; }
        public int err_code { get; set; }
        public string err_text { get; set; }
        public long date_notif { get; set; }
    }

    /// <summary>The state of one log of a computer in a session.</summary>
    public class LogStatusString
    {
        public string Name { get; set; } = string.Empty;
        public string ErrorText { get; set; } = string.Empty;
        public SessionStatus Status { get; set; }
    }

    public class Computer
    {
        public string Name { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public SessionStatus Status { get; set; }
        public List<LogStatusString> LogsList { get; set; } = new List<LogStatusString>();
    }

    /// <summary>One run of a task (or the daily summary of several), as the session list shows it.</summary>
    public class Session : IChangeReporterSession
    {
        public string Name { get; set; } = string.Empty;
        public DateTime DateTimeGenerated { get; set; }
        public SessionStatus Status { get; set; }
        public string ErrorText { get; set; } = string.Empty;
        public string ManagedObjectName { get; set; } = string.Empty;
        public string ManagedObjectType { get; set; } = "EventManager";
        [XmlIgnore] public eSessionProvider Provider => eSessionProvider.RUN_REPORT_PARAMETERS_EVENT_MANAGER;
        /// <summary>A hidden session is one scan's record, merged into the next daily summary.</summary>
        public bool IsHiddenSession { get; set; }
        public List<Computer> Computers { get; set; } = new List<Computer>();
        [XmlIgnore] public string FileName { get; set; }
        /// <summary>ELM keeps its computers in Computers; nothing more goes with the run.</summary>
        [XmlIgnore] public object ProviderInnerObject => null;
        /// <summary>ELM keeps no description of a run.</summary>
        [XmlIgnore] public string Description => null;

        /// <summary>Adds the state of one log of one server; a non-zero code is an error, 7700-7999 a warning.</summary>
        public void AddRecord(string eventFileName, string errorText, string server, string eventLog, int errorCode)
        {
            var computer = Computers.FirstOrDefault(c => c.Name == server);
            if (computer == null)
            {
                computer = new Computer { Name = server };
                Computers.Add(computer);
            }
            var status = errorCode == 0 ? SessionStatus.sipNormal : errorCode >= 7700 && errorCode < 8000 ? SessionStatus.sipWarning : SessionStatus.sipError;
            computer.LogsList.Add(new LogStatusString { Name = eventLog, ErrorText = errorText ?? string.Empty, Status = status });
        }
    }

    /// <summary>The sessions of one task, one XML file each in &lt;storage&gt;\&lt;task&gt;\Sessions.</summary>
    public partial class SessionProvider : IChangeReporterSessionProvider
    {
        string folder;

        public List<IChangeReporterSession> AllSessions { get; } = new List<IChangeReporterSession>();

        public List<IChangeReporterSession> Sessions => AllSessions;

        public void Initialize(string storageDataPath, string managedObjectName, eSessionProvider provider)
        {
            folder = Path.Combine(storageDataPath, managedObjectName, "Sessions");
            AllSessions.Clear();
            if (!Directory.Exists(folder)) return;
            foreach (var file in Directory.GetFiles(folder, "*.xml").OrderBy(f => f, StringComparer.Ordinal))
            {
                try
                {
                    var session = XmlUtility.XmlStr2Obj<Session>(File.ReadAllText(file));
                    session.FileName = file;
                    AllSessions.Add(session);
                }
                catch (Exception ex)
                {
                    Trace.TraceWarning("Session file {0} not read: {1}", file, ex.Message);
                }
            }
        }

        public void AddSession(Session session)
        {
            Directory.CreateDirectory(folder);
            session.FileName = Path.Combine(folder, session.DateTimeGenerated.ToUniversalTime().Ticks + "_" + Guid.NewGuid().ToString("N") + ".xml");
            XmlUtility.WriteToFile(XmlUtility.Obj2XmlStr(session), session.FileName);
            AllSessions.Add(session);
        }

        public void DeleteSession(string storageDataPath, string managedObjectName, IChangeReporterSession session)
        {
            var own = session as Session;
            if (own?.FileName != null && File.Exists(own.FileName))
                File.Delete(own.FileName);
            AllSessions.Remove(session);
        }
    }

    /// <summary>Account names for SIDs, through the machine (or the domain of hostName).</summary>
    public class ADChangeSecure
    {
        /// <summary>The account name of the SID; the SID itself when it cannot be resolved.</summary>
        public string GetNameBySID(string sid, string hostName)
        {
            try
            {
                return new System.Security.Principal.SecurityIdentifier(sid).Translate(typeof(System.Security.Principal.NTAccount)).Value;
            }
            catch (Exception)
            {
                return sid;
            }
        }
    }

    public class CommonWarningException : Exception
    {
        public CommonWarningException(string message) : base(message) { }
    }
}
