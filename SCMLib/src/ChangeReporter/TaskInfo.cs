// Part of SCMLib as the Windows Server change-reporter provider (139) knows it, an earlier form than the
// rest of this project, missing from the tree and written from 139's calls: the settings of one
// collection task (CTaskInfo, version 2), the file its engine reads, kept as XML in the edition's task
// folder (Funcs.GetXmlPath) under the managed object's name; the changes a task reports (Configuration,
// its Audit flags) and the older bit mask of them (version 1); the servers of the task.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using sessioninterfaces.ComputerCollectionTypes;

namespace SCMLib.TaskInfo.Version1
{
    /// <summary>The changes a task reported, as the older versions kept them: one bit each (139 SCConfiguration reads it).</summary>
    [Flags]
    public enum Mon_Info
    {
        None = 0,
        Information = 0x1,
        AccessDeniedOnly = 0x2,
        Service = 0x4,
        ExclusiveFileReads = 0x8,
        AccountEnabled = 0x10,
        AccountDisabled = 0x20,
        LogonsAndAccounts = 0x40,
        SecChanged = 0x100,
        Errors = 0x200,
        Warnings = 0x400,
        Default = 0x800
    }
}

namespace SCMLib.TaskInfo.Version2
{
    /// <summary>One kind of change a task reports.</summary>
    [Flags]
    public enum ReportFlags
    {
        Errors = 0x1,
        Warnings = 0x2,
        Information = 0x4,
        AccountEnabled = 0x8,
        AccountDisabled = 0x10,
        SecChanged = 0x20,
        ExclusiveFileReads = 0x40,
        AccessDeniedOnly = 0x80,
        ForEveryLogon = 0x100,
        AccountLogon = 0x200,
        AccountGroup = 0x400,
        AccountUser = 0x800,
        AccountComputer = 0x1000,
        AccountOther = 0x2000,
        Service = 0x4000,
        Default = 0x8000
    }

    /// <summary>The set of ReportFlags a task reports; each flag can be read and set by itself.</summary>
    public struct AuditType
    {
        /// <summary>The flags as one number (the form the task file keeps).</summary>
        [XmlText]
        public int Value { get; set; }

        public bool this[ReportFlags flag]
        {
            get { return (Value & (int)flag) == (int)flag; }
            set { Value = value ? Value | (int)flag : Value & ~(int)flag; }
        }

        public static explicit operator AuditType(ReportFlags flags)
        {
            return new AuditType { Value = (int)flags };
        }

        public static AuditType operator |(AuditType a, AuditType b)
        {
            return new AuditType { Value = a.Value | b.Value };
        }
    }

    /// <summary>What a task reports on its servers.</summary>
    public class Configuration
    {
        /// <summary>Every kind of change, the defaults of a new task.</summary>
        public const ReportFlags AllFlags = (ReportFlags)0xFFFF;

        public Configuration()
        {
        }

        /// <summary>A new task's configuration: it reports every kind of change.</summary>
        public Configuration(EditionType edition)
        {
            Audit = (AuditType)AllFlags;
        }

        /// <summary>A field, so that one flag of it can be set in place.</summary>
        public AuditType Audit;

        public bool IsSomethingEnabled()
        {
            return Audit.Value != 0;
        }
    }

    /// <summary>A server of a task.</summary>
    [XmlInclude(typeof(WindowsEntry))]
    public abstract class BaseEntry
    {
        public string Name { get; set; }
    }

    /// <summary>A Windows server, made from a computer of the managed object (a computer-collection entry).</summary>
    public class WindowsEntry : BaseEntry
    {
        public WindowsEntry()
        {
        }

        /// <summary>A computer without a name can't be a server of the task: ArgumentException.</summary>
        public WindowsEntry(DiscoverySharedObject computer)
        {
            string name = computer.Source == null ? null : computer.Source.ToString();
            if (string.IsNullOrWhiteSpace(name))
                throw new ArgumentException("The computer has no name.", "computer");
            Name = name.Trim();
        }
    }

    /// <summary>The settings of one collection task: its mail, archive, servers and what it reports.</summary>
    [XmlRoot("CTaskInfo")]
    public class CTaskInfo
    {
        /// <summary>The managed object the task runs for; its file is named after it.</summary>
        public string profileName;

        public string SmtpServer;
        public int SmtpPort = 25;
        public string SmtpUserFrom;
        public bool SmtpAuth;
        public string SmtpUserName;
        /// <summary>Kept encrypted in the file (sessioninterfaces.EllaVanEncription).</summary>
        [XmlIgnore]
        public string SmtpPass;
        public bool SmtpUseSSL;
        public bool UseSSLImplicit;

        public bool bSaveHistory;
        public int iMonthsToSave;
        public string strLocalSavePath;
        public bool bSaveToDB;

        /// <summary>The addresses the reports go to.</summary>
        public List<string> lstAdminAddrs = new List<string>();
        public bool bUseAgents;
        public bool ConfigureAuditOnServers;
        public bool bTaskScheduled;
        public Configuration Configuration = new Configuration(Globals.Edition);
        public List<BaseEntry> EntryList = new List<BaseEntry>();

        [XmlElement("SmtpPass")]
        public string SmtpPassEncrypted
        {
            get { return string.IsNullOrEmpty(SmtpPass) ? SmtpPass : sessioninterfaces.EllaVanEncription.Encrypt(SmtpPass); }
            set { SmtpPass = string.IsNullOrEmpty(value) ? value : sessioninterfaces.EllaVanEncription.Decrypt(value); }
        }
    }

    /// <summary>The engine's command-line switches.</summary>
    public static class CmdLineParser
    {
        /// <summary>Names the managed object whose task file the engine reads.</summary>
        public const string OPTION_PROFILE = "-profile";
    }
}

namespace SCMLib.TaskInfo
{
    using SCMLib.TaskInfo.Version2;

    /// <summary>Reads and writes the task files: &lt;Funcs.GetXmlPath(edition)&gt;\&lt;managed object&gt;.xml.</summary>
    public static class TaskInfoLoader
    {
        public static string GetTaskFilePath(string profileName)
        {
            return Path.Combine(Funcs.GetXmlPath(Globals.Edition), profileName + ".xml");
        }

        /// <summary>The managed object's task, or null when it has no file or the file holds no task.</summary>
        public static CTaskInfo Load(string profileName)
        {
            string path = GetTaskFilePath(profileName);
            if (!File.Exists(path))
                return null;
            try
            {
                using (StreamReader reader = new StreamReader(path))
                    return (CTaskInfo)new XmlSerializer(typeof(CTaskInfo)).Deserialize(reader);
            }
            catch (InvalidOperationException ex)
            {
                Tracer.TraceFormatInfo("Cannot read the task file {0}: {1}", path, ex.Message);
                return null;
            }
        }

        /// <summary>Writes the task made from the managed object's configuration (its folder is made where missing).</summary>
        public static void SaveFromManagedObject(CTaskInfo taskInfo, string profileName)
        {
            string path = GetTaskFilePath(profileName);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (StreamWriter writer = new StreamWriter(path))
                new XmlSerializer(typeof(CTaskInfo)).Serialize(writer, taskInfo);
        }
    }
}
