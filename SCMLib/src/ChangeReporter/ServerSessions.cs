// Part of SCMLib as the Windows Server change-reporter provider (139) knows it, missing from the tree and
// written from 139's calls (its session page): what a run collected on one server (a server session, an
// XML dump file in the server's folder <repository>\<managed object>\<edition>\<server>), and the HTML
// report made from it. Plainest working forms.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Xml.Serialization;
using SCMLib.ServerSessions.Version0;
using SCMLib.TaskInfo.Version2;

namespace SCMLib.ServerSessions.Version0
{
    /// <summary>A setting of a server as the run read it.</summary>
    public class ServerSetting
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlText]
        public string Value { get; set; }
    }

    /// <summary>What one run collected on one server; Closed once the run finished writing it.</summary>
    [XmlRoot("ServerSession")]
    public class ServerSession
    {
        public string ServerName { get; set; }
        public DateTime DateTimeGenerated { get; set; }
        public bool Closed { get; set; }
        public List<ServerSetting> Settings { get; set; } = new List<ServerSetting>();
    }

    public static class ServerSessionLoader
    {
        public static ServerSession LoadFromFile(string path)
        {
            using (StreamReader reader = new StreamReader(path))
                return (ServerSession)new XmlSerializer(typeof(ServerSession)).Deserialize(reader);
        }

        public static void SaveToFile(ServerSession session, string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            using (StreamWriter writer = new StreamWriter(path))
                new XmlSerializer(typeof(ServerSession)).Serialize(writer, session);
        }
    }
}

namespace SCMLib.ServerSessions
{
    public static class ServerSessionHelper
    {
        public static string GetServerSessionDir(string reposPath, string managedObjectName, string computerName, EditionType edition)
        {
            return Path.Combine(Path.Combine(Path.Combine(reposPath ?? string.Empty, managedObjectName), edition.ToString()), computerName ?? string.Empty);
        }
    }

    /// <summary>The server sessions kept under a repository.</summary>
    public class ServerSessionKeeper
    {
        private readonly EditionType edition;

        public ServerSessionKeeper(string reposPath, EditionType edition)
        {
            ReposPath = reposPath;
            this.edition = edition;
        }

        public string ReposPath { get; }

        /// <summary>The server's sessions of the managed object, oldest first; a file that holds none is skipped.</summary>
        public List<ServerSession> Get(string managedObjectName, string computerName)
        {
            List<ServerSession> sessions = new List<ServerSession>();
            string folder = ServerSessionHelper.GetServerSessionDir(ReposPath, managedObjectName, computerName, edition);
            if (!Directory.Exists(folder))
                return sessions;
            foreach (string file in Directory.GetFiles(folder, "*.xml"))
            {
                try
                {
                    sessions.Add(ServerSessionLoader.LoadFromFile(file));
                }
                catch (InvalidOperationException ex)
                {
                    Tracer.TraceFormatInfo("Cannot read the server session {0}: {1}", file, ex.Message);
                }
            }
            sessions.Sort((x, y) => x.DateTimeGenerated.CompareTo(y.DateTimeGenerated));
            return sessions;
        }

        /// <summary>Drops the sessions a run has not finished writing.</summary>
        public static void FilterClosed(List<ServerSession> sessions)
        {
            sessions.RemoveAll(s => !s.Closed);
        }
    }

    /// <summary>How far a long job is: percent done and the step it is at.</summary>
    public interface IProgressCounter
    {
        int Percent { get; }
        string Step { get; }
    }

    /// <summary>Writes the HTML report of a server's sessions: each session's time and settings.</summary>
    public class ReportHelper : IProgressCounter
    {
        private readonly CTaskInfo taskInfo;

        public ReportHelper(string computerName, string serverSessionPath, CTaskInfo taskInfo)
        {
            this.taskInfo = taskInfo;
            Step = string.Empty;
        }

        public int Percent { get; private set; }
        public string Step { get; private set; }
        /// <summary>Whether the system's own settings are left out; the sessions here hold none apart.</summary>
        public bool FilterSystem { get; set; } = true;
        /// <summary>Whether the product's own progress window shows (not here: the caller shows Percent and Step).</summary>
        public bool ShowEllaVanProgressBar { get; set; }

        public void GenerateReport(string computerName, List<ServerSession> sessions, string outputPath)
        {
            Percent = 0;
            Step = "Writing the report";
            using (StreamWriter writer = new StreamWriter(outputPath))
            {
                writer.WriteLine("<html><body><h1>{0}</h1>", WebUtility.HtmlEncode(computerName));
                if (taskInfo != null)
                    writer.WriteLine("<p>{0}</p>", WebUtility.HtmlEncode(taskInfo.profileName));
                for (int i = 0; i < sessions.Count; i++)
                {
                    writer.WriteLine("<h2>{0:u}</h2><table>", sessions[i].DateTimeGenerated);
                    foreach (ServerSetting setting in sessions[i].Settings)
                        writer.WriteLine("<tr><td>{0}</td><td>{1}</td></tr>", WebUtility.HtmlEncode(setting.Name), WebUtility.HtmlEncode(setting.Value));
                    writer.WriteLine("</table>");
                    Percent = (i + 1) * 100 / sessions.Count;
                }
                writer.WriteLine("</body></html>");
            }
            Percent = 100;
            Step = "The report is ready";
        }
    }
}
