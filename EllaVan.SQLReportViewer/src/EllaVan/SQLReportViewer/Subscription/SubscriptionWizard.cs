// Types of namespace EllaVan.SQLReportViewer.Subscription that the part declares but lost, written from
// their callers (RootSubscriptionUserControl and ReportUserControl start the wizard; StepOne–StepFour,
// Finish and SubscriptionWizardDataManager share its data): the subscription wizard, its data, and the
// contract of its data manager.
using System.Windows.Forms;
using EllaVan.ChangeReporterConfigurator;
using EllaVanLib.WizardFramework;

namespace EllaVan.SQLReportViewer.Subscription
{
    /// <summary>What the wizard's pages fill in: the subscription, for the provider it is made for.</summary>
    public class SubscriptionWizardData
    {
        public SubscriptionWizardData(ProviderReference providerReference, Subscription subscription)
        {
            ProviderReference = providerReference;
            Subscription = subscription;
        }

        public ProviderReference ProviderReference { get; private set; }

        public Subscription Subscription { get; private set; }
    }

    /// <summary>Shows what the wizard made (State) and stores it (Apply).</summary>
    public interface IWizardDataManager
    {
        string State { get; }

        void Apply();
    }

    /// <summary>
    /// The wizard that makes a report subscription: name and report (StepOne), recipients (StepTwo), the
    /// report's parameters and format (StepThree), the schedule (StepFour), then the summary that stores
    /// it (Finish). Started for a report, StepOne begins with that report chosen.
    /// </summary>
    public class SubscriptionWizard
    {
        private readonly ChangeReporterConfiguration configuration;
        private readonly SubscriptionWizardData data;

        public SubscriptionWizard(ChangeReporterConfiguration configuration, ProviderReference providerReference)
            : this(configuration, providerReference, null)
        {
        }

        public SubscriptionWizard(ChangeReporterConfiguration configuration, ProviderReference providerReference, Report report)
        {
            this.configuration = configuration;
            Subscription subscription = new Subscription();
            subscription.Id = System.Guid.NewGuid();
            subscription.Report = report;
            data = new SubscriptionWizardData(providerReference, subscription);
        }

        /// <summary>The wizard's window with its pages in order.</summary>
        public WizardSheet CreateSheet()
        {
            WizardSheet sheet = new WizardSheet();
            sheet.Text = LocalizedStrings.GetLocalizedText20();
            sheet.Pages.Add(new StepOne(sheet, data));
            sheet.Pages.Add(new StepTwo(sheet, data));
            ReportParametersManager parameters = new ReportParametersManager();
            parameters.HandlerList.Add(new ParameterDefaultSetter(data.ProviderReference.ManagedObjectDisplayName));
            sheet.Pages.Add(new StepThree(sheet, data, parameters));
            sheet.Pages.Add(new StepFour(sheet, data));
            sheet.Pages.Add(new Finish(sheet, data));
            return sheet;
        }

        /// <summary>Shows the wizard over owner until it is finished or closed.</summary>
        public DialogResult Start(IWin32Window owner)
        {
            using (WizardSheet sheet = CreateSheet())
            {
                sheet.Start();
                return sheet.ShowDialog(owner);
            }
        }
    }
}
