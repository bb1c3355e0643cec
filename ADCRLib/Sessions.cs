// Part of ADCRLib, missing from the tree and written from its callers (090 ChangeReporterProvider,
// SessionUserControl): a change reporter's collection runs (sessions) and the report that compares
// two of them. A session is an XML file <store>\<managed object>\<provider>\Sessions\*.xml; the
// report is an HTML page that lists both runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Xml.Serialization;
using sessioninterfaces;

namespace ADCRLib
{
    public class one_session : IChangeReporterSession
    {
        public string Name { get; set; }
        public DateTime DateTimeGenerated { get; set; }
        public SessionStatus Status { get; set; }
        public string ErrorText { get; set; }
        public string ManagedObjectType { get; set; }
        public eSessionProvider Provider { get; set; }

        [XmlIgnore]
        public string FilePath { get; set; }

        [XmlIgnore]
        public object ProviderInnerObject { get; set; }

        public string Description { get; set; }
    }

    public class coll_sess : IChangeReporterSessionProvider
    {
        public List<IChangeReporterSession> Sessions { get; } = new List<IChangeReporterSession>();

        public static string SessionFolder(string storageDataPath, string managedObjectName, eSessionProvider provider)
        {
            return Path.Combine(Path.Combine(Path.Combine(storageDataPath ?? string.Empty, managedObjectName), provider.ToString()), "Sessions");
        }

        /// <summary>Reads the sessions of the managed object, oldest first; a file that holds no session is skipped.</summary>
        public void Initialize(string storageDataPath, string managedObjectName, eSessionProvider provider)
        {
            Sessions.Clear();
            string folder = SessionFolder(storageDataPath, managedObjectName, provider);
            if (!Directory.Exists(folder))
                return;
            List<one_session> read = new List<one_session>();
            XmlSerializer serializer = new XmlSerializer(typeof(one_session));
            foreach (string file in Directory.GetFiles(folder, "*.xml"))
            {
                try
                {
                    using (StreamReader reader = new StreamReader(file))
                    {
                        one_session session = (one_session)serializer.Deserialize(reader);
                        session.FilePath = file;
                        read.Add(session);
                    }
                }
                catch (InvalidOperationException)
                {
                }
            }
            read.Sort((x, y) => x.DateTimeGenerated.CompareTo(y.DateTimeGenerated));
            Sessions.AddRange(read);
        }

        public void DeleteSession(string storageDataPath, string managedObjectName, IChangeReporterSession session)
        {
            one_session stored = session as one_session;
            if (stored != null && stored.FilePath != null && File.Exists(stored.FilePath))
                File.Delete(stored.FilePath);
            Sessions.Remove(session);
        }
    }

    public class report_create : IChangeReporterSessionReportRunner
    {
        private IChangeReporterSession previous;
        private IChangeReporterSession current;
        private string reportFilePath;

        public SessionReportRunnerStatus Status { get; private set; }
        public string errorText { get; private set; }

        public void Initialize(IChangeReporterSession previousSession, IChangeReporterSession session, string reportFilePath, DateTime from, DateTime to, object scope)
        {
            previous = previousSession;
            current = session;
            this.reportFilePath = reportFilePath;
            Status = SessionReportRunnerStatus.NotStarted;
        }

        public void Run()
        {
            Status = SessionReportRunnerStatus.Running;
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(reportFilePath)));
                using (StreamWriter writer = new StreamWriter(reportFilePath))
                {
                    writer.WriteLine("<html><body><table>");
                    writer.WriteLine("<tr><th>Run</th><th>Time</th><th>Status</th><th>Errors</th></tr>");
                    foreach (IChangeReporterSession s in new[] { previous, current })
                        writer.WriteLine("<tr><td>{0}</td><td>{1:u}</td><td>{2}</td><td>{3}</td></tr>", WebUtility.HtmlEncode(s.Name), s.DateTimeGenerated, s.Status, WebUtility.HtmlEncode(s.ErrorText));
                    writer.WriteLine("</table></body></html>");
                }
                Status = SessionReportRunnerStatus.Success;
            }
            catch (Exception ex)
            {
                errorText = ex.Message;
                Status = SessionReportRunnerStatus.Failed;
            }
        }

        public void Stop()
        {
            if (Status == SessionReportRunnerStatus.Running)
                Status = SessionReportRunnerStatus.Failed;
        }
    }

    /// <summary>
    /// The quick report page of a provider that has none of its own (090); the providers with a quick
    /// report (027, 092, 137, 155) hold their own QuickReportUserControl. It is empty.
    /// </summary>
    public class QuickReportUserControl : System.Windows.Forms.UserControl
    {
    }
}
