/*
 * Exposes the host's configured data paths (temp, audit archive, email temp, health, provider
 * store cache and SIT folders), the SIT collect status file name, the audit archive and repository
 * settings, and the bulk activity record count.
 */
using Ellavan.Spa.Common.Core.Configurations.Interfaces;

namespace Ellavan.Spa.Common.Core.Configurations
{
    public interface ICommonConfiguration
    {
        string DataPath { get; }
        string TempDataPath { get; }
        string AuditArchiveDataPath { get; }
        string EmailTempDataPath { get; }
        string HealthDataPath { get; }
        string ProviderStoreCacheDataPath { get; }
        string SitDataPath { get; }
        string SitCollectStatusFilename { get; }

        AuditArchiveConfiguration GetAuditArchiveConfiguration();
        RepositoryConfiguration RepositoryConfiguration { get; }
        int GetBulkActivityRecordCount();
    }
}
