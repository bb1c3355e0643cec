// Part of SQLCRLib, missing from the tree and written from its callers (155 SQLConfigurator,
// SQLUserControl, AdvancedDialog, QuickReportUserControl, ChangeReporterProvider): a server's runs as
// its snapshots record them, and the provider's DML auditing and report settings that are kept in its
// configuration (SQLConfiguration's DMLConfig and AdvancedConfig elements). Plainest working forms.
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using SQLCRLib.ServerSessions.Version1;

namespace SQLCRLib.ServerSessions
{
    /// <summary>The servers' runs kept under a repository (the store folder), one a snapshot.</summary>
    public class ServerSessionKeeper
    {
        private readonly EditionType edition;

        public ServerSessionKeeper(string repositoryPath, EditionType edition)
        {
            RepositoryPath = repositoryPath;
            this.edition = edition;
        }

        public string RepositoryPath { get; }

        /// <summary>The server's runs for the managed object, oldest first.</summary>
        public List<ServerSession> Get(string managedObjectName, string serverName)
        {
            List<ServerSession> sessions = new List<ServerSession>();
            if (edition != EditionType.Standard)
                return sessions;
            foreach (DateTime time in SqlSnapshotFunction.GetAvailableSnapshotsByMO(RepositoryPath, managedObjectName, serverName))
                sessions.Add(new ServerSession { ServerName = serverName, StartTime = time });
            return sessions;
        }
    }
}

namespace SQLCRLib.ServerSessions.Version1
{
    /// <summary>One run on one server; StartTime is UTC.</summary>
    public class ServerSession
    {
        public string ServerName { get; set; }
        public DateTime StartTime { get; set; }
    }

    /// <summary>The report format: an HTML page (optionally attached to the mail), an archived CSV file, or XML.</summary>
    public enum ReportResultType
    {
        HTML,
        CVSArchived,
        XML
    }

    /// <summary>How the provider's reports are made and mailed.</summary>
    public class AdvancedConfig
    {
        public ReportResultType ReportResultType { get; set; } = ReportResultType.HTML;
        public bool IsArchiveAttach { get; set; }
    }

    /// <summary>The most rows of data changes a report lists for one statement.</summary>
    public enum DMLAuditMaximumRows
    {
        _10,
        _1000,
        _10000,
        _all
    }

    /// <summary>A table (or, with "*", all tables or databases) whose data changes are audited, and which statements.</summary>
    public class DMLRule
    {
        [XmlAttribute]
        public string Database { get; set; } = "*";

        [XmlAttribute]
        public string Table { get; set; } = "*";

        [XmlAttribute]
        public bool Insert { get; set; } = true;

        [XmlAttribute]
        public bool Update { get; set; } = true;

        [XmlAttribute]
        public bool Delete { get; set; } = true;

        /// <summary>As the provider's summary lists it: "Database.Table: INSERT, UPDATE, DELETE".</summary>
        public override string ToString()
        {
            List<string> statements = new List<string>();
            if (Insert) statements.Add("INSERT");
            if (Update) statements.Add("UPDATE");
            if (Delete) statements.Add("DELETE");
            return string.Format("{0}.{1}: {2}", Database, Table, string.Join(", ", statements));
        }
    }

    /// <summary>Data-change (DML) auditing: on or off, the row limit and the rules.</summary>
    public class DMLConfig
    {
        public bool Enabled { get; set; }
        public DMLAuditMaximumRows MaxRows { get; set; } = DMLAuditMaximumRows._1000;

        [XmlArray("Rules"), XmlArrayItem("Rule")]
        public List<DMLRule> Rules { get; set; } = new List<DMLRule>();

        /// <summary>The rules of a configuration that has none yet: every statement on every table.</summary>
        public static List<DMLRule> GetDefaultRules()
        {
            return new List<DMLRule> { new DMLRule() };
        }
    }
}
