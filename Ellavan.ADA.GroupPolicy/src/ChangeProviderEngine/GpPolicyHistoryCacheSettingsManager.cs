/*
 * Keeps a list of policy history entries in memory and persists it to an XML file named after the
 * auditing system id in the installation directory. Load must run before Add, Remove, TryGet or
 * PolicyCache, because they all read the configuration that Load sets, and that configuration is
 * null until then. Load falls back to an empty configuration when the file cannot be loaded. Save
 * traces a warning instead of throwing. Add keeps one entry per policy id and records the snapshot
 * name of the entry it replaces.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.Auditing.Services;
using Ellavan.Common.Services.Time;

namespace Ellavan.ADA.GroupPolicy.ChangeProviderEngine
{
    internal class GpPolicyHistoryCacheSettingsManager : IPolicyHistoryCacheConfiguration
    {
        private readonly string _cachePath;
        private readonly SettingsFileBackupStorage<PolicyHistoryCacheConfiguration> _storage;
        private PolicyHistoryCacheConfiguration _policyHistoryCacheConfiguration;

        public GpPolicyHistoryCacheSettingsManager(string ellavanInstallationDir, string auditingSystemId)
        {
            // For example, an auditingSystemId of "7" gives "GpHistory7.xml" under the
            // installation directory.
            _cachePath = Path.Combine(ellavanInstallationDir, "GpHistory" + auditingSystemId + ".xml");
            _storage = new SettingsFileBackupStorage<PolicyHistoryCacheConfiguration>();
        }

        private string CachePath
        {
            get { return _cachePath; }
        }

        private SettingsFileBackupStorage<PolicyHistoryCacheConfiguration> Storage
        {
            get { return _storage; }
        }

        private PolicyHistoryCacheConfiguration PolicyHistoryCacheConfiguration
        {
            get { return _policyHistoryCacheConfiguration; }
        }

        private void PolicyHistoryCacheConfiguration_Set(PolicyHistoryCacheConfiguration value)
        {
            _policyHistoryCacheConfiguration = value;
        }

        public void Load()
        {
            PolicyHistoryCacheConfiguration policyHistoryCacheConfiguration;
            if (!Storage.TryLoad(CachePath, out policyHistoryCacheConfiguration))
            {
                policyHistoryCacheConfiguration = new PolicyHistoryCacheConfiguration();
            }

            PolicyHistoryCacheConfiguration_Set(policyHistoryCacheConfiguration);
        }

        public void Save()
        {
            try
            {
                Storage.Save(CachePath, PolicyHistoryCacheConfiguration);
            }
            catch (Exception)
            {
                string message = "Failed to save PolicyHistory: " + CachePath;
                // A failed save is only traced, so the in-memory list stays as it was and the
                // caller is not told.
                Trace.TraceWarning(message);
                return;
            }
        }

        /// <summary>
        /// Replaces any entry with the same PolicyId. PreviousSnapshotName becomes the replaced
        /// entry's SnapshotName, or an empty string when there was none. GenerationTime is the
        /// snapshot's TimeOfSnapshot as an ISO 8601 string. The passed object itself is modified
        /// and then stored.
        /// </summary>
        public void Add(PolicyHistoryCache policyCache, ISnapshotInformation snapshotFileName)
        {
            string previousSnapshotName = string.Empty;
            PolicyHistoryCache previousPolicyHistoryCache;
            if (TryGet(policyCache.PolicyId, out previousPolicyHistoryCache))
            {
                previousSnapshotName = previousPolicyHistoryCache.SnapshotName;
                Remove(policyCache.PolicyId);
            }
            policyCache.PreviousSnapshotName = previousSnapshotName;
            policyCache.GenerationTime = DateTimeFunctions.DateTimeToIso8601String(snapshotFileName.TimeOfSnapshot);
            PolicyHistoryCacheConfiguration.PolicyCache.Add(policyCache);
        }

        public void Remove(Guid policyId)
        {
            // Removes every entry with this id, not just the first one.
            PolicyHistoryCacheConfiguration.PolicyCache.RemoveAll(c => c.PolicyId.Equals(policyId));
        }

        public bool TryGet(Guid policyId, out PolicyHistoryCache policyHistoryCache)
        {
            // Takes the first match, or null when the id is absent.
            policyHistoryCache = PolicyHistoryCacheConfiguration.PolicyCache.FirstOrDefault(c => c.PolicyId.Equals(policyId));
            return policyHistoryCache != null;
        }

        public IEnumerable<PolicyHistoryCache> PolicyCache
        {
            // Returns the configuration's own list, so changes made by Add and Remove show up in
            // it.
            get { return PolicyHistoryCacheConfiguration.PolicyCache; }
        }
    }
}
