/*
 * Collects raw AD changes through a GpAdFullCollectionChangeProvider and turns them into Group
 * Policy changes through a GpChangeProvider. Collect and EndCollect follow the same path. They
 * differ only in which AD collector method runs and in the isEndCollect flag passed to
 * GetPolicyChanges. TimeOfSnapshot comes from the GP change provider and not from the AD
 * collector.
 */
using System;
using System.Collections.Generic;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Settings;
using Ellavan.ADA.DirSyncMatcher;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Common.Services.Threading;
namespace Ellavan.ADA.GroupPolicy.ChangeProviderEngine
{
    public class GpNativeChangeProvider : IGpContiniousProviderChangeCollector
    {
        private readonly GpAdFullCollectionChangeProvider _gpAdProviderChangeCollector;
        private readonly GpChangeProvider _gpChangeProvider;

        public GpNativeChangeProvider(CollectorSettings collectorSettings, GroupPolicySettings settings, AdCollectorSettings adCollectorSettings, Repository repository, NativeChangeProvider nativeChangeProvider, ILogger logger, DataCollectionType dataCollectionType, ICancellationTokenSource cancellationToken)
        {
            // Both inner providers share the settings, logger and cancellation token.
            // dataCollectionType goes only to GpChangeProvider, and the repository goes only to
            // the AD collector.
            _gpAdProviderChangeCollector = new GpAdFullCollectionChangeProvider(collectorSettings, settings, adCollectorSettings, repository, nativeChangeProvider, logger, cancellationToken);
            _gpChangeProvider = new GpChangeProvider(settings, logger, dataCollectionType, cancellationToken);
        }

        public DateTime TimeOfSnapshot
        {
            get { return _gpChangeProvider.TimeOfSnapshot; }
        }

        public IList<IChange> Collect()
        {
            IList<IChange> baseCollectionChangeElems = _gpAdProviderChangeCollector.Collect();
            GPChanges gpChanges = CalculatePolicyChanges(baseCollectionChangeElems, false);
            // GPChanges is returned directly as IList<IChange>, with no copying.
            return gpChanges;
        }

        public IList<IChange> EndCollect()
        {
            IList<IChange> baseCollectionChangeElems = _gpAdProviderChangeCollector.EndCollect();
            GPChanges gpChanges = CalculatePolicyChanges(baseCollectionChangeElems, true);
            return gpChanges;
        }

        private GPChanges CalculatePolicyChanges(IList<IChange> changes, bool isEndCollect)
        {
            return _gpChangeProvider.GetPolicyChanges(changes, isEndCollect);
        }
    }
}
