/*
 * Wraps a GpNativeChangeProvider built from the same constructor arguments and forwards Collect,
 * EndCollect and TimeOfSnapshot to it without changing their results. Callers therefore get
 * exactly the native provider's behaviour through this type.
 */
using System;
using System.Collections.Generic;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Settings;
using Ellavan.ADA.DirSyncMatcher;
using Ellavan.ADA.Workflow;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Common.Services.Threading;

namespace Ellavan.ADA.GroupPolicy.ChangeProviderEngine
{
    public class GpFullCollectionChangeProvider : IGpContiniousProviderChangeCollector
    {
        /// <summary>
        /// Declared as the interface, but it always holds the GpNativeChangeProvider built in the
        /// constructor.
        /// </summary>
        private readonly IGpContiniousProviderChangeCollector _continiousProviderChangeCollectorImplementation;

        public GpFullCollectionChangeProvider(CollectorSettings collectorSettings, GroupPolicySettings settings,
                                              AdCollectorSettings adCollectorSettings, Repository repository,
                                              NativeChangeProvider nativeChangeProvider, ILogger logger,
                                              DataCollectionType dataCollectionType,
                                              ICancellationTokenSource cancellationToken
            )
        {
            // All eight arguments pass through unchanged and in the same order; this class keeps
            // no state of its own.
            _continiousProviderChangeCollectorImplementation = new GpNativeChangeProvider(collectorSettings, settings,
                                                                                          adCollectorSettings,
                                                                                          repository,
                                                                                          nativeChangeProvider,
                                                                                          logger,
                                                                                          dataCollectionType,
                                                                                          cancellationToken);
        }

        public IList<IChange> Collect()
        {
            // The cast selects the Collect declared on IProviderChangeCollector. If the wrapped
            // object did not implement that interface, the cast would throw InvalidCastException.
            return ((IProviderChangeCollector) _continiousProviderChangeCollectorImplementation).Collect();
        }

        public IList<IChange> EndCollect()
        {
            // The same applies to EndCollect, selected through IContiniousProviderChangeCollector.
            return ((IContiniousProviderChangeCollector) _continiousProviderChangeCollectorImplementation).EndCollect();
        }

        /// <summary>
        /// The snapshot time is whatever the wrapped provider reports.
        /// </summary>
        public DateTime TimeOfSnapshot
        {
            get { return _continiousProviderChangeCollectorImplementation.TimeOfSnapshot; }
        }
    }
}
