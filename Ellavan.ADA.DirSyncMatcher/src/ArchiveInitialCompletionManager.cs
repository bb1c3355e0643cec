/*
 * Decides whether initial data collection for a scope has finished by reading collector settings
 * from the audit archive. IsInitialCompeleted delegates to CheckInitialCompleted, which picks one
 * of two LegacyInitialCompleted overloads: the legacy directory layout while an upgrade is still
 * required, the current repository layout otherwise. The current-layout check also requires a
 * collected AD snapshot, while the legacy-layout check looks only at the last full collection
 * time. Completion cannot be marked from outside.
 */
using System;

using Ellavan.Auditing.Workflow;
using Ellavan.Auditing.Workflow.InitialCompletionServices;
using Ellavan.ADA.Common.Settings;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.ADA.Common.Resources;
using Ellavan.ADA.Workflow.Common;
using Ellavan.ADA.Workflow.Upgrade;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

using System.IO;

internal sealed class ArchiveInitialCompletionManager : InitialCompletionManager
{
	private readonly CommonSettings commonSettings;

	public ArchiveInitialCompletionManager(CommonSettings commonSettings)
	{
		this.commonSettings = commonSettings;
	}

	public override bool IsInitialCompeleted(ScopeCommonSettings scopeCommonSettings)
	{
		return CheckInitialCompleted(commonSettings.AuditArchive, scopeCommonSettings);
	}

	/// <summary>
	/// Completion is derived from archive contents, so it cannot be set from outside and this
	/// always throws (as in 006's copy of this class).
	/// </summary>
	public override void SetInitialCompleted(ScopeCommonSettings scopeCommonSettings)
	{
		throw new NotSupportedException();
	}

	private bool LegacyInitialCompleted(ScopeCommonSettings scopeCommonSettings)
	{
		var collectorSettingsManager =
			new CollectorSettingsManager(RepositoryFactory.CreateStaRepository(commonSettings.AuditArchive, scopeCommonSettings.Name, scopeCommonSettings.Id).RealTimeDirectory);

		var collectorSettings = collectorSettingsManager.LoadCollectorSettings();

		SnapshotInformation snapshotInformation = SnapshotRepositoryHelper.GetLastCollectedAdSnapshot(scopeCommonSettings, commonSettings.AuditArchive);

		// Both conditions must hold: a full collection time later than DateTime.MinValue, which is
		// treated as unset, and a non-null last collected snapshot.
		if (collectorSettings.LastFullDataCollectionTime > DateTime.MinValue && snapshotInformation != null)
			return true;

		return false;
	}

	private bool CheckInitialCompleted(AuditArchiveSettings auditArchive, ScopeCommonSettings scopeCommonSettings)
	{
		// While an upgrade is pending, settings are read from the legacy path built from the scope
		// name instead of the repository's real-time directory.
		if (RenvatiaUpgrader.UpgradeRequired(auditArchive, scopeCommonSettings))
			return LegacyInitialCompleted(scopeCommonSettings, auditArchive);

		return LegacyInitialCompleted(scopeCommonSettings);
	}

	private static bool LegacyInitialCompleted(ScopeCommonSettings scopeCommonSettings, AuditArchiveSettings auditArchive)
	{
		var dataPath = Path.Combine(RepositoryHelper.ConstructLegacyPath(auditArchive, scopeCommonSettings.Name), UntranslatableRes.RealTimeDirectoryName);

		var collectorSettingsManager = new CollectorSettingsManager(dataPath);

		var collectorSettings = collectorSettingsManager.LoadCollectorSettings();

		// No snapshot is required on this path, only a full collection time other than
		// DateTime.MinValue.
		return collectorSettings.LastFullDataCollectionTime != DateTime.MinValue;
	}
}
