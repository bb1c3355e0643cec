/*
 * Supplies the executor for a backward Group Policy analysis of one scope item. CreateExecutor
 * reads the AD collector settings for the scope from the short-term archive. When those settings
 * ask for a single process, it returns null. Otherwise it builds a full-analysis executor that
 * logs to memory and to a silenced event logger.
 */
using System;
using Ellavan.ADA.Common;
using Ellavan.ADA.DirSyncMatcher;
using Ellavan.ADA.GroupPolicy.Configuration;
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Common.Settings;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Common.Services.Threading;
using System.Security.Policy;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

namespace Ellavan.ADA.GroupPolicy.Workflow
{
	/// <summary>
	/// Workflow builder for assessment archive based backward AD analizer
	/// </summary>
	public class GpBackwardAnalyzerScopeItemExecutionManager : GpCommonScopeItemExecutionManager
	{
        public GpBackwardAnalyzerScopeItemExecutionManager(Guid containerId, Guid scopeId, string errorFileName)
            : base(containerId, scopeId, errorFileName, null)
        {
        }

		protected override Ellavan.Common.Services.Threading.SynchronizedExecutor CreateExecutor()
        {
			AdCollectorSettings adCollectorSettings = new AdCollectorSettingsManager(Configuration.CommonSettings.AuditArchive.ShortTermArchivePath, Configuration.ScopeSettings.Name).GetSettings();

			if (adCollectorSettings.RunInSingleProcess)
			{
				return null;
			}
			
		    ILogger memoryLogger = new MemoryLogger();

			ILogger composite = new CompositeLoger(new ILogger[] { memoryLogger, new Auditing.Services.EllavanLogging.SilencedLogger(EventLogger) });

			ICancellationTokenSource tokenSource = new Ellavan.Common.Services.Threading.CancellationTokenSource();

			// errorFileName becomes the executor's workflow status path. The status and retention
			// work items are therefore added only when it is neither null nor empty.
			return new GpBackwardAnalyzerSynchronizedExecutor(Configuration, adCollectorSettings, composite, DataCollectionType.FullAnalysis, tokenSource, errorFileName);
		}
	}

}
