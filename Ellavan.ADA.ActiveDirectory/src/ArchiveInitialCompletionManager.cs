/*
 * Decides whether a scope's initial data collection has finished by reading state from the audit
 * archive. If `RenvatiaUpgrader` reports that an upgrade is required, only the collector settings
 * under the legacy path are checked. Otherwise both a last collected AD snapshot and a recorded
 * full collection time must exist. Marking a scope as completed is not supported.
 */
using System;

using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Resources;
using Ellavan.ADA.Common.Settings;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.ADA.Workflow.Common;
using Ellavan.ADA.Workflow.Upgrade;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Auditing.Workflow.InitialCompletionServices;

/// <summary>
/// Focuses on determining that the scope is initialized properly
/// </summary>
internal sealed class ArchiveInitialCompletionManager : InitialCompletionManager
{
	private readonly CommonSettings _settings;

	public ArchiveInitialCompletionManager( CommonSettings settings )
	{
		_settings = settings;
	}

	#region InitialCompletionManager

	public override bool IsInitialCompeleted( ScopeCommonSettings scopeSettings )
	{
		// The archive settings come from the common settings given to the constructor, not from
		// the scope.
		return IsInitialCompletedForConveyor( _settings.AuditArchive, scopeSettings );
	}

	#endregion

	private bool IsScopeInitialized( ScopeCommonSettings scopeSettings )
	{
		CollectorSettings settings = new CollectorSettingsManager(
			RepositoryFactory.CreateStaRepository( _settings.AuditArchive, scopeSettings.Name, scopeSettings.Id ).RealTimeDirectory
		).LoadCollectorSettings();

		SnapshotInformation adSnapshotInformation =
			SnapshotRepositoryHelper.GetLastCollectedAdSnapshot( scopeSettings, _settings.AuditArchive );

		// Both conditions must hold. A snapshot that exists while `LastFullDataCollectionTime`
		// still equals `DateTime.MinValue` yields false, as does a set time with no snapshot.
		return ( adSnapshotInformation != null && settings.LastFullDataCollectionTime > DateTime.MinValue );
	}

	public override void SetInitialCompleted( ScopeCommonSettings scopeSettings )
	{
		// Every call throws, so callers can only query completion through this manager.
		throw new NotSupportedException();
	}

	private bool IsInitialCompletedForConveyor(
		AuditArchiveSettings auditArchiveSettings,
		ScopeCommonSettings scopeSettings )
	{
		// The upgrade check chooses which settings file is consulted; the snapshot test applies
		// only on the non-upgrade path.
		return RenvatiaUpgrader.UpgradeRequired( auditArchiveSettings, scopeSettings )
			? IsUpgradeCompletedScopeInitialized( auditArchiveSettings, scopeSettings )
			: IsScopeInitialized( scopeSettings );
	}

	private static bool IsUpgradeCompletedScopeInitialized(
		AuditArchiveSettings auditArchiveSettings,
		ScopeCommonSettings scopeSettings )
	{
		CollectorSettings legacySettings = new CollectorSettingsManager(
			System.IO.Path.Combine(
				RepositoryHelper.ConstructLegacyPath( auditArchiveSettings, scopeSettings.Name ),
				UntranslatableRes.RealTimeDirectoryName
			)
		).LoadCollectorSettings();

		// No value lies below `DateTime.MinValue`, so this `!=` test matches the `>` test used in
		// `IsScopeInitialized`.
		return ( legacySettings.LastFullDataCollectionTime != DateTime.MinValue );
	}
}
