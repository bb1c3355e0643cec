// The provider's session page (ChangeReporterProvider.SessionControl), missing from the tree: the page the
// console shows for one collection run next to the run before it (sessioninterfaces.ISessionControl). Its
// plainest working form: the two runs, and a button that builds their report through the provider's report
// runner into the session's folder.
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using EllaVan.ChangeReporterConfigurator;
using EllaVan.ChangeReporterProviderInterfaces;
using sessioninterfaces;

namespace EllaVan.GPChangeReporterProvider
{
    public class SessionUserControl : UserControl, ISessionControl
    {
        private readonly Label title = new Label { Location = new Point(8, 8), AutoSize = true, Font = new Font(FontFamily.GenericSansSerif, 10, FontStyle.Bold) };
        private readonly Label details = new Label { Location = new Point(8, 36), Size = new Size(600, 60) };
        private readonly Button reportButton = new Button { Text = "View report", Location = new Point(8, 100), AutoSize = true };
        private readonly Label result = new Label { Location = new Point(8, 136), Size = new Size(600, 40) };

        public SessionUserControl()
        {
            Controls.AddRange(new Control[] { title, details, reportButton, result });
            reportButton.Click += delegate { RunReport(); };
        }

        public IChangeReporterSession PreviousSession { get; private set; }
        public IChangeReporterSession Session { get; private set; }
        public ProviderReference ProviderReference { get; private set; }

        public void Initialize(ProviderReference providerReference, IChangeReporterSession session, IChangeReporterSession prevSession)
        {
            ProviderReference = providerReference;
            Session = session;
            PreviousSession = prevSession;
            title.Text = string.Format("Session {0}", session.Name);
            details.Text = string.Format("{0}: {1:g}, {2} {3}", session.ManagedObjectType, session.DateTimeGenerated, session.Status, session.ErrorText)
                + Environment.NewLine + (prevSession == null ? "No previous session." : string.Format("Previous session {0}: {1:g}", prevSession.Name, prevSession.DateTimeGenerated));
            reportButton.Enabled = prevSession != null;
        }

        /// <summary>The report of the two runs, as the provider's report runner writes it (an HTML file).</summary>
        public string RunReport()
        {
            IChangeReporterSessionReportRunner runner = ProviderReference.ProviderInterfaces.Provider.InitializeSessionReportRunner(ProviderReference);
            string store = ((ChangeReporterConfigurator.ChangeReporterConfigurator)ProviderReference.ChangeReporterConfigurator).Configuration.Settings.RepositorySettings.StoreDataPath;
            string file = Path.Combine(ADCRLib.coll_sess.SessionFolder(store, Shared_Methods.ConvertEncodedManObjNameToNormal(ProviderReference.ManagedObjectName), eSessionProvider.GPO),
                string.Format("Report_{0:yyyyMMddHHmmss}.html", Session.DateTimeGenerated));
            runner.Initialize(PreviousSession, Session, file, DateTime.MinValue, DateTime.MinValue, new object());
            runner.Run();
            result.Text = runner.Status == SessionReportRunnerStatus.Success ? file : runner.errorText;
            return result.Text;
        }
    }
}
