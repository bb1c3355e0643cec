/*
 * Collects group policy changes in two stages. An AD-side analyzer provider gathers changes, and a
 * group policy provider turns that result into policy changes. Both providers are built once in
 * the constructor from the same settings, logger and cancellation source, and both are reused on
 * every Collect.
 */
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Settings;
using Ellavan.ADA.DirSyncMatcher;
using Ellavan.ADA.GroupPolicy.ChangeProviderEngine;
using Ellavan.ADA.Workflow;
using Ellavan.Auditing.Services;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Common.Services.Threading;
using System.Collections.Generic;

namespace Ellavan.ADA.GroupPolicy
{
	public class GpRealTimeAnalyzerChangeProvider : IProviderChangeCollector
	{
		private readonly IProviderChangeCollector m_AdProvider;
        private readonly GpChangeProvider m_GpProvider;
		private readonly DataCollectionType m_DataCollectionType;
		private DataCollectionType DataCollectionType
		{
			get
			{
				return m_DataCollectionType;
			}
		}
        public GpRealTimeAnalyzerChangeProvider(
			CollectorSettings collectorSettings,
            GroupPolicySettings settings,
            AdCollectorSettings adCollectorSettings,
            Repository repository,
            NativeChangeProvider nativeChangeProvider,
            ILogger logger,
            DataCollectionType dataCollectionType,
			ICancellationTokenSource cancellationToken,
			IPocketWriter<ADChangeElem> pocketWriter,
			IPocketWriter<ADChangeElem> backwardPocketWriter
            )
		{
			m_AdProvider = new GpAdChangeAnalyzerChangeProvider(collectorSettings, settings, adCollectorSettings, repository, logger, pocketWriter, backwardPocketWriter, nativeChangeProvider, cancellationToken);
            m_GpProvider = new GpChangeProvider(settings, logger, dataCollectionType, cancellationToken);
			m_DataCollectionType = dataCollectionType;
        }

		public IList<IChange> Collect()
		{
			// The AD provider's Collect runs first, and its result goes straight to
			// GetPolicyChanges with the flag set to true.
			return m_GpProvider.GetPolicyChanges(m_AdProvider.Collect(), true);
		}
	}
}
