// The provider's console view, wizard page, session page and DML rules dialog (ChangeReporterProvider
// ViewType, WizardPages, SessionControl; SQLUserControl's Rules button), missing from the tree. Their
// plainest working forms: the wizard page sets the provider on or off and its report recipients, the
// session page shows one collection run next to the run before it and builds their report through the
// provider's report runner, the rules dialog edits the DML row limit and the audited tables.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.ManagementConsole;
using EllaVan.ChangeReporterConfigurator;
using EllaVan.ChangeReporterProviderInterfaces;
using EllaVanLib.WizardFramework;
using SQLCRLib.ServerSessions.Version1;
using sessioninterfaces;

namespace EllaVan.SQLChangeReporterProvider
{
    /// <summary>The view of the console page; the scope node's Tag holds its client proxy.</summary>
    public class ProviderFormView : FormView
    {
        private IChangeReporterProviderClientProxy clientProxy;

        protected override void OnInitialize(AsyncStatus status)
        {
            base.OnInitialize(status);
            clientProxy = (IChangeReporterProviderClientProxy)ScopeNode.Tag;
        }

        /// <summary>The configuration is read again on every show.</summary>
        protected override void OnShow()
        {
            ((SQLUserControl)Control).LoadConfig();
        }

        public IChangeReporterProviderClientProxy ClientProxy
        {
            get { return clientProxy; }
        }
    }

    /// <summary>The wizard page of a new managed object: the provider on or off and its report recipients, saved to the client proxy on Next.</summary>
    public class ProviderWizardPage : WizardPage
    {
        private readonly IChangeReporterProviderClientProxy clientProxy;
        private readonly SQLConfigurator configurator = new SQLConfigurator();
        private readonly CheckBox enabled = new CheckBox { Text = "Enable reporting on SQL changes", Location = new Point(8, 8), AutoSize = true };
        private readonly MailRecipientsUserControl recipients = new MailRecipientsUserControl { Location = new Point(8, 40), Size = new Size(491, 201) };

        public ProviderWizardPage(WizardSheet wizard, IChangeReporterProviderClientProxy clientProxy) : base(wizard)
        {
            this.clientProxy = clientProxy;
            Headline = clientProxy.ProviderDisplayName;
            Controls.AddRange(new Control[] { enabled, recipients });
            configurator.Load(clientProxy.ProviderConfiguration);
            enabled.Checked = configurator.Configuration.EnableProvider;
            recipients.InitializeMailRecipientsProvider(configurator.Configuration, Resources.SQLCRProviderName);
        }

        public override bool OnNext()
        {
            configurator.Configuration.EnableProvider = enabled.Checked;
            clientProxy.ProviderConfiguration = configurator.Save();
            return base.OnNext();
        }
    }

    /// <summary>The page of one collection run (sessioninterfaces.ISessionControl).</summary>
    public class SessionUserControl : UserControl, ISessionControl
    {
        private readonly Label title = new Label { Location = new Point(8, 8), AutoSize = true, Font = new Font(FontFamily.GenericSansSerif, 10, FontStyle.Bold) };
        private readonly Label details = new Label { Location = new Point(8, 36), Size = new Size(600, 60) };
        private readonly Button reportButton = new Button { Text = "Report", Location = new Point(8, 100), AutoSize = true };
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
            title.Text = session.Name;
            details.Text = string.Format("{0:g} {1} {2}", session.DateTimeGenerated, session.Status, session.ErrorText)
                + Environment.NewLine + (prevSession == null ? string.Empty : string.Format("{0}: {1:g}", prevSession.Name, prevSession.DateTimeGenerated));
            reportButton.Enabled = prevSession != null;
        }

        /// <summary>The report of the two runs, as the provider's report runner writes it (an HTML file in the session folder).</summary>
        public string RunReport()
        {
            IChangeReporterSessionReportRunner runner = ProviderReference.ProviderInterfaces.Provider.InitializeSessionReportRunner(ProviderReference);
            string store = ((ChangeReporterConfigurator.ChangeReporterConfigurator)ProviderReference.ChangeReporterConfigurator).Configuration.Settings.RepositorySettings.StoreDataPath;
            string file = Path.Combine(ADCRLib.coll_sess.SessionFolder(store, Shared_Methods.ConvertEncodedManObjNameToNormal(ProviderReference.ManagedObjectName), eSessionProvider.SQL),
                string.Format("Report_{0:yyyyMMddHHmmss}.html", Session.DateTimeGenerated));
            runner.Initialize(PreviousSession, Session, file, DateTime.MinValue, DateTime.MinValue, new object());
            runner.Run();
            result.Text = runner.Status == SessionReportRunnerStatus.Success ? file : runner.errorText;
            return result.Text;
        }
    }

    /// <summary>Opens the DML rules dialog of the console page.</summary>
    public class MailRecipientsHelper
    {
        /// <summary>Edits the row limit and the rules in place when OK is pressed; one rule a line, "database.table" ("*" for all).</summary>
        public DialogResult ShowNotificationsForm(DMLConfig config)
        {
            using (Form form = new Form { Text = "DML rules", Width = 420, Height = 320, FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent })
            {
                ComboBox maxRows = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(8, 8), Width = 120 };
                maxRows.Items.AddRange(Enum.GetNames(typeof(DMLAuditMaximumRows)));
                maxRows.SelectedItem = config.MaxRows.ToString();
                TextBox rules = new TextBox { Multiline = true, ScrollBars = ScrollBars.Vertical, Location = new Point(8, 40), Size = new Size(390, 200) };
                rules.Lines = config.Rules.Select(r => r.Database + "." + r.Table).ToArray();
                Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(240, 250) };
                Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(322, 250) };
                form.Controls.AddRange(new Control[] { maxRows, rules, ok, cancel });
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                DialogResult result = form.ShowDialog();
                if (result == DialogResult.OK)
                {
                    config.MaxRows = (DMLAuditMaximumRows)Enum.Parse(typeof(DMLAuditMaximumRows), (string)maxRows.SelectedItem);
                    config.Rules = ParseRules(rules.Lines, config.Rules);
                }
                return result;
            }
        }

        /// <summary>The rules the lines name; a rule already there keeps its statements.</summary>
        public static List<DMLRule> ParseRules(IEnumerable<string> lines, List<DMLRule> existing)
        {
            List<DMLRule> parsed = new List<DMLRule>();
            foreach (string line in lines.Select(l => l.Trim()).Where(l => l.Length > 0))
            {
                int dot = line.IndexOf('.');
                string database = dot < 0 ? line : line.Substring(0, dot);
                string table = dot < 0 ? "*" : line.Substring(dot + 1);
                parsed.Add(existing.FirstOrDefault(r => r.Database == database && r.Table == table) ?? new DMLRule { Database = database, Table = table });
            }
            return parsed;
        }
    }
}
