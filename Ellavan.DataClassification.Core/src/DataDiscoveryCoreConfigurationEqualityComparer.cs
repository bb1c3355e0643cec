/*
 * Provides two helpers for data discovery configuration: ConfigurationCopy writes the settings of
 * one configuration into another in place, and ConfigurationEqualityComparer decides whether two
 * configurations match. Both walk the same tree: the auditor and data classification connections,
 * then the core configuration with its matching settings and record-name mapping. The comparer
 * leaves out monitoring plans, which the copy does transfer, and checks FileVersionText where the
 * copy assigns FileVersion. String fields compare case-insensitively, with null and empty treated
 * alike.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.DataClassification.Core
{
    internal class ConfigurationCopy
    {
        /// <summary>
        /// Writes into the target's existing connection, core and matching settings objects rather
        /// than replacing them, so references the caller holds to those nested objects see the new
        /// values.
        /// </summary>
        public void Copy(DataDiscoveryConfiguration source, DataDiscoveryConfiguration target)
        {
            Copy(source.UserConfiguration.EllavanAuditorSettings.Connection,
                target.UserConfiguration.EllavanAuditorSettings.Connection);
            Copy(source.UserConfiguration.DataClassificationSettings.Connection,
                target.UserConfiguration.DataClassificationSettings.Connection);
            Copy(source.CoreConfiguration,
                target.CoreConfiguration);
            
            Copy(source.UserConfiguration.EllavanAuditorSettings.MonitoringPlanConfiguration, target.UserConfiguration.EllavanAuditorSettings.MonitoringPlanConfiguration);
        }

        public void Copy(MonitoringPlanConfiguration source, MonitoringPlanConfiguration target)
        {
            // The MonitoringPlans value is assigned as is, not rebuilt element by element as the
            // record-name mapping is.
            target.MonitoringPlans = source.MonitoringPlans;
        }

        private void Copy(Connection source, Connection target)
        {
            target.SqlServer = source.SqlServer;
            target.DatabaseName = source.DatabaseName;
            target.IntegratedSecurity = source.IntegratedSecurity;
            target.UserID = source.UserID;
            target.Password = source.Password;
            target.ConnectTimeout = source.ConnectTimeout;
        }

        /// <summary>
        /// Copies the top-level switches, then descends into the matching settings, which in turn
        /// copy the record-name mapping.
        /// </summary>
        private void Copy(DataDiscoveryCoreConfiguration source, DataDiscoveryCoreConfiguration target)
        {
            target.Enabled = source.Enabled;
            target.FileVersion = source.FileVersion;
            target.TraceDiagnostic = source.TraceDiagnostic;
            Copy(source.MatchingSettings, target.MatchingSettings);
        }

        private void Copy(MatchingSettings source, MatchingSettings target)
        {
            target.FailedBulkCopyRetryCount = source.FailedBulkCopyRetryCount;
            target.FailedBulkCopyRetryDelaySeconds = source.FailedBulkCopyRetryDelaySeconds;
            target.BulkCopyBatch = source.BulkCopyBatch;
            target.BulkCopyTimeout = source.BulkCopyTimeout;
            target.CacheBatch = source.CacheBatch;
            target.ClassesBatch = source.ClassesBatch;
            target.DataClassificationPageBatch = source.DataClassificationPageBatch;
            target.InternalForceUploadDataInterval = source.InternalForceUploadDataInterval;
            target.InternalDataSourceQueueInterval = source.InternalDataSourceQueueInterval;
            target.SqlCommandTimeout = source.SqlCommandTimeout;
            target.SqlDeleteHiddenObjectsCommandTimeout = source.SqlDeleteHiddenObjectsCommandTimeout;
            target.DataSettingsReadInterval = source.DataSettingsReadInterval;
            target.UpdateNewHiddenBatch = source.UpdateNewHiddenBatch;
            target.SqlCalculateRequiredAttributesCommandTimeout = source.SqlCalculateRequiredAttributesCommandTimeout;
            target.UpdateObjectsCountByClassesRowsPerBatch = source.UpdateObjectsCountByClassesRowsPerBatch;
            target.IncrementalUpdateDataObjectsLimit = source.IncrementalUpdateDataObjectsLimit;
            Copy(source.RecordNamesMapping, target.RecordNamesMapping);
        }

        private void Copy(RecordNamesMapping source, RecordNamesMapping target)
        {
            // Clearing first makes the target's list mirror the source exactly; new
            // RecordNameMapping objects are added so the two configurations share no entries.
            target.NamesMapping.Clear();
            foreach (var recordNameMapping in source.NamesMapping)
            {
                target.NamesMapping.Add(new RecordNameMapping()
                {
                    EllavanAuditorName = recordNameMapping.EllavanAuditorName,
                    DataClassificationName = recordNameMapping.DataClassificationName
                });
            }
        }
    }

    internal class ConfigurationEqualityComparer : IEqualityComparer<DataDiscoveryConfiguration>
    {
        /// <summary>
        /// Used by the set-based comparison of record-name mappings.
        /// </summary>
        private readonly EqualityComparerRecordNameMapping recordNameMappingComparer = new EqualityComparerRecordNameMapping();
        /// <summary>
        /// Checks the auditor connection, then the data classification connection, then the core
        /// configuration, returning false at the first mismatch; the unqualified Equals calls
        /// resolve to the typed overloads of this class.
        /// </summary>
        public bool Equals(DataDiscoveryConfiguration x, DataDiscoveryConfiguration y)
        {
            if (
                !Equals(x.UserConfiguration.EllavanAuditorSettings.Connection,
                    y.UserConfiguration.EllavanAuditorSettings.Connection))
            {
                return false;
            }

            if (
                !Equals(x.UserConfiguration.DataClassificationSettings.Connection,
                    y.UserConfiguration.DataClassificationSettings.Connection))
            {
                return false;
            }
            return Equals(x.CoreConfiguration, y.CoreConfiguration);
        }

        public bool Equals(DataDiscoveryCoreConfiguration x, DataDiscoveryCoreConfiguration y)
        {
            if (x.Enabled != y.Enabled)
            {
                return false;
            }

            if (x.FileVersionText != y.FileVersionText)
            {
                return false;
            }

            if (!Equals(x.TraceDiagnostic, y.TraceDiagnostic))
            {
                return false;
            }

            return Equals(x.MatchingSettings, y.MatchingSettings);
        }

        /// <summary>
        /// Every matching setting must agree; numeric and interval values use their own Equals, and
        /// the record-name mapping compares as a set.
        /// </summary>
        public bool Equals(MatchingSettings x, MatchingSettings y)
        {
            return x.FailedBulkCopyRetryCount.Equals(y.FailedBulkCopyRetryCount)
                    && x.FailedBulkCopyRetryDelaySeconds.Equals(y.FailedBulkCopyRetryDelaySeconds)
                    && x.BulkCopyBatch.Equals(y.BulkCopyBatch)
                    && x.BulkCopyTimeout.Equals(y.BulkCopyTimeout)
                    && x.CacheBatch.Equals(y.CacheBatch)
                    && x.ClassesBatch.Equals(y.ClassesBatch)
                    && x.DataClassificationPageBatch.Equals(y.DataClassificationPageBatch)
                    && x.InternalForceUploadDataInterval.Equals(y.InternalForceUploadDataInterval)
                    && x.InternalDataSourceQueueInterval.Equals(y.InternalDataSourceQueueInterval)
                    && x.SqlCommandTimeout.Equals(y.SqlCommandTimeout)
                    && x.SqlDeleteHiddenObjectsCommandTimeout.Equals(y.SqlDeleteHiddenObjectsCommandTimeout)
                    && x.DataSettingsReadInterval.Equals(y.DataSettingsReadInterval)
                    && Equals(x.RecordNamesMapping, y.RecordNamesMapping)
                    && x.UpdateNewHiddenBatch.Equals(y.UpdateNewHiddenBatch)
                    && x.SqlCalculateRequiredAttributesCommandTimeout.Equals(y.SqlCalculateRequiredAttributesCommandTimeout)
                    && x.UpdateObjectsCountByClassesRowsPerBatch.Equals(y.UpdateObjectsCountByClassesRowsPerBatch)
                    && x.IncrementalUpdateDataObjectsLimit.Equals(y.IncrementalUpdateDataObjectsLimit)
                ;
        }

        /// <summary>
        /// Server, database, user and password go through the string overload below, so "SQL01" and
        /// "sql01" match; IntegratedSecurity and ConnectTimeout must be identical.
        /// </summary>
        private bool Equals(Connection x, Connection y)
        {
            return Equals(x.SqlServer, y.SqlServer)
                    && Equals(x.DatabaseName, y.DatabaseName)
                    && x.IntegratedSecurity.Equals(y.IntegratedSecurity)
                    && Equals(x.UserID, y.UserID)
                    && Equals(x.Password, y.Password)
                    && x.ConnectTimeout.Equals(y.ConnectTimeout)
                ;
        }

        private bool Equals(string x, string y)
        {
            // Null and empty count as the same value: null vs "" is equal, null vs "a" is not, and
            // "Ab" vs "aB" is equal by ordinal case-insensitive comparison.
            if (string.IsNullOrEmpty(x) && string.IsNullOrEmpty(y))
            {
                return true;
            }
            if (string.IsNullOrEmpty(x) && !string.IsNullOrEmpty(y))
            {
                return false;
            }
            // Reached only when x has content, so an empty y means a mismatch.
            if (string.IsNullOrEmpty(y))
            {
                return false;
            }
            return x.Equals(y, StringComparison.OrdinalIgnoreCase);
        }

        private bool Equals(RecordNamesMapping x, RecordNamesMapping y)
        {
            // Except in both directions makes this a set comparison that ignores order and
            // duplicates: [A, A, B] equals [B, A], while [A] does not equal [A, B].
            return !x.NamesMapping.Except(y.NamesMapping, recordNameMappingComparer).Any()
                   && !y.NamesMapping.Except(x.NamesMapping, recordNameMappingComparer).Any();
        }

        /// <summary>
        /// Only TraceLevel and the WorkingSet and HandleCount memory retention limits decide
        /// equality; no other TraceDiagnostic member is compared.
        /// </summary>
        private bool Equals(TraceDiagnostic x, TraceDiagnostic y)
        {
            if (x.TraceLevel != y.TraceLevel)
            {
                return false;
            }

            if (x.MemoryRetention.WorkingSet != y.MemoryRetention.WorkingSet)
            {
                return false;
            }

            if (x.MemoryRetention.HandleCount != y.MemoryRetention.HandleCount)
            {
                return false;
            }

            return true;
        }

        public int GetHashCode(DataDiscoveryConfiguration x)
        {
            // The hash combines both connections' SqlServer strings by XOR, so configurations that
            // differ only in other settings land in the same bucket.
            return x.UserConfiguration.DataClassificationSettings.Connection.SqlServer.GetHashCode() ^ x.UserConfiguration.EllavanAuditorSettings.Connection.SqlServer.GetHashCode();
        }
    }
}
