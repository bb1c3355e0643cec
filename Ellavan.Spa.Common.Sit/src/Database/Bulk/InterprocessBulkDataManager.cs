/*
 * Coordinates a bulk stage for each object id across processes. A shared named mutex guards a
 * persistent keyed collection that maps each id to the Guids of the contexts currently inside the
 * stage. Each context also holds its own Global named mutex for as long as it stays in. Entering
 * loads the list, prunes contexts whose mutex can be taken or is abandoned, adds a new Guid, runs
 * the callback and saves. Leaving releases the context mutex, prunes again and runs the exit
 * callback once the list is empty; the shared mutex is closed only after disposal with an empty
 * collection.
 */
using Common.Logging;
using Ellavan.Spa.Common.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Ellavan.Spa.Common.Sit.Database.Bulk
{

    internal class InterprocessBulkDataManager<T> : IBulkManager<T>, IDisposable
    {
        readonly string _mutexName;
        /// <summary>
        /// Every process that builds a manager with the same name opens this same mutex, so all
        /// reads and writes of the collection are serialized machine-side.
        /// </summary>
        readonly Mutex _bulkManagerResourceMutex;
        /// <summary>
        /// Shared between processes; each read below goes through Load first and each change ends
        /// with Save, both while the shared mutex is held.
        /// </summary>
        readonly IPersistentKeyedCollection<T, List<Guid>> _contextIdListRepository;
        /// <summary>
        /// Set once the collection was found empty after disposal; it keeps DeleteResources from
        /// closing the shared mutex a second time.
        /// </summary>
        bool _repositoryDeleted;
        bool _disposed;

        static readonly ILog _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// No-op exit callback, used when an initiator is disposed instead of being left
        /// explicitly.
        /// </summary>
        static Action Stub = () => { /* Actually empty */ };

        public InterprocessBulkDataManager(string mutexName, IPersistentKeyedCollection<T, List<Guid>> contextIdListRepository)
        {
            this._mutexName = Throw.IfNullOrEmptyElseReturn(mutexName, "Object mutex name is null or empty");
            this._contextIdListRepository = Throw.IfNullElseReturn(contextIdListRepository, "Context cache repository is null");
            // initiallyOwned is false, so the constructor never blocks; if another process already
            // created a mutex with this name, the same kernel object is opened.
            this._bulkManagerResourceMutex = new Mutex(false, mutexName);
        }

        public IBulkInitiator GetBulkInitiator(T id)
        {
            Reject_IfDisposed();

            return new InterprocessBulkInitiator(id, this);
        }

        public void Dispose()
        {
            // The flag is set first because DeleteResources acts only once disposed. If other
            // contexts are still listed, the mutex stays open and the last initiator to leave
            // retries the cleanup.
            this._disposed = true;
            DeleteResources();
        }

        void Reject_IfDisposed()
        {
            if (_disposed == true)
            {
                throw new ObjectDisposedException(null);
            }
        }

        void DeleteResources()
        {
            if (this._disposed && !this._repositoryDeleted)
            {
                using (var autoMutexLock = new AutoMutexLock(_bulkManagerResourceMutex))
                {
                    // No entries means no object is in a bulk stage in any context recorded here.
                    if (this._contextIdListRepository.Count <= 0)
                    {
                        this._repositoryDeleted = true;
                    }
                }
                if (this._repositoryDeleted)
                {
                    _bulkManagerResourceMutex.Close();
                }
            }
        }

        #region BulkInitiator

        /// <summary>
        /// Registers one context Guid per bulk stage for one object id; _isInBulkStage keeps
        /// repeated InitBulk or DeinitBulk calls on the same initiator from registering or removing
        /// it twice.
        /// </summary>
        sealed class InterprocessBulkInitiator : IBulkInitiator
        {
            readonly T _objectId;
            readonly InterprocessBulkDataManager<T> _bulkManager;
            bool _isInBulkStage;
            bool _disposed;
            /// <summary>
            /// Owned from entry until exit; while it is owned, other processes cannot take it and
            /// so treat this Guid as alive.
            /// </summary>
            Mutex _contextMutex;
            Guid _currentContextId;

            public InterprocessBulkInitiator(T objectId, InterprocessBulkDataManager<T> bulkManager)
            {
                _objectId = objectId;
                _bulkManager = bulkManager;
            }

            public void InitBulk(Action onFirstEnter)
            {
                // Passing true also rejects when the manager itself is disposed, so no new stage
                // starts after disposal.
                Reject_IfDisposed_OrInDifferentBulkStage(true);

                if (_isInBulkStage)
                {
                    onFirstEnter();

                    return;
                }

                // State is checked again after the shared mutex is acquired, since another thread
                // may have entered while this one waited.
                using (var autoMutexLock = new AutoMutexLock(_bulkManager._bulkManagerResourceMutex))
                {
                    Reject_IfDisposed_OrInDifferentBulkStage(true);

                    if (_isInBulkStage)
                    {
                        onFirstEnter();

                        return;
                    }

                    try
                    {
                        InitProcessInBulkCache(onFirstEnter);
                    }
                    finally
                    {
                        // Set in finally, so the initiator counts as entered even if the callback
                        // or the save threw.
                        this._isInBulkStage = true;
                    }
                }
            }

            public void DeinitBulk(Action onLastExit)
            {
                // Passing false skips the manager-disposed check, so contexts can still leave
                // after the manager was disposed.
                Reject_IfDisposed_OrInDifferentBulkStage(false);

                if (!_isInBulkStage)
                {
                    return;
                }

                using (var autoMutexLock = new AutoMutexLock(_bulkManager._bulkManagerResourceMutex))
                {
                    Reject_IfDisposed_OrInDifferentBulkStage(false);

                    if (!_isInBulkStage)
                    {
                        return;
                    }

                    try
                    {
                        DeinitProcessInBulkCache(onLastExit);
                    }
                    finally
                    {
                        this._isInBulkStage = false;
                    }
                }


                // Runs after the shared mutex is released; it closes that mutex once the manager
                // is disposed and no object has a listed context.
                _bulkManager.DeleteResources();
            }

            void InitProcessInBulkCache(Action onFirstEnter)
            {
                var currentContextId = Guid.Empty;
                var contextList = LoadContextIdList();
                // Prunes contexts left behind by processes that ended without leaving, before
                // adding this one.
                RemoveDeadProcessesData(contextList);
                contextList.Add(_currentContextId = currentContextId = Guid.NewGuid());
                _logger.Info(string.Format("Object - {0}, process - enter bulk stage", this._objectId));
                // Runs before the save, so if the callback throws, the new Guid is never written.
                onFirstEnter();
                SaveContextIdList(contextList);

                // Taken while the shared mutex is still held, so no other process can prune the
                // new Guid between the save and this acquisition.
                _contextMutex = CreateProcessContextMutex(_currentContextId);
                _contextMutex.WaitOne();
            }

            void DeinitProcessInBulkCache(Action onLastExit)
            {
                // ReleaseMutex has to run on the thread that called WaitOne in InitBulk; .NET
                // throws ApplicationException otherwise.
                this._contextMutex.ReleaseMutex();
                this._contextMutex.Close();
                var contextList = LoadContextIdList();
                contextList.Remove(_currentContextId);
                RemoveDeadProcessesData(contextList);

                // Example: the list holds A and B, and this context is A. Removing A leaves B; if
                // B's mutex can be taken, B is pruned, the count reaches zero and onLastExit runs.
                if (contextList.Count == 0)//last process
                {
                    _logger.Info(string.Format("Object - {0}, process - exit bulk stage", this._objectId));
                    onLastExit();
                }

                SaveContextIdList(contextList);
            }

            List<Guid> LoadContextIdList()
            {
                this._bulkManager._contextIdListRepository.Load();
                // An id with no saved entry yields a new empty list.
                return this._bulkManager._contextIdListRepository.TryGetValue(this._objectId, out var result) ? result : new List<Guid>();
            }

            /// <summary>
            /// A context counts as dead when its mutex can be taken at once (no owner) or WaitOne
            /// reports it abandoned; a live owner makes WaitOne(0) return false and the Guid stays.
            /// </summary>
            bool RemoveDeadProcessesData(List<Guid> ids)
            {
                var hasIdListChanged = false;
                // Iterates a copy because the loop removes from ids.
                foreach (var id in ids.ToList())
                {
                    try
                    {
                        using (var contextMutex = CreateProcessContextMutex(id))
                        {
                            if (contextMutex.WaitOne(0))
                            {
                                ids.Remove(id);
                                hasIdListChanged = true;
                            }
                        }
                    }
                    catch (AbandonedMutexException)
                    {
                        ids.Remove(id);
                        hasIdListChanged = true;
                    }
                }

                return hasIdListChanged;
            }

            void SaveContextIdList(List<Guid> idList)
            {
                // An empty list removes the id instead of storing it, so Count falls to zero once
                // no object is in a bulk stage, which DeleteResources checks.
                if (idList.Count != 0)
                {
                    this._bulkManager._contextIdListRepository.Add(this._objectId, idList);
                }
                else
                {
                    this._bulkManager._contextIdListRepository.Remove(this._objectId);
                }
                this._bulkManager._contextIdListRepository.Save();
            }

            Mutex CreateProcessContextMutex(Guid contextId)
            {
                // The Global prefix places the mutex in the machine-wide namespace, so contexts in
                // other sessions resolve the same name, built from the manager's mutex name and
                // the context Guid.
                var mutex = new Mutex(false, string.Format(@"Global\{0}-{1}", this._bulkManager._mutexName, contextId));

                return mutex;
            }

            void IDisposable.Dispose()
            {
                // Disposing leaves the stage with a no-op exit callback.
                this.DeinitBulk(InterprocessBulkDataManager<T>.Stub);
            }

            void Reject_IfDisposed_OrInDifferentBulkStage(bool bulkStage)
            {
                if (_disposed == true)
                {
                    throw new ObjectDisposedException(null);
                }

                if (bulkStage)
                {
                    _bulkManager.Reject_IfDisposed();
                }
            }

        }
        #endregion
    }
}
