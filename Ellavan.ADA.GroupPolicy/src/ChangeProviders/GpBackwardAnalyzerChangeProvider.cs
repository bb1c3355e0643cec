/*
 * Collects Group Policy changes in two stages. An inner AD backward analyzer first gathers the raw
 * directory changes, and the GP change provider then turns them into policy changes. The data
 * collection type decides how the second stage runs.
 */
using System.Collections.Generic;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.ChangeProcessors;
using Ellavan.ADA.Common.EventAnalysis;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Settings;
using Ellavan.ADA.DirSyncMatcher;
using Ellavan.ADA.GroupPolicy.ChangeProviderEngine;
using Ellavan.ADA.Workflow;
using Ellavan.Common.Services.Threading;

namespace Ellavan.ADA.GroupPolicy.ChangeProviders
{
    /// <summary>
    /// Group policy change provider with only backward search
    /// </summary>
    internal class GpBackwardAnalyzerChangeProvider : IProviderChangeCollector
    {
        /// <summary>
        /// Typed as the collector interface, but always a GpAdBackwardAnalyzerChangeProvider built
        /// from the same settings, repository and logger as the GP provider.
        /// </summary>
        private readonly IProviderChangeCollector gpAdBackwardAnalyzerChangeProvider;

        private readonly GpChangeProvider gpChangeProvider;
        private readonly DataCollectionType dataCollectionType;

        public GpBackwardAnalyzerChangeProvider(CollectorSettings collectorSettings, GroupPolicySettings groupPolicySettings, AdCollectorSettings adCollectorSettings, Repository repository, ILogger logger, NativeBackwardChangeProvider nativeBackwardChangeProvider, DataCollectionType dataCollectionType, ICancellationTokenSource cancellationTokenSource)
        {
            this.gpAdBackwardAnalyzerChangeProvider = new GpAdBackwardAnalyzerChangeProvider(collectorSettings, groupPolicySettings, adCollectorSettings, repository, logger, nativeBackwardChangeProvider);
            this.gpChangeProvider = new GpChangeProvider(groupPolicySettings, logger, dataCollectionType, cancellationTokenSource);
            this.dataCollectionType = dataCollectionType;
        }

        public IList<IChange> Collect()
        {
            // The AD stage always runs first, because its output is the input to GetPolicyChanges.
            var adChanges = this.gpAdBackwardAnalyzerChangeProvider.Collect();
            var isRealTime = GetDataCollectionType() == DataCollectionType.Standalone;
            var isState = GetDataCollectionType() == DataCollectionType.Snapshot;
            // The flag is true only when the collection type is neither Standalone nor Snapshot;
            // for example, Standalone gives false.
            var gpChanges = this.gpChangeProvider.GetPolicyChanges(adChanges, !isRealTime && !isState); 
            return gpChanges;
        }

        private DataCollectionType GetDataCollectionType()
        {
            return dataCollectionType;
        }
    }
}
