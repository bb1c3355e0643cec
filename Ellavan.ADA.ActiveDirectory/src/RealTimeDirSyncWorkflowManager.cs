/*
 * Adapts the DirSync workflow manager to real-time AD collection by supplying an AD native-changes
 * processor bound to a snapshot, and a fixed LDAP filter taken from the resource strings.
 */
using Ellavan.ADA.Common.ChangesProcessors;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.ADA.DirSyncMatcher.Workflow;

internal sealed class RealTimeDirSyncWorkflowManager : DirSyncWorkflowManager
{
	public RealTimeDirSyncWorkflowManager(Ellavan.ADA.Common.ActiveDirectoryCommonSettings settings, Ellavan.ADA.DirSyncMatcher.AuditSystemDirSyncCollectSettings auditSystemDirSyncCollectSettings,
		Ellavan.Auditing.Services.EllavanLogging.ILogger logger, string errorFileName = null)
		: base(settings, auditSystemDirSyncCollectSettings, logger, errorFileName)
	{
	}

	protected override INativeChangeProcessor GetNativeChangeProcessor( IObjectPropertiesStorage snapshot )
	{
		var scope = settings.ScopeSettings.Name;

		// A new processor is built for each snapshot passed in, using the scope name and the base
		// class repository.
		return new ActiveDirectoryRealTimeNativeChangesProcessor( scope, repository, snapshot );
	}

	protected override string GetLdapFilter()
	{
		// The filter comes from a resource string, so it cannot be changed through the constructor
		// arguments.
		return ResourceStrings.GetString( 536768314 );
	}
}
