/*
 * Routes a clicked report link to the change-reporter providers registered on a configurator.
 * TryHandleLink acts only when ReportMarkerChecker marks the report path. HandleProviderLink then
 * offers the link to each provider in turn through ProviderInteropController and stops at the
 * first one that accepts it. A nested context object carries the reference, window and path into
 * that per-provider callback.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using EllaVan.ChangeReporterConfigurator;
using EllaVan.ChangeReporterProviderInterfaces;
using EllaVan.ProviderInteropController;


internal static class ProviderLinkHandler {
    public static bool TryHandleLink(ProviderReference reference, IWin32Window owner, string reportPath) {
        // Unmarked paths return false without contacting any provider.
        if (ReportMarkerChecker.IsMarked(reportPath)) {
            return HandleLink(reference, owner, reportPath);
        }
        return false;
    }

    private static bool HandleLink(ProviderReference reference, IWin32Window owner, string reportPath) {
        return HandleProviderLink(reference, owner, reportPath);
    }

    public static bool HandleProviderLink(ProviderReference reference, IWin32Window owner, string reportPath) {
        EllaVan.ChangeReporterConfigurator.ChangeReporterConfigurator configurator;

        List<IChangeReporterProviderInterfaces> providers;

        ProviderLinkContext context = new ProviderLinkContext();
        context.provider = reference;
        context.owner = owner;
        context.reportPath = reportPath;
        configurator = context.provider.ChangeReporterConfigurator as EllaVan.ChangeReporterConfigurator.ChangeReporterConfigurator;
        // Copies the dictionary's values into a list so that List.Exists can walk them. The order
        // is whatever the dictionary enumeration yields.
        providers = new List<IChangeReporterProviderInterfaces>(configurator.ChangeReporterProviders.Values);
        // True once a provider reports it handled the link. For example, with three providers
        // where the second returns true, the third is never notified.
        return providers.Exists(context.MatchesProvider);
    }

    private static bool NotifyProvider(IChangeReporterProviderInterfaces provider, IChangeReporterProviderClientProxy proxy, string providerName, object managedObject, string reportPath, IWin32Window owner) {
        return EllaVan.ProviderInteropController.ProviderInteropController.ProviderReportLinkClicked(provider, proxy, providerName, managedObject, reportPath, owner);
    }

    private sealed class ProviderLinkContext {
        public ProviderReference provider;
        public IWin32Window owner;
        public string reportPath;

        public bool MatchesProvider(IChangeReporterProviderInterfaces candidate) {
            // Each provider receives the same name, managed object, path and owner window taken
            // from the reference.
            return ProviderLinkHandler.NotifyProvider(candidate, provider, provider.ProviderName, provider.ManagedObject, reportPath, owner);
        }
    }
}
