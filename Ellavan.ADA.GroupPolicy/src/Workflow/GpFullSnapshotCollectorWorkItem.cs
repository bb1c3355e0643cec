/*
 * Takes a Group Policy snapshot and records in the policy history cache which snapshot file and
 * policy version belong to each policy. Process loads the cache and then branches on the
 * provider's snapshot time. With no time set, it collects a full snapshot and stores that
 * snapshot's time in the scope's data collection settings. Otherwise it finds the stored snapshot
 * for that time and calls CollectExcludePolicy with the ids of policies cached against that
 * snapshot. Both paths then list the GPOs in the new snapshot and add a cache entry for each
 * policy whose version can be read.
 */
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Settings;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.ADA.GroupPolicy.ChangeProviderEngine;
using Ellavan.ADA.GroupPolicy.Snapshot;
using Ellavan.ADA.Workflow;
using Ellavan.Auditing.Services.EllavanLogging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Ellavan.ADA.GroupPolicy.Workflow
{
    internal class GpFullSnapshotCollectorWorkItem : WorkItem
    {
        private readonly IGpContiniousProviderChangeCollector provider;
        private readonly GroupPolicySettings policySettings;
        private readonly GPSnapshotCollector collector;
        private readonly IPolicyHistoryCacheConfiguration cache;
        private readonly IGpoVersionReader versionReader;
        private readonly GPChangeBuilder changeBuilder;

        public GpFullSnapshotCollectorWorkItem(IGpContiniousProviderChangeCollector provider,
                                               GroupPolicySettings policySettings,
                                               GPSnapshotCollector collector,
                                               IPolicyHistoryCacheConfiguration cache,
                                               ILogger logger)
        {
            this.provider = provider;
            this.policySettings = policySettings;
            this.collector = collector;
            this.cache = cache;
            // These lines read the policySettings field through its property, so the assignment
            // above must come first or they would see null.
            this.versionReader = new GpoVersionReader(PolicySettings, logger);
            this.changeBuilder = new GPChangeBuilder(PolicySettings.ScopeSettings.Name);
        }

        private IGpContiniousProviderChangeCollector Provider
        {
            get { return provider; }
        }

        private GroupPolicySettings PolicySettings
        {
            get { return policySettings; }
        }

        private GPSnapshotCollector Collector
        {
            get { return collector; }
        }

        private IPolicyHistoryCacheConfiguration Cache
        {
            get { return cache; }
        }

        private IGpoVersionReader VersionReader
        {
            get { return versionReader; }
        }

        private GPChangeBuilder ChangeBuilder
        {
            get { return changeBuilder; }
        }

        private DateTime TimeOfSnapshot
        {
            get { return Provider.TimeOfSnapshot; }
        }

        public override void Process()
        {
            Trace.TraceInformation("Group Policies full snapshot");
            // The cache is loaded before either branch, because the incremental path filters its
            // entries and both paths add to it.
            Cache.Load();

            if (IsTimeOfSnapshotCollectionSet())
            {
                ProcessSnapshotOnTimeout();
            }
            else
            {
                ProcessSnapshotOnContiniouseStart();
            }
        }

        private bool IsTimeOfSnapshotCollectionSet()
        {
            // DateTime.MinValue marks a snapshot time that was never set.
            return TimeOfSnapshot != DateTime.MinValue;
        }

        private void ProcessSnapshotOnTimeout()
        {
            Trace.TraceInformation("Process incremental snapshot");

            IEnumerable<Guid> policiesId = GetPolicyIdsAllowedToCreateSnapshot();
            ISnapshotInformation snapshotInformation = Collector.CollectExcludePolicy(TimeOfSnapshot, policiesId);
            SavePolicySnapshots(snapshotInformation);
        }

        private void ProcessSnapshotOnContiniouseStart()
        {
            Trace.TraceInformation("Process full snapshot");

            ISnapshotInformation snapshotInformation = Collector.Collect();
            // The time is saved before the cache entries, so it stays stored even if saving a
            // later policy throws.
            SaveTimeOfSnapshot(snapshotInformation.TimeOfSnapshot);
            SavePolicySnapshots(snapshotInformation);
        }

        private void SavePolicySnapshots(ISnapshotInformation snapshotInformation)
        {
            Guid currentReadGuid = default(Guid);
            foreach (var id in GetPolicyIds(snapshotInformation.Name))
            {
                GroupPolicyVersion version;
                currentReadGuid = id;
                // A policy whose version cannot be read gets no cache entry and is skipped without
                // a trace.
                if (!VersionReader.TryReadPolicyVersion(id, out version))
                {
                    continue;
                }
                SavePolicyCache(currentReadGuid, version, snapshotInformation);
            }
        }

        private IEnumerable<Guid> GetPolicyIds(string snapshotFileDirectoryName)
        {
            // Only BACKUPEDGPO entries count, and each m_strGUID is parsed with new Guid, which
            // throws FormatException on a string that is not a GUID.
            return ChangeBuilder.GetGPOs(snapshotFileDirectoryName).OfType<BACKUPEDGPO>().Select(o => new Guid(o.m_strGUID));
        }

        private void SavePolicyCache(Guid policyGuid, GroupPolicyVersion version, ISnapshotInformation information)
        {
            // Only the snapshot's file name is stored, which is what
            // GetPolicyIdsAllowedToCreateSnapshot later compares against.
            Cache.Add(new PolicyHistoryCache
            {
                PolicyId = policyGuid,
                SnapshotName = Path.GetFileName(information.Name),
                Version = version
            }, information);
            // Save runs after every single entry rather than once after the loop.
            Cache.Save();
        }

        private void SaveTimeOfSnapshot(DateTime time)
        {
            Trace.TraceInformation(string.Format("Save new snapshot time {0} to configuration file", time));
            var manager = new GroupPolicyDataCollectionSettingsHelper().CreateSettingsManager(PolicySettings.CommonSettings.AuditArchive, PolicySettings.ScopeSettings);
            manager.Load();
            manager.Settings.SnapshotSettings.TimeOfSnapshot = time;
            manager.Save();
        }

        private IEnumerable<Guid> GetPolicyIdsAllowedToCreateSnapshot()
        {
            // GetLastSnapshot runs here and may throw, but the Where and Select are lazy and run
            // only when the collector enumerates the ids.
            SnapshotInformation lastSnapshot = GetLastSnapshot();

            return Cache.PolicyCache
                .Where(c => Path.GetFileName(lastSnapshot.Name).EqualsCaseInsensitive(c.SnapshotName))
                .Select(c => c.PolicyId);
        }

        private SnapshotInformation GetLastSnapshot()
        {
            var repository = RepositoryFactory.CreateStaRepository(PolicySettings.CommonSettings.AuditArchive, PolicySettings.ScopeSettings.Name, PolicySettings.ScopeSettings.Id);
            SnapshotInformationManager manager = new SnapshotInformationManager(repository.BaseDirectory, Common.ADSnaps_Shared_functions.GPSnapshot_GetSnapshotDirExt(), SnapshotType.StateInTime, true);
            // The snapshot time must match exactly; with no match an ArgumentException stops the
            // incremental path before anything is collected.
            SnapshotInformation result = manager.Snapshots.FirstOrDefault(c => c.TimeOfSnapshot == TimeOfSnapshot);
            if (result == null) throw new ArgumentException(string.Format("Can't find snapshot corresponding to time {0}", TimeOfSnapshot));
            return result;
        }
    }
}
