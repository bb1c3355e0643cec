/*
 * Bundles the inputs for building a Teams report for one item: the item key, snapshot names, the
 * local-sessions provider, the report folder root name, the zero-session snapshot synchronizer and
 * an object classifier. All values are fixed at construction and exposed read-only.
 */
using Ellavan.O365.Spa.Sit.DataClassification;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit.Catalog.ContainerSessions;
using Ellavan.Spa.Common.Sit.Task.Container;
using System.Collections.Generic;

namespace Ellavan.O365.Spa.Sit.Container.CreateTeamsReport
{
    class Arguments : Ellavan.Spa.Common.Sit.Task.TaskArguments
    {
        private readonly HostItemKey _item;
        private readonly IEnumerable<string> _snapshots;
        private readonly IProvider<IContainerSessionsExtended> _providerLocalSessions;
        private readonly ZeroSessionSnapshotsSynchronizer _snapshotSynchronizer;
        private readonly string _folderName;
        private readonly ISitObjectClassifier _sitObjectClassifier;

        public Arguments(HostItemKey item, IEnumerable<string> snapshots, IProvider<IContainerSessionsExtended> providerLocalSessions, string folderName,
            ZeroSessionSnapshotsSynchronizer snapshotSynchronizer, ISitObjectClassifier sitObjectClassifier)
        {
            // Item, sessions provider, folder name and synchronizer go through IfNullElseReturn
            // with their parameter names, while snapshots and classifier are stored exactly as
            // given, so either of those can hold null.
            _item = item.IfNullElseReturn(nameof(item));
            _snapshots = snapshots;
            _providerLocalSessions = providerLocalSessions.IfNullElseReturn(nameof(providerLocalSessions));
            _folderName = folderName.IfNullElseReturn(nameof(folderName));
            _snapshotSynchronizer = snapshotSynchronizer.IfNullElseReturn(nameof(snapshotSynchronizer));
            _sitObjectClassifier = sitObjectClassifier;
        }

        public HostItemKey Item
        {
            get { return _item; }
        }

        public IEnumerable<string> Snapshots
        {
            get { return _snapshots; }
        }

        public IProvider<IContainerSessionsExtended> LocalSessionsProvider
        {
            get { return _providerLocalSessions; }
        }

        public ZeroSessionSnapshotsSynchronizer SnapshotSynchronizer
        {
            get { return _snapshotSynchronizer; }
        }

        /// <summary>
        /// The report task still checks this for null before deriving report paths and records the
        /// item as failed if it is null.
        /// </summary>
        public string FolderName
        {
            get { return _folderName; }
        }

        /// <summary>
        /// Handed unchanged to ReportFactory by the report task; no null check is applied at
        /// construction.
        /// </summary>
        public ISitObjectClassifier SitObjectClassifier
        {
            get
            {
                return _sitObjectClassifier;
            }
        }
    }
}
