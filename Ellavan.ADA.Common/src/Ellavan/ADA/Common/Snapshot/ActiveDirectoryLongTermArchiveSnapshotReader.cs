/*
 * Reads Active Directory snapshot records from long-term archive storage. Each scope of a
 * container configuration gets its own LongTermStorageRepository, built from that scope and the
 * shared AuditArchive setting. Results are gathered into eager lists. The metadata variants pair
 * each snapshot with session metadata from the same scope whose start time equals the snapshot
 * time.
 */
using System.Collections.Generic;
using System.Linq;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;

namespace Ellavan.ADA.Common.Snapshot
{
    public class ActiveDirectoryLongTermArchiveSnapshotReader : ILongTermArchiveSnapshotReader
    {
        public IEnumerable<ISnapshotInformation> ReadSnapshots(System.Guid containerId)
        {
            // The configuration is loaded for the given container under the Active Directory
            // component id, then passed to the configuration overload.
            var commonContainerConfiguration = new CommonContainerConfigurationProvider(
                containerId,
                Product.GetComponentId(Product.ComponentName.ActiveDirectory))
                .GetConfiguration();
            return ReadSnapshots(commonContainerConfiguration);
        }

        public IEnumerable<ISnapshotInformation> ReadSnapshots(CommonContainerConfiguration configuration)
        {
            var result = new List<ISnapshotInformation>();
            // An empty ScopeCommonSettings gives an empty list. Otherwise snapshots follow the
            // order of the scopes and of each repository's results.
            foreach (var scope in configuration.ScopeCommonSettings)
            {
                var repository = Repository.LongTermStorageRepository.Create(scope, configuration.CommonSettings.AuditArchive);
                result.AddRange(repository.ActiveDirectory.GetActiveDirectorySnapshots().Cast<ISnapshotInformation>());
            }

            return result;
        }

        public IEnumerable<SnapshotMetadataInfo> ReadSnapshotsMetadata(CommonContainerConfiguration configuration)
        {
            var snapshotMetadataInfos = new List<SnapshotMetadataInfo>();

            foreach (var scope in configuration.ScopeCommonSettings)
            {
                var snapshotInfos = new List<ISnapshotInformation>();
                var sessionMetadata = new List<SessionMetadata>();
                var repository = Repository.LongTermStorageRepository.Create(scope, configuration.CommonSettings.AuditArchive);
                snapshotInfos.AddRange(repository.ActiveDirectory.GetActiveDirectorySnapshots().Cast<ISnapshotInformation>());
                sessionMetadata.AddRange(repository.ActiveDirectory.GetActiveDirectorySessionMetadata());

                foreach (var snapshotInfo in snapshotInfos)
                {
                    // A match needs SessionStart to equal TimeOfSnapshot exactly, and only
                    // metadata read from the same scope is checked. If several match, the first
                    // wins; if none does, the pair gets the default value.
                    snapshotMetadataInfos.Add(new SnapshotMetadataInfo(snapshotInfo, sessionMetadata.FirstOrDefault(metadata => metadata.SessionStart == snapshotInfo.TimeOfSnapshot)));
                }
            }

            return snapshotMetadataInfos;
        }
        public IEnumerable<SnapshotMetadataInfo> ReadSnapshotsMetadata(CommonContainerConfiguration configuration, ScopeCommonSettings commonSettings)
        {
            var snapshotInfos = new List<ISnapshotInformation>();
            var sessionMetadata = new List<SessionMetadata>();

            // Uses the same pairing as the overload above, but for the single scope passed in.
            // Only the AuditArchive setting is taken from configuration, and the code does not
            // check that the scope belongs to it.
            var repository = Repository.LongTermStorageRepository.Create(commonSettings, configuration.CommonSettings.AuditArchive);
            snapshotInfos.AddRange(repository.ActiveDirectory.GetActiveDirectorySnapshots().Cast<ISnapshotInformation>());
            sessionMetadata.AddRange(repository.ActiveDirectory.GetActiveDirectorySessionMetadata());

            var snapshotMetadataInfos = new List<SnapshotMetadataInfo>();
            foreach (var snapshotInfo in snapshotInfos)
            {
                snapshotMetadataInfos.Add(new SnapshotMetadataInfo(snapshotInfo, sessionMetadata.FirstOrDefault(metadata => metadata.SessionStart == snapshotInfo.TimeOfSnapshot)));
            }

            return snapshotMetadataInfos;
        }

        public IEnumerable<ISnapshotInformation> ReadSnapshots(CommonContainerConfiguration configuration, ScopeCommonSettings scope)
        {
            var result = new List<ISnapshotInformation>();            
            {
                // The inner braces only form a block. This reads one scope's snapshots and pairs
                // no metadata.
                var repository = Repository.LongTermStorageRepository.Create(scope, configuration.CommonSettings.AuditArchive);
                result.AddRange(repository.ActiveDirectory.GetActiveDirectorySnapshots().Cast<ISnapshotInformation>());
            }

            return result;
        }
    }
}
