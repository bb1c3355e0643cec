/*
 * Collects Group Policy Active Directory snapshots from long-term archive storage. Given a
 * container id, it loads that container's configuration for the Group Policy tracker. It then
 * opens a LongTermStorageRepository for each scope, or for one given scope, using the shared
 * audit-archive settings. All results are gathered eagerly into a list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.Common.Services.Impersonation;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

namespace Ellavan.ADA.Common.Snapshot
{
    public class GroupPolicyLongTermArchiveSnapshotReader : ILongTermArchiveSnapshotReader
    {
        #region ILongTermArchiveSnapshotReader Members

        public IEnumerable<ISnapshotInformation> ReadSnapshots(Guid containerId)
        {
            // The tracker Guid is built from TrackerName.GroupPolicy, which ties the configuration
            // lookup to Group Policy settings.
            CommonContainerConfigurationProvider provider = new CommonContainerConfigurationProvider(containerId, new Guid(TrackerName.GroupPolicy));
            var configuration = provider.GetConfiguration();

            return ReadSnapshots(configuration);
        }

        public IEnumerable<ISnapshotInformation> ReadSnapshots(CommonContainerConfiguration configuration)
        {
            List<ISnapshotInformation> list = new List<ISnapshotInformation>();
            // Every configured scope gets its own repository, and their snapshots are appended in
            // scope order. No scopes yields an empty list.
            foreach (var commonScope in configuration.ScopeCommonSettings)
            {
                var ltaReader = LongTermStorageRepository.Create(commonScope,configuration.CommonSettings.AuditArchive);
                {
                    // Cast<ISnapshotInformation> throws InvalidCastException if any element does
                    // not implement that interface.
                    list.AddRange(ltaReader.GroupPolicy.GetActiveDirectorySnapshots().Cast<ISnapshotInformation>());
                }    
            }
            return list;
        }
        #endregion

        /// <summary>
        /// This overload does the same as the one above, but for a single caller-chosen scope.
        /// </summary>
        public IEnumerable<ISnapshotInformation> ReadSnapshots(CommonContainerConfiguration configuration,ScopeCommonSettings scope)
        {
            List<ISnapshotInformation> list = new List<ISnapshotInformation>();
            var ltaReader = LongTermStorageRepository.Create(scope, configuration.CommonSettings.AuditArchive);
            list.AddRange(ltaReader.GroupPolicy.GetActiveDirectorySnapshots().Cast<ISnapshotInformation>()); 
            return list;
        }
    }

    /// <summary>
    /// Carries a single DataCollectionType setting.
    /// </summary>
    public class GroupPolicySnapshotCollectInfoContainer
    {
        public DataCollectionType CollectionType { get; set; }
    }

}
