// Part of EllaVan.ProviderInteropController, missing from the tree and written from its callers (156
// ProviderLinkHandler, NodeReportFolder, ReportUserControl): what the SQL Report Viewer asks of the
// change-reporter providers and of their reporting database.
using System.Windows.Forms;
using EllaVan.ChangeReporterProviderInterfaces;

namespace EllaVan.ProviderInteropController
{
    public static class ProviderInteropController
    {
        /// <summary>
        /// Offers a provider link of a report to a provider; true when the provider opened it. The provider
        /// interfaces in the tree have no member for report links, so no provider takes one.
        /// </summary>
        public static bool ProviderReportLinkClicked(IChangeReporterProviderInterfaces provider, IChangeReporterProviderClientProxy clientProxy, string providerName, object managedObject, string reportPath, IWin32Window owner)
        {
            return false;
        }

        /// <summary>
        /// Whether the provider runs as a free version whose reporting limits explain a failure to load its
        /// reports (then no error is shown). The provider interfaces in the tree tell of no free version.
        /// </summary>
        public static bool HasFreeVersionConstraints(IChangeReporterProviderInterfaces providerInterfaces, string registryName, int providerPriority)
        {
            return false;
        }
    }

    public static class ProviderDatabaseController
    {
        /// <summary>The provider's reporting database exists on the server.</summary>
        public static bool DatabaseExists(string server, string database, bool isIntegratedSecurity, string user, string password)
        {
            return EllaVanLib.DB_Utils.DatabaseExists(server, database, isIntegratedSecurity, user, password);
        }
    }
}
