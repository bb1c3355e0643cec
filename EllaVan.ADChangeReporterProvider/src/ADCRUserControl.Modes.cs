// The page's modes (ProviderFormView.OnShow calls them after LoadConfig), missing from the tree: the mode
// the page is shown in, and the recipients' list, which only a console that can send mail (its SMTP
// server set) lets the administrator edit.
using EllaVan.ChangeReporterConfigurator;

namespace EllaVan.ADChangeReporterProvider
{
    public partial class ADCRUserControl
    {
        public enum Mode
        {
            /// <summary>The page as the configuration loaded it.</summary>
            Default
        }

        public Mode CurrentMode { get; private set; }

        public void SetMode(Mode mode)
        {
            CurrentMode = mode;
        }

        public void SetMailSenderMode()
        {
            ChangeReporterConfigurator.ChangeReporterConfigurator console = (ChangeReporterConfigurator.ChangeReporterConfigurator)myView.ClientProxy.ChangeReporterConfigurator;
            if (string.IsNullOrEmpty(console.Configuration.Settings.SMTPSettings.ServerName))
                mailRecipientsUserControl1.Enabled = false;
        }
    }
}
