/*
 * Loads collector settings for a managed object from the first place that has them. It tries the
 * settings file in the object's repository folder first, then the module-level file in the
 * short-term archive root. If neither loads, it builds defaults of 100 events per file with
 * validation enabled and writes them to the module-level location. Every returned object carries
 * the caller's GUID, because that value is never read from the file.
 */
using System.Diagnostics;

namespace Ellavan.O365.ExchangeAuditServices.AdminAuditLog
{
    public class AdminAuditLogCollectorSettingsManager
    {
        public static AdminAuditLogCollectorSettings GetSettings(System.Guid moGuid, string stArchivePath)
        {
            AdminAuditLogCollectorSettings result = null;
            AdminAuditLogRepositoryPathManager aggregatedPathManager = new AdminAuditLogRepositoryPathManager(moGuid, stArchivePath);
            string aclPath = aggregatedPathManager.GetRepositoryPath();
            // This store is rooted at the per-object repository path, so settings found there take
            // precedence over the module-level file.
            AdminAuditSettingsStore aCLReader = new AdminAuditSettingsStore(aclPath);
            if (aCLReader.TryLoadSettings(out result))
            {
                Trace.TraceInformation("AdminAuditLogCollectorSettingsManager.GetSettings() - AACL CollectorSettings file " + aclPath);
                // The GUID is excluded from XML, so it must be restored here after loading.
                result.ManagedObjectGuid = moGuid;
                return result;
            }
            string modulePath = aggregatedPathManager.GetModulePath();
            AdminAuditSettingsStore moduleReader = new AdminAuditSettingsStore(modulePath);
            if (moduleReader.TryLoadSettings(out result))
            {
                Trace.TraceInformation("AdminAuditLogCollectorSettingsManager.GetSettings() - Module CollectorSettings file " + modulePath);
                result.ManagedObjectGuid = moGuid;
                return result;
            }
            Trace.TraceInformation("AdminAuditLogCollectorSettingsManager.GetSettings() - initializing default CollectorSettings");
            result = new AdminAuditLogCollectorSettings()
            {
                ManagedObjectGuid = moGuid,
                EventCountPerAdevtFile = 100,
                DisableValidation = false
};
            // Defaults are saved at the module path and not in the repository folder, so a later
            // call finds them in the second step unless a repository-level file has appeared.
            moduleReader.SaveSettings(result);
            return result;
        }
    }
}
