/*
 * Specializes the backward-analyzer DirSync change provider for Active Directory by supplying its
 * changes processor and event-entry handler factory. Every constructor argument is passed straight
 * to the base class.
 */
using Ellavan.ADA.ActiveDirectory.ChangeProviders;
using Ellavan.ADA.Common.ChangeProcessors;
using Ellavan.ADA.DirSyncMatcher;
using Ellavan.ADA.DirSyncMatcher.ChangeProcessors;

internal sealed class BackwardAnalyzerChangeProvider : AdBackwardAnalyzerDirSyncChangeProvider
{
	public BackwardAnalyzerChangeProvider(Ellavan.ADA.Common.Settings.CollectorSettings collectorSettings, Ellavan.ADA.Common.ActiveDirectoryCommonSettings settings, AdCollectorSettings adCollectorSettings,
		Ellavan.ADA.Common.Repository.Repository repository, Ellavan.Auditing.Services.EllavanLogging.ILogger logger, NativeBackwardChangeProvider nativeChangeProvider)
		: base(collectorSettings, settings, adCollectorSettings, repository, logger, nativeChangeProvider)
	{
	}

	protected override IChangesProcessor GetChangesProcessor()
	{
		// The processor is created from the factory for this scope's name on each call.
		return ChangesProcessorFactory.CreateActiveDirectoryChangesProcessor(
			this.settings.ScopeSettings.Name
		);
	}

	protected override IEventEntryHandlerFactory GetEventEntryHandlerFactory()
	{
		// Builds the handler factory from the scope settings, repository and AD collector settings
		// held by the base class.
		return new AdEventEntryHandlerFactory( settings.ScopeSettings, repository, adCollectorSettings );
	}
}
