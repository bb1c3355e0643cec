/*
 * Pushes the time of a scope's last-listed archived raw snapshot into the collector settings of
 * each audit system that shares it. The constructor registers one synchronizer per system, keyed
 * by a Guid. ArchiveLatestSnapshot finds the scope's archive folder, takes the last snapshot there
 * and runs the synchronizer for the own audit system first. It then runs every other registered
 * synchronizer once for each scope that CommonContainerScopes returns for that system in the same
 * container. Each synchronizer loads its settings, sets TimeOfSnapshot and saves them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Settings;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.ADA.Exchange;
using Ellavan.ADA.GroupPolicy;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

internal sealed class SnapshotArchiver
{
    private readonly AuditSystemCommonSettings auditSystem;
    private readonly ScopeCommonSettings scope;
    private readonly AuditArchiveSettings archiveSettings;
    /// <summary>
    /// The keys come from the same resource ids that ChangeHandlerFactory passes when it builds its
    /// handlers.
    /// </summary>
    private readonly Dictionary<Guid, Action<SnapshotInformation, AuditArchiveSettings, ScopeCommonSettings>> synchronizers = new Dictionary<Guid, Action<SnapshotInformation, AuditArchiveSettings, ScopeCommonSettings>>();

    public SnapshotArchiver(ScopeCommonSettings scope, AuditArchiveSettings archive, AuditSystemCommonSettings sys)
    {
        this.auditSystem = sys;
        this.scope = scope;
        this.archiveSettings = archive;
        this.RegisterSynchronizers();
    }

    private void RegisterSynchronizers()
    {
        // Each resource string must parse as a Guid, or the constructor throws. A duplicate key
        // makes Add throw.
        this.synchronizers.Add(new Guid(ResourceStrings.LookupString(2110817636)), SyncActiveDirectory);
        this.synchronizers.Add(new Guid(ResourceStrings.LookupString(2110818053)), SyncGroupPolicy);
        this.synchronizers.Add(new Guid(ResourceStrings.LookupString(2110818096)), SyncExchange);
    }

    public void ArchiveLatestSnapshot()
    {
        string archivePath = RepositoryHelper.ConstructStaPath(this.archiveSettings);
        archivePath = RepositoryHelper.CreateRepositoryPath(archivePath, this.scope.Name);

        // A missing archive folder ends the call without a trace. A folder with no snapshots
        // traces a message instead.
        if (Directory.Exists(archivePath))
        {
            string ext = ADSnapshot.GetSnapshotFileExt();
            var snapshotInfoManager = new SnapshotInformationManager(archivePath, ext, SnapshotType.Raw, true);
            if (snapshotInfoManager.Snapshots.Any())
            {
                // The last snapshot in the manager's order is the one published.
                SnapshotInformation snapshotInfo = snapshotInfoManager.Snapshots.Last();
                Trace.TraceInformation(ResourceStrings.LookupString(2110828380) + snapshotInfo.Name);
                // Throws KeyNotFoundException when the audit system's Id is not one of the
                // registered keys.
                this.synchronizers[this.auditSystem.Id](snapshotInfo, this.archiveSettings, this.scope);
                foreach (KeyValuePair<Guid, Action<SnapshotInformation, AuditArchiveSettings, ScopeCommonSettings>> pair in this.synchronizers)
                {
                    // The own system is skipped here because it was already updated above with
                    // this.scope.
                    if (pair.Key != this.auditSystem.Id)
                    {
                        foreach (ScopeCommonSettings scopeCommon in CommonContainerScopes.GetScopesForContainer(this.scope, this.auditSystem.ContainerId, pair.Key))
                        {
                            pair.Value(snapshotInfo, this.archiveSettings, scopeCommon);
                        }
                    }
                }
            }
            else
            {
                Trace.TraceInformation(ResourceStrings.LookupString(2110825935));
            }
        }
    }

    private static void SyncActiveDirectory(SnapshotInformation snapShot, AuditArchiveSettings archiveSettings, ScopeCommonSettings scopeCommon)
    {
        // Opens the repository for the given scope's name and Id under the archive path.
        Repository repository = RepositoryFactory.CreateRepository(
            RepositoryHelper.ConstructStaPath(archiveSettings),
            scopeCommon.Name,
            scopeCommon.Id);
        UpdateCollectorSettings(repository, snapShot);
    }

    private static void UpdateCollectorSettings(Repository repository, SnapshotInformation snapShot)
    {
        // Only TimeOfSnapshot changes; the rest of the loaded settings is saved back as it was
        // read.
        var collectorSetManager = new CollectorSettingsManager(repository.RealTimeDirectory);
        CollectorSettings collectorSettings = collectorSetManager.LoadCollectorSettings();
        collectorSettings.TimeOfSnapshot = snapShot.TimeOfSnapshot;
        collectorSetManager.SaveCollectorSettings(collectorSettings);
    }

    private static void SyncGroupPolicy(SnapshotInformation snapShot, AuditArchiveSettings archiveSettings, ScopeCommonSettings scopeCommon)
    {
        var dataCollectionSettings = new GroupPolicyDataCollectionSettingsHelper();
        SettingsManager<GroupPolicyDataCollectionSettings> settingsManager = dataCollectionSettings.CreateSettingsManager(archiveSettings, scopeCommon);
        settingsManager.Load();
        ActiveDirectorySnapshotSettings adSettings = settingsManager.Settings.SnapshotSettings;

        // When the loaded settings have no snapshot section, nothing is written back.
        if (adSettings != null)
        {
            adSettings.TimeOfSnapshot = snapShot.TimeOfSnapshot;

            settingsManager.Save();
        }
    }

    private static void SyncExchange(SnapshotInformation snapShot, AuditArchiveSettings archiveSettings, ScopeCommonSettings scopeCommon)
    {
        var dataCollectionSettings = new ExchangeDataCollectionSettingsHelper();
        SettingsManager<ExchangeDataCollectionSettings> settingsManager =
            dataCollectionSettings.CreateSettingsManager(archiveSettings, scopeCommon);
        settingsManager.Load();
        ActiveDirectorySnapshotSettings adSettings = settingsManager.Settings.SnapshotSettings;
        // Same load, set and save as for Group Policy, applied to the Exchange settings.
        adSettings.TimeOfSnapshot = snapShot.TimeOfSnapshot;
        settingsManager.Save();
    }
}
