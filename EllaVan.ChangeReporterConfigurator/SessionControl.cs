// Part of sessioninterfaces' contract, written from its callers, the change-reporter providers' session
// pages (090 SessionUserControl): the page that shows one collection run next to the one before it. It
// stands in this assembly, not in sessioninterfaces, because it takes the console's ProviderReference,
// and EllaVan.ChangeReporterConfigurator already builds on sessioninterfaces.
using EllaVan.ChangeReporterConfigurator;

namespace sessioninterfaces
{
    public interface ISessionControl
    {
        void Initialize(ProviderReference providerReference, IChangeReporterSession session, IChangeReporterSession prevSession);
        IChangeReporterSession PreviousSession { get; }
        IChangeReporterSession Session { get; }
        ProviderReference ProviderReference { get; }
    }
}
