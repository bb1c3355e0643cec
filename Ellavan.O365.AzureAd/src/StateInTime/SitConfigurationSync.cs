/*
 * Serializes updates to stored state-in-time configuration with a named handle keyed by a storage
 * id. Under that handle it reads the stored state, merges one container's snapshot sessions into
 * it and writes it back. Only the overload taking the id acquires the handle. The other overload
 * performs the read-modify-write with no locking of its own.
 */
using System;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.AuditCore;
using Ellavan.Common.Services.Threading;
using Ellavan.Utils;

namespace Ellavan.O365.AzureAd.StateInTime
{
    internal class SitConfigurationSync
    {
        public static SingleInstance CreateSitSyncHandle(Guid storageId)
        {
            const string nameformat = @"Local\{0}Access_{1}";
            // The name is built from the prefix and the storage id, so callers passing the same id
            // contend for the same handle and different ids never block each other.
            string mutexName = string.Format(nameformat, Ln.Wrap("CommonStateInTime"), storageId);
            return new SingleInstance(mutexName);
        }

        public static void Synchronize(
            CommonContainerConfiguration containerConfigurationRecord,
            Guid containerConfigurationRecordId,
            Func<CommonContainerConfiguration, AuditDatabaseSnapshotService> databaseSnapshotsServiceCreator = null)
        {
            using (var mutex = CreateSitSyncHandle(containerConfigurationRecordId))
            {
                // Waits with no time limit, so concurrent callers for the same id run their
                // read-merge-write one at a time. The using block releases the handle afterwards.
                mutex.TryMakeSingleInstance(TimeSpanTimeout.InfiniteTimeSpan);
                Synchronize(containerConfigurationRecord, databaseSnapshotsServiceCreator);
            }
        }


        public static void Synchronize(
            CommonContainerConfiguration containerConfigurationRecord,
            Func<CommonContainerConfiguration, AuditDatabaseSnapshotService> databaseSnapshotsServiceCreator)
        {
            StateInTimeStateConfiguration sitConfiguration;
            // If scope settings are not set, the method returns before reading, so the stored
            // state stays untouched.
            if (!containerConfigurationRecord.ScopeCommonSettings.IsSet())
                return; // it seems that container configuration is damaged

            var storage = new StateInTimeConfigurator(
                    containerConfigurationRecord.AuditSystemSettings.Id.ToString(),
                    ConfigServerFactory.GetInstance());

            // The state object read here is mutated in place by the sync and then written back.
            // The three steps must stay in this order or updates are lost.
            sitConfiguration = storage.ReadState();

            new SnapshotConfigurationSync(sitConfiguration, databaseSnapshotsServiceCreator)
               .Synchronyze(containerConfigurationRecord);

            storage.UpdateState(sitConfiguration);
        }
    }
}
