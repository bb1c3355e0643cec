// Part of SQLCRLib, missing from the tree and written from its callers (155 ChangeReporterProvider,
// QuickReportUserControl): the SQL Server change reporter's collection runs (sessions), kept as the
// change reporters' ones of ADCRLib under the SQL provider's folder, and the report comparing two
// snapshots of one server (HTML or XML), or, for runs that carry no snapshot, ADCRLib's report of
// the two runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using sessioninterfaces;
using SQLCRLib.ServerSessions.Version1;

namespace SQLCRLib
{
    public class one_session : ADCRLib.one_session
    {
        public one_session()
        {
            Provider = eSessionProvider.SQL;
        }
    }

    /// <summary>The SQL provider's runs of a managed object; the repository kind says where they are kept (LocalFile: the store folder).</summary>
    public class coll_sess : ADCRLib.coll_sess, IChangeReporterSessionProvider
    {
        private string storageDataPath;

        public new void Initialize(string storageDataPath, string managedObjectName, eSessionProvider repository)
        {
            this.storageDataPath = storageDataPath;
            base.Initialize(storageDataPath, managedObjectName, eSessionProvider.SQL);
        }

        /// <summary>Deletes the sessions read by Initialize that were generated before the cutoff.</summary>
        public void DeleteOldSessions(string managedObjectName, DateTime cutoff)
        {
            foreach (IChangeReporterSession session in new List<IChangeReporterSession>(Sessions))
            {
                if (session.DateTimeGenerated < cutoff)
                    DeleteSession(storageDataPath, managedObjectName, session);
            }
        }
    }

    /// <summary>Which objects the quick report lists: all of both snapshots, or only those that changed.</summary>
    public enum ReportContentType
    {
        ALL,
        ONLY
    }

    /// <summary>The options the quick report hands to the report runner.</summary>
    public class SessionReportRunnerInnerData
    {
        public SessionReportRunnerInnerData(ReportResultType reportResultType, ReportContentType reportContentType)
        {
            ReportResultType = reportResultType;
            ReportContentType = reportContentType;
        }

        public ReportResultType ReportResultType { get; }
        public ReportContentType ReportContentType { get; }
    }

    public class report_create : IChangeReporterSessionReportRunner
    {
        private readonly ADCRLib.report_create runsReport = new ADCRLib.report_create();
        private IChangeReporterSession previous;
        private IChangeReporterSession current;
        private string reportFilePath;
        private SessionReportRunnerInnerData options;
        private SessionReportRunnerStatus status;
        private string error;

        public SessionReportRunnerStatus Status
        {
            get { return options == null ? runsReport.Status : status; }
        }

        public string errorText
        {
            get { return options == null ? runsReport.errorText : error; }
        }

        public void Initialize(IChangeReporterSession previousSession, IChangeReporterSession session, string reportFilePath, DateTime from, DateTime to, object scope)
        {
            previous = previousSession;
            current = session;
            this.reportFilePath = reportFilePath;
            options = scope as SessionReportRunnerInnerData;
            status = SessionReportRunnerStatus.NotStarted;
            runsReport.Initialize(previousSession, session, reportFilePath, from, to, scope);
        }

        public void Run()
        {
            if (options == null)
            {
                runsReport.Run();
                return;
            }
            status = SessionReportRunnerStatus.Running;
            try
            {
                SqlSnapshot before = SqlSnapshot.Load(((CompList)previous.ProviderInnerObject).SelectDump);
                SqlSnapshot after = SqlSnapshot.Load(((CompList)current.ProviderInnerObject).SelectDump);
                List<string[]> rows = Compare(before, after, options.ReportContentType);
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(reportFilePath)));
                if (options.ReportResultType == ReportResultType.HTML)
                    WriteHtml(after.ServerName, before.DateTimeGenerated, after.DateTimeGenerated, rows);
                else
                    new XElement("SqlChangeReport", new XAttribute("Server", after.ServerName ?? string.Empty),
                        new XAttribute("From", before.DateTimeGenerated), new XAttribute("To", after.DateTimeGenerated),
                        rows.Select(r => new XElement("Object", new XAttribute("Type", r[0]), new XAttribute("Name", r[1]), new XAttribute("State", r[2]))))
                        .Save(reportFilePath);
                status = SessionReportRunnerStatus.Success;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                status = SessionReportRunnerStatus.Failed;
            }
        }

        public void Stop()
        {
            runsReport.Stop();
            if (status == SessionReportRunnerStatus.Running)
                status = SessionReportRunnerStatus.Failed;
        }

        /// <summary>Type, name and state (Added, Removed, Changed, Unchanged) of each object; ONLY leaves out the unchanged ones.</summary>
        public static List<string[]> Compare(SqlSnapshot before, SqlSnapshot after, ReportContentType content)
        {
            Dictionary<string, SqlObject> old = new Dictionary<string, SqlObject>();
            foreach (SqlObject o in before.Objects)
                old[o.Type + "\n" + o.Name] = o;
            List<string[]> rows = new List<string[]>();
            foreach (SqlObject o in after.Objects)
            {
                SqlObject was;
                string state = !old.TryGetValue(o.Type + "\n" + o.Name, out was) ? "Added" : was.Definition == o.Definition ? "Unchanged" : "Changed";
                old.Remove(o.Type + "\n" + o.Name);
                if (state != "Unchanged" || content == ReportContentType.ALL)
                    rows.Add(new[] { o.Type, o.Name, state });
            }
            foreach (SqlObject o in old.Values)
                rows.Add(new[] { o.Type, o.Name, "Removed" });
            return rows;
        }

        private void WriteHtml(string server, DateTime from, DateTime to, List<string[]> rows)
        {
            using (StreamWriter writer = new StreamWriter(reportFilePath))
            {
                writer.WriteLine("<html><body><h3>{0}: {1:u} - {2:u}</h3><table>", WebUtility.HtmlEncode(server), from, to);
                writer.WriteLine("<tr><th>Type</th><th>Name</th><th>State</th></tr>");
                foreach (string[] row in rows)
                    writer.WriteLine("<tr><td>{0}</td><td>{1}</td><td>{2}</td></tr>", WebUtility.HtmlEncode(row[0]), WebUtility.HtmlEncode(row[1]), row[2]);
                writer.WriteLine("</table></body></html>");
            }
        }
    }
}
