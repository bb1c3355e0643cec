// The provider's console view and pages (ChangeReporterProvider.ViewType, FormType, SessionControl),
// missing from the tree. Their plainest working forms: the console page shows and edits the
// configuration (on/off, report recipients), the session page shows one collection run next to the run
// before it and builds their report through the provider's report runner.
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Microsoft.ManagementConsole;
using EllaVan.ChangeReporterConfigurator;
using EllaVan.ChangeReporterProviderInterfaces;
using ADCRLib.Providers;
using sessioninterfaces;

namespace EllaVan.VMI3ChangeReporterProvider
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
            ((VMI3CRUserControl)Control).LoadConfig();
        }

        public IChangeReporterProviderClientProxy ClientProxy
        {
            get { return clientProxy; }
        }
    }

    /// <summary>The console page: the provider on or off and its report recipients; each change is saved to the client proxy.
    /// Without a licence it is read-only and shows the licence notice instead of the configuration.</summary>
    public class VMI3CRUserControl : UserControl, IFormViewControl
    {
        private readonly VMICRConfigurator configurator = new VMICRConfigurator();
        private readonly CheckBox enabled = new CheckBox { Text = "EnableProvider", Location = new Point(8, 8), AutoSize = true };
        private readonly Label server = new Label { Location = new Point(8, 36), AutoSize = true };
        private readonly MailRecipientsUserControl recipients = new MailRecipientsUserControl { Location = new Point(8, 64), Size = new Size(491, 201) };
        private readonly LinkLabel licenseLinkLabel = new LinkLabel { Location = new Point(8, 36), AutoSize = true, Visible = false };
        private ProviderFormView formView;
        private bool loading;

        public VMI3CRUserControl()
        {
            Controls.AddRange(new Control[] { enabled, server, recipients, licenseLinkLabel });
            enabled.CheckedChanged += delegate
            {
                if (loading)
                    return;
                configurator.Configuration.EnableProvider = enabled.Checked;
                SaveConfig();
            };
            recipients.MailRecipientsChangedEvent += SaveConfig;
        }

        void IFormViewControl.Initialize(FormView view)
        {
            formView = (ProviderFormView)view;
            LoadConfig();
        }

        public void LoadConfig()
        {
            if (formView == null || formView.ClientProxy == null)
                return;
            loading = true;
            if (!LicenseHelperNMC.IsThisProviderLicensed(eSessionProvider.VMI3))
                ShowLicenseWarning();
            else
            {
                configurator.Load(formView.ClientProxy.ProviderConfiguration);
                enabled.Checked = configurator.Configuration.EnableProvider;
                server.Text = configurator.Configuration.VM_URL + " " + configurator.Configuration.VM_UserName;
                recipients.InitializeMailRecipientsProvider(configurator.Configuration);
            }
            loading = false;
        }

        /// <summary>The configuration's controls hidden, the enable box off and disabled, the licence notice in their place.</summary>
        private void ShowLicenseWarning()
        {
            server.Hide();
            recipients.Hide();
            enabled.Checked = false;
            enabled.Enabled = false;
            bool isTrial = false;
            LinkLabel linkLabel = Shared_Methods.GetLinkLabel(LicenseHelperNMC.IsThisProviderLicensed(eSessionProvider.VMI3, ref isTrial), eSessionProvider.VMI3);
            licenseLinkLabel.Text = linkLabel.Text;
            licenseLinkLabel.Links.Clear();
            foreach (LinkLabel.Link link in linkLabel.Links)
                licenseLinkLabel.Links.Add(link);
            licenseLinkLabel.Show();
        }

        private void SaveConfig()
        {
            formView.ClientProxy.ProviderConfiguration = configurator.Save();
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
            string file = Path.Combine(ADCRLib.coll_sess.SessionFolder(store, Shared_Methods.ConvertEncodedManObjNameToNormal(ProviderReference.ManagedObjectName), eSessionProvider.VMI3),
                string.Format("Report_{0:yyyyMMddHHmmss}.html", Session.DateTimeGenerated));
            runner.Initialize(PreviousSession, Session, file, DateTime.MinValue, DateTime.MinValue, new object());
            runner.Run();
            result.Text = runner.Status == SessionReportRunnerStatus.Success ? file : runner.errorText;
            return result.Text;
        }
    }
}
