/*
 * Keeps the server's managed objects in a case-insensitive dictionary keyed by name and reshapes
 * it when a new server configuration arrives. Reconfiguration adds, reconfigures or disposes
 * objects to match the configured names. LoadState and SaveState move each object's retention,
 * report and replication state to and from the persistence provider. Periodic callers push
 * statuses, refresh computers and update monitored items. Every method that reads or swaps the
 * dictionary takes syncLock only to copy or replace it, then does slow per-object work outside the
 * lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Ellavan.UAVR.ConfigServer;
using Ellavan.UAVR.ConfigServer.Statuses;
using Ellavan.UAVR.Common.EventLog;
using Ellavan.UAVR.ConfigurationModel;
using Ellavan.UAVR.ServerLib.Configuration;
using Ellavan.UAVR.ServerLib.Share;
using UAVR.Common;
using UAVR.Common.Helpers;
using UavrServer.lib;
using UavrServer.ManagedObjectManagement.ComputerManagement.ComputerRegistry;
using UAVRServer.ManagedObjectManagement;
using UAVRServer.Persistence;

namespace UavrServer.ManagedObjectManagement
{
    public class ManagedObjectCollection : IConfigurableItem, IDisposable
    {
        #region Private fields
        /// <summary>
        /// Guards the managedObjects reference and its contents; methods copy or swap the
        /// dictionary under it rather than holding it during per-object work.
        /// </summary>
        private readonly object syncLock = new object();

        private readonly ILogger logger;

        private readonly IManagedObjectFactory moFactory;
        private readonly IPersistenceProvider<ManagedObjectPersistenceRecord> persistenceProvider;
        private readonly ILogWriter logWriter;

        /// <summary>
        /// Keys compare case-insensitively, so "PC1" and "pc1" name the same object, both here and
        /// in Find.
        /// </summary>
        private IDictionary<string, ManagedObject> managedObjects = new Dictionary<string, ManagedObject>(StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// Set by the first UpdateManagedObjectsState call with isStopping true; after that every
        /// later call returns at once.
        /// </summary>
        private bool IsStopped;

        #endregion

        #region Constructors
        public ManagedObjectCollection(ILogger logger, IManagedObjectFactory moFactory, IPersistenceProvider<ManagedObjectPersistenceRecord> persistenceProvider, ILogWriter logWriter)
        {
            this.persistenceProvider = persistenceProvider;
            this.logger = logger;
            this.moFactory = moFactory;
            this.logWriter = logWriter;
        }
        #endregion

        #region Idisposable implementation
        public void Dispose()
        {
            // Failures are logged per object, so one object that throws while disposing does not
            // stop the rest from being disposed.
            lock (syncLock)
                foreach (var mo in managedObjects)
                    try
                    {
                        mo.Value.Dispose();
                    }
                    catch (Exception e)
                    {
                        logger.Warning($"{mo.Key} Disposing error: {e}");
                    }
        }

        #endregion

        /// <summary>
        /// Publishes a running or stopped status for each enabled, configured object. The call that
        /// first passes isStopping still runs to the end and publishes the stopped statuses; only
        /// the calls after it are skipped.
        /// </summary>
        public void UpdateManagedObjectsState(bool isStopping)
        {
            if (IsStopped)
                return;

            if (isStopping)
                IsStopped = true;

            // A snapshot taken under the lock, so StatusHelper calls run unlocked and a concurrent
            // reconfiguration cannot change the set being walked.
            var allManagedObjects = new Dictionary<string, ManagedObject>();

            lock (syncLock)
            {
                foreach (KeyValuePair<string, ManagedObject> pair in managedObjects)
                    allManagedObjects.Add(pair.Key, pair.Value);
            }

            foreach (var pair in allManagedObjects)
                if (pair.Value.Configuration != null && pair.Value.Configuration.ServerConfiguration.configurationEnabled)
                {
                    var status = isStopping ? DataCollectionStatusDto.GetStoppedStatus() : DataCollectionStatusDto.GetRunningStatus();
                    StatusHelper.SetStatus(pair.Key, status, pair.Value.GetItemsStatuses());
                }
        }

        /// <summary>
        /// Uses the same snapshot pattern as UpdateManagedObjectsState, refreshing monitored-object
        /// statuses only for objects that already have a configuration.
        /// </summary>
        public void UpdateMonitoredItems()
        {
            var allManagedObjects = new Dictionary<string, ManagedObject>();

            lock (syncLock)
            {
                foreach (KeyValuePair<string, ManagedObject> pair in managedObjects)
                    allManagedObjects.Add(pair.Key, pair.Value);
            }

            foreach (var pair in allManagedObjects)
            {
                if (pair.Value.Configuration != null)
                {
                    pair.Value.UpdateMonitoredObjectsStatuses();
                }
            }
        }

        public void PerformReconfiguration(UavrServerConfiguration uavrServerConfiguration)
        {
            logger.Info("Applying new configuration");
            // DoSafe routes any exception to HandleException; the success message is logged only
            // when it reports true.
            if (SafeMethodHelper.DoSafe(PerformReconfigurationInternal, uavrServerConfiguration, HandleException))
                logger.Info("Configuration applied");
        }

        #region Pravate methods
        /// <summary>
        /// Any exception is logged and swallowed, so a share or directory failure never aborts the
        /// reconfiguration that calls this.
        /// </summary>
        private void CreateVideoDirectoryIfNeeded(string sessionStoragePath)
        {
            try
            {
                var commonSettings = new ConfigurationHelper(logger, logWriter).GetUavrCommonConfigurationSettings();
                // With a custom share neither the directory nor the default share is created.
                if (commonSettings.UseCustomShare)
                {
                    logger.Debug($"Video directory '{sessionStoragePath}' not created (Use custom share)");
                    return;
                }

                if (!Directory.Exists(sessionStoragePath))
                {
                    logger.Debug($"Create video directory == '{sessionStoragePath}'");
                    Directory.CreateDirectory(sessionStoragePath);
                }

                var sw = Stopwatch.StartNew();
                logger.Debug("Updating share");

                var auditArchiveShare = new AuditArchiveShare(logger, logWriter);
                // Runs even when the directory already existed, so the share under
                // DefaultVideoShareName is checked on every reconfiguration.
                auditArchiveShare.CreateShareIfNeeded(sessionStoragePath, commonSettings.DefaultVideoShareName);
                sw.Stop();
                logger.Debug($"Share updated. Elapsed time == '{sw.Elapsed}'");
            }
            catch (Exception ex)
            {
                logger.Error("Error occured while creating video directory", ex);
            }
        }



        private void PerformReconfigurationInternal(UavrServerConfiguration uavrServerConfiguration)
        {
            CreateVideoDirectoryIfNeeded(uavrServerConfiguration.AbsoluteSessionStorage);

            var newManagedObjects = new Dictionary<string, ManagedObject>(StringComparer.InvariantCultureIgnoreCase);

            string[] objectsToRemove;
            IDictionary<string, ManagedObject> oldManagedObjects;
            lock (syncLock)
            {
                oldManagedObjects = managedObjects;
                // Splits names case-insensitively, e.g. existing {A, B} against configured {b, C}
                // gives remove {A}, common {B}, add {C}.
                CollectionHelper.DetermineStringSetDifference(oldManagedObjects.Keys.ToArray(), uavrServerConfiguration.ManagedObjectNames, out objectsToRemove, out var objectsInCommon, out var objectsToAdd, StringComparer.InvariantCultureIgnoreCase);

                foreach (var mo in objectsToAdd)
                {
                    var moDefinition = uavrServerConfiguration.Find(mo);
                    // SaveState is handed in as the callback each object can use to persist the
                    // whole collection.
                    var newMo = moFactory.CreateManagedObject(moDefinition.Name, SaveState);
                    newMo.UpdateConfiguration(moDefinition);
                    newManagedObjects[mo] = newMo;
                }

                foreach (var mo in objectsInCommon)
                {
                    var moDefinition = uavrServerConfiguration.Find(mo);
                    var oldMo = oldManagedObjects[mo];
                    // Objects in common keep their instance and runtime state and only receive the
                    // new definition.
                    oldMo.UpdateConfiguration(moDefinition);
                    newManagedObjects[mo] = oldMo;
                }
                // The rebuilt dictionary replaces the old one in a single assignment, so Find sees
                // either the old or the new set, never a half-built one.
                managedObjects = newManagedObjects;
            }

            // Removed objects are disposed after the swap and outside the lock, so they can no
            // longer be looked up while they shut down.
            foreach (var mo in objectsToRemove)
            {
                logger.Info($"Не найден параметр конфигурации для managed object {mo}. Объект остановлен.");
                oldManagedObjects[mo].Dispose();
            }
        }

        public void RefreshComputerStatus()
        {
            ManagedObject[] snapshot;
            lock (syncLock)
            {
                snapshot = managedObjects.Values.ToArray();
            }

            // ToList starts every RefreshComputerCollection on the thread pool before any wait
            // begins, so the objects refresh in parallel and the method returns once all have
            // finished.
            foreach (var waitHandle in snapshot
                .Select(managedObject => (Action)managedObject.RefreshComputerCollection)
                .Select(action => action.BeginInvoke(null, null).AsyncWaitHandle)
                .ToList())
            {

                waitHandle.WaitOne();
            }
        }

        /// <summary>
        /// Returns null for an unknown name; a null name makes Dictionary.TryGetValue throw
        /// ArgumentNullException.
        /// </summary>
        public ManagedObject Find(string moName)
        {
            lock (syncLock)
            {
                if (managedObjects.TryGetValue(moName, out var moResult))
                    return moResult;

                return null;
            }
        }

        /// <summary>
        /// Rebuilds objects from persisted records, restoring only retention, report and
        /// replication state, and applies no configuration. The new dictionary is built outside the
        /// lock and swapped in at the end.
        /// </summary>
        internal void LoadState()
        {
            logger.Debug("Load state");
            IDictionary<string, ManagedObject> newManagedObjects = new Dictionary<string, ManagedObject>(StringComparer.InvariantCultureIgnoreCase);
            foreach (var record in persistenceProvider.Load())
            {
                var managedObject = moFactory.CreateManagedObject(record.Name, SaveState);
                managedObject.RetentionState.LastSessionRetentionDate = record.RetentionState.LastSessionRetentionDate;
                managedObject.RetentionState.LastVideoRetentionDate = record.RetentionState.LastVideoRetentionDate;
                managedObject.ReportState.lastMailingTime = record.ReportState.lastMailingTime;
                managedObject.ReportState.lastSessionTime = record.ReportState.lastSessionTime;
                managedObject.SrsReplicationState.lastLoadedSessionTime = record.SRSReplicationState.lastLoadedSessionTime;
                managedObject.SrsReplicationState.lastLoadedSessionStartTime = record.SRSReplicationState.lastLoadedSessionStartTime;

                // Entries are keyed by Guid; a later record with the same Guid overwrites the
                // earlier one.
                newManagedObjects[managedObject.Guid] = managedObject;

                logger.Debug($"State for '{managedObject.Guid}' loaded");
            }

            lock (syncLock)
            {
                managedObjects = newManagedObjects;
            }
            logger.Debug("All state loaded");
        }

        internal void SaveState()
        {
            logger.Debug("Save state");
            lock (syncLock)
            {
                // The lock is held for the whole Save, so the list cannot be taken from a
                // dictionary that is being swapped.
                persistenceProvider.Save(managedObjects.Values.Select(x => new ManagedObjectPersistenceRecord(x.Guid, x.RetentionState, x.ReportState, x.SrsReplicationState)).ToList());
            }
            logger.Debug("All state saved");
        }
        #endregion

        private void HandleException(Exception x)
        {
            logger.Error("Application error: {0}", x);
        }
    }
}
