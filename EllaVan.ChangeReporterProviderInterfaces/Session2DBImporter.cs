// Part of EllaVan.ChangeReporterProviderInterfaces, missing from the tree and written from its callers and
// implementers (093, 027 ChangeReporterProvider and SessionImporterController): a provider whose sessions
// can be imported into the SQL Server reporting database; the console shows its importer page.
using System.Windows.Forms;

namespace EllaVan.ChangeReporterProviderInterfaces
{
    public interface IChangeReporterSession2DBImporter
    {
        /// <summary>Whether the provider's sessions go into the reporting database.</summary>
        bool GetDatabaseImportFeatureState(IChangeReporterProviderClientProxy clientProxy);
        void SetSessionImportState(IChangeReporterProviderClientProxy clientProxy, bool value);
        void SetSessionIncrementalUpdate(IChangeReporterProviderClientProxy clientProxy, bool value);
        /// <summary>The page that moves sessions into and out of the reporting database.</summary>
        UserControl GetSessionImporterControl(IChangeReporterProviderClientProxy clientProxy);
    }
}
