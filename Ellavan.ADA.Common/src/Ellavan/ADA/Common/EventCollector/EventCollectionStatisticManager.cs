/*
 * Keeps per-domain-controller event collection statistics in a file with a backup copy, and guards
 * access with a reader/writer lock created on first use. Each update method hands LockedUpdate a
 * closure that edits a dictionary keyed by controller name. LockedUpdate takes the write lock,
 * loads the current set (main file first, then backup), applies the closure and saves the whole
 * set back. Save writes a dictionary built by the caller under the write lock without loading
 * first, and Load reads under the read lock. Failures are traced rather than thrown, so callers
 * get no error beyond the trace log.
 */
using System;
using System.Collections.Generic;
using Ellavan.Common.Services;
using Ellavan.Common.Services.IO;
using Ellavan.Common.Services.Threading;
using Ellavan.Common.Services.Time;

namespace Ellavan.ADA.Common.EventCollector
{
    public class EventCollectionStatisticManager : IDisposable
    {
        #region fields

        /// <summary>
        /// Shared by every instance and passed to the storage, which writes the dictionary's values
        /// as one list.
        /// </summary>
        private static readonly ISerializer<List<DcEventCollectionStatistic>> dataSerializer = new XmlObjectSerializer<List<DcEventCollectionStatistic>>();
        /// <summary>
        /// A write waits up to ten minutes and a read up to five; on a write timeout the update or
        /// save is skipped with only a trace.
        /// </summary>
        private static readonly TimeSpan WriteLockTimeout = TimeSpan.FromMinutes(10);
        private static readonly TimeSpan ReadLockTimeout = TimeSpan.FromMinutes(5);
        readonly Guid scopeItemId;
        readonly EventCollectionStatisticStorage storage;
        readonly string eventsLockName;
        /// <summary>
        /// Created on first use by LockedUpdate, Save or Load, named with the resource id given to
        /// the constructor, and released in Dispose.
        /// </summary>
        ReaderWriterResourceLock accessLock;

        #endregion

        #region constructor

        /// <summary>
        /// Only stores its arguments; no file or lock is touched until the first public call.
        /// </summary>
        public EventCollectionStatisticManager(Guid scopeItemId, string resourceId, string path, string backupPath)
        {
            this.scopeItemId = scopeItemId;
            this.eventsLockName = resourceId;
            this.storage = new EventCollectionStatisticStorage(path, backupPath, dataSerializer);
        }

        #endregion

        #region public

        /// <summary>
        /// Records a collection attempt for one controller. An existing record only has
        /// LastCollectionTry changed and keeps its success time, event time and record number. An
        /// unknown controller gets a new record with only the name and try time set.
        /// </summary>
        public void UpdateTryTime(string domainControllerName, DateTime lastFailedCollection)
        {
            System.Diagnostics.Trace.TraceInformation("EventCollectionStatisticManager.UpdateTryTime: " + domainControllerName + " " + DateTimeFunctions.DateTimeToUtcUnderscoreStringWithoutMs(lastFailedCollection));

            LockedUpdate(domainControllerName, domainEventStatistic =>
            {
                if (domainEventStatistic.ContainsKey(domainControllerName))
                {
                    domainEventStatistic[domainControllerName].LastCollectionTry = lastFailedCollection;
                }
                else
                {
                    DcEventCollectionStatistic dcEventCollectionStatistic = new DcEventCollectionStatistic();
                    dcEventCollectionStatistic.DomainControllerName = domainControllerName;
                    dcEventCollectionStatistic.LastCollectionTry = lastFailedCollection;
                    domainEventStatistic.Add(domainControllerName, dcEventCollectionStatistic);
                }
            });
        }

        /// <summary>
        /// Merges a successful collection into the stored record. Both the success time and the try
        /// time become the new success time, while the event time and the record number only move
        /// forward, so an older result that arrives late cannot roll them back.
        /// </summary>
        public void UpdateSuccessTime(DcEventCollectionStatistic dcEventStatistic)
        {
            System.Diagnostics.Trace.TraceInformation("EventCollectionStatisticManager.UpdateSuccessTime: " + dcEventStatistic.DomainControllerName + " " + DateTimeFunctions.DateTimeToUtcUnderscoreStringWithoutMs(dcEventStatistic.LastSuccessCollection));
            this.LockedUpdate(dcEventStatistic.DomainControllerName, delegate(Dictionary<string, DcEventCollectionStatistic> domainEventStatistic)
            {
                if (domainEventStatistic.ContainsKey(dcEventStatistic.DomainControllerName))
                {
                    var s = domainEventStatistic[dcEventStatistic.DomainControllerName];
                    s.LastSuccessCollection = dcEventStatistic.LastSuccessCollection;
                    s.LastCollectionTry = dcEventStatistic.LastSuccessCollection;
                    if (s.LastEventTime < dcEventStatistic.LastEventTime)
                    {
                        s.LastEventTime = dcEventStatistic.LastEventTime;
                    }
                    // A stored record with no record number takes the incoming one as it is, even
                    // if that is null, and returns, because there is nothing to compare against.
                    if (string.IsNullOrEmpty(s.LastEventRecordNumber))
                    {
                        s.LastEventRecordNumber = dcEventStatistic.LastEventRecordNumber;
                        return;
                    }
                    // An empty incoming number leaves the stored one unchanged.
                    if (!string.IsNullOrEmpty(dcEventStatistic.LastEventRecordNumber))
                    {
                        try
                        {
                            // The numbers are compared as unsigned integers, not as strings. With
                            // stored "99" and incoming "120", 120 > 99, so "120" is kept, whereas
                            // an ordinal string comparison would keep "99". A value that is not a
                            // number makes Convert throw; this is traced and the stored number
                            // stays.
                            ulong nNumber = Convert.ToUInt64(s.LastEventRecordNumber);
                            if (Convert.ToUInt64(dcEventStatistic.LastEventRecordNumber) > nNumber)
                            {
                                s.LastEventRecordNumber = dcEventStatistic.LastEventRecordNumber;
                            }
                        }
                        catch (Exception e)
                        {
                            System.Diagnostics.Trace.TraceWarning($"EventCollectionStatisticManager.SaveEventStatistic - Can't convert s.LastEventRecordNumber: {e}");
                        }
                    }
                }
                else
                {
                    // A controller seen for the first time gets a new record with the incoming
                    // fields copied in, not the incoming object itself.
                    DcEventCollectionStatistic dcEventCollectionStatistic = new DcEventCollectionStatistic();
                    dcEventCollectionStatistic.DomainControllerName = dcEventStatistic.DomainControllerName;
                    dcEventCollectionStatistic.LastSuccessCollection = dcEventStatistic.LastSuccessCollection;
                    dcEventCollectionStatistic.LastCollectionTry = dcEventStatistic.LastSuccessCollection;
                    dcEventCollectionStatistic.LastEventRecordNumber = dcEventStatistic.LastEventRecordNumber;
                    dcEventCollectionStatistic.LastEventTime = dcEventStatistic.LastEventTime;
                    domainEventStatistic.Add(dcEventStatistic.DomainControllerName, dcEventCollectionStatistic);
                }
            });
        }

        /// <summary>
        /// Replaces the stored record as a whole with the given object, so fields the caller left
        /// unset overwrite the stored values. The caller's own instance is what gets serialized.
        /// </summary>
        public void Update(DcEventCollectionStatistic dcEventStatistic)
        {
            System.Diagnostics.Trace.TraceInformation("EventCollectionStatisticManager.Update: " + dcEventStatistic);
            this.LockedUpdate(dcEventStatistic.DomainControllerName, delegate(Dictionary<string, DcEventCollectionStatistic> domainEventStatistic)
            {
                if (domainEventStatistic.ContainsKey(dcEventStatistic.DomainControllerName))
                    domainEventStatistic[dcEventStatistic.DomainControllerName] = dcEventStatistic;
                else
                    domainEventStatistic.Add(dcEventStatistic.DomainControllerName, dcEventStatistic);
            }
            );
        }

        /// <summary>
        /// Does a read-modify-write under the write lock. The closure always edits the set just
        /// loaded from disk, and the whole set is written back, so an update for one controller
        /// carries all other records along unchanged.
        /// </summary>
        private void LockedUpdate(string domainControllerName, Action<Dictionary<string, DcEventCollectionStatistic>> updateAction)
        {
            try
            {
                TraceHelper.TraceDebug(string.Format("EventCollectionStatisticManager.LockedUpdate: lock file, scope item id [{0}], domain controller '{1}'", scopeItemId, domainControllerName));
                if (accessLock == null) accessLock = CreateLockObject();
                if (accessLock.TryEnterWriteLock(EventCollectionStatisticManager.WriteLockTimeout))
                {
                    TraceHelper.TraceDebug(string.Format("EventCollectionStatisticManager.LockedUpdate: lock file accured, scope item id [{0}], domain controller '{1}'", scopeItemId, domainControllerName));
                    // If both the main and the backup file fail to load, the update is traced and
                    // dropped, so the stored records are not replaced. A missing file (first run)
                    // starts from the empty set.
                    Dictionary<string, DcEventCollectionStatistic> storageData = EventCollectionStatisticStorage.CreateEmptyStatistic();
                    try
                    {
                        storageData = this.storage.LoadWithBackup();
                    }
                    catch (Exception e)
                    {
                        System.Diagnostics.Trace.TraceError("EventCollectionStatisticManager.LockedUpdate.Get - Scope item id [" + this.scopeItemId + "]: " + e);
                        if (!(e is System.IO.FileNotFoundException || e is System.IO.DirectoryNotFoundException))
                            return;
                    }
                    // Runs only after a successful load or a missing file. With a missing file the
                    // closure edits the empty, case-insensitive set, and the save then creates the
                    // file holding only this record.
                    updateAction(storageData);
                    // If the write fails, the storage restores the main file from the backup and
                    // rethrows; the outer catch traces the error.
                    this.storage.Save(storageData);
                }
                else System.Diagnostics.Trace.TraceError(string.Format("EventCollectionStatisticManager.LockedUpdate: unable lock file, scope item id [{0}], domain controller '{1}'", scopeItemId, domainControllerName));
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.TraceError("EventCollectionStatisticManager.LockedUpdate: " + string.Format("scope item id [{0}], domain controller '{1}' {2}", scopeItemId, domainControllerName, e));
            }
            finally
            {
                // Checked so that ExitWriteLock runs only when the lock reports a held write lock,
                // which is not the case after a timeout or an exception thrown before locking.
                if (accessLock != null && accessLock.IsWriteLock)
                {
                    accessLock.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// Overwrites the stored set with the caller's dictionary without loading first, so any
        /// record missing from it is dropped from the file. The previous main file becomes the
        /// backup.
        /// </summary>
        public void Save(Dictionary<string, DcEventCollectionStatistic> domainEventStatistic)
        {
            try
            {
                System.Diagnostics.Trace.TraceInformation($"EventCollectionStatisticManager.SaveEventStatistic.Get - Scope item id [{scopeItemId}]");
                if (this.accessLock == null) this.accessLock = this.CreateLockObject();
                if (this.accessLock.TryEnterWriteLock(EventCollectionStatisticManager.WriteLockTimeout))
                {
                    System.Diagnostics.Trace.TraceInformation($"EventCollectionStatisticManager.SaveEventStatistic.Write - Scope item id [{scopeItemId}]");
                    this.storage.Save(domainEventStatistic);
                }
                else
                {
                    System.Diagnostics.Trace.TraceInformation($"EventCollectionStatisticManager.SaveEventStatistic.Write.TimeOut - SCI [{scopeItemId}]");
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.TraceError($"EventCollectionStatisticManager.SaveEventStatistic - Scope item id [{this.scopeItemId}]: {e}");
            }
            finally
            {
                if (this.accessLock != null && this.accessLock.IsWriteLock) this.accessLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Returns the loaded set, or an empty case-insensitive set if reading both the main and
        /// the backup file fails; the error is traced, not thrown.
        /// </summary>
        public Dictionary<string, DcEventCollectionStatistic> Load()
        {
            Dictionary<string, DcEventCollectionStatistic> domainEventStatistic = EventCollectionStatisticStorage.CreateEmptyStatistic();
            try
            {
                System.Diagnostics.Trace.TraceInformation($"EventCollectionStatisticManager.GetEventStatistic.Get - Scope item id [{scopeItemId}]");
                if (this.accessLock == null) this.accessLock = this.CreateLockObject();
                this.accessLock.TryEnterReadLock(EventCollectionStatisticManager.ReadLockTimeout);
                domainEventStatistic = this.storage.LoadWithBackup();
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.TraceError("EventCollectionStatisticManager.GetEventStatistic " + string.Format(Properties.Resources.LogPlaceScopeIdMessage, scopeItemId, e));
            }
            finally
            {
                if (this.accessLock != null && this.accessLock.IsReadLock) this.accessLock.ExitReadLock();
            }
            return domainEventStatistic;
        }

        /// <summary>
        /// Releases any read or write lock this instance still holds before disposing the lock
        /// object.
        /// </summary>
        public void Dispose()
        {
            if (this.accessLock != null)
            {
                if (this.accessLock.IsReadLock)
                {
                    this.accessLock.ExitReadLock();
                }
                if (this.accessLock.IsWriteLock)
                {
                    this.accessLock.ExitWriteLock();
                }
                this.accessLock.Dispose();
            }
        }

        #endregion

        #region private

        private ReaderWriterResourceLock CreateLockObject()
        {
            return new ReaderWriterResourceLock(this.eventsLockName);
        }

        #endregion
    }
}
