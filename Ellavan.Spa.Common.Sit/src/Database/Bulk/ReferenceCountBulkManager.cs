/*
 * Reference-counts bulk stages per object id inside one process. Each initiator adds one reference
 * on its first InitBulk and drops it on DeinitBulk. The move to a count of one runs the enter
 * callback; the move to zero runs the exit callback and removes the id. A per-object context lock
 * serializes an object's enter and exit, while the separate lock policy guards the shared count
 * dictionary.
 */
using Common.Logging;
using System;
using System.Collections.Generic;

namespace Ellavan.Spa.Common.Sit.Database.Bulk
{
    internal partial class ReferenceCountBulkManager<T> : IBulkManager<T>
    {
        readonly ILockPolicy _Lock;
        readonly ILog _logger;
        /// <summary>
        /// Holds only ids whose count is above zero; entries are removed when they reach zero.
        /// </summary>
        readonly Dictionary<T, int> _objectReferenceCount;
        readonly MonitorResourceContextLock<T> _monitorContextLock = new MonitorResourceContextLock<T>();

        public ReferenceCountBulkManager(ILockPolicy Lock, ILog logger)
            : this()
        {
            this._Lock = Throw.IfNullElseReturn(Lock, "Object monitor is null");
            this._logger = Throw.IfNullElseReturn(logger, "Logger is null");
        }

        ReferenceCountBulkManager()
        {
            this._objectReferenceCount = new Dictionary<T, int>();
        }

        public IBulkInitiator GetBulkInitiator(T objectId)
        {
            return new ReferenceCountInitiator<T>(this, objectId);
        }

        int AddReferenceCount(T id)
        {
            using (var _Lock = new AutoLock(this._Lock))
            {
                if (!_objectReferenceCount.ContainsKey(id))
                {
                    _objectReferenceCount.Add(id, 0);
                }
                // Example: a missing id starts at 0 and this returns 1, which the initiator treats
                // as the first entry.
                return _objectReferenceCount[id] = _objectReferenceCount[id] + 1;
            }
        }

        int RemoveReferenceCount(T id)
        {
            using (var autoLock = new AutoLock(_Lock))
            {
                // The indexer throws KeyNotFoundException for an id with no entry; DeinitBulk only
                // calls this after its own InitBulk added one.
                var referenceCount = _objectReferenceCount[id] = _objectReferenceCount[id] - 1;
                if (referenceCount <= 0)
                {
                    // Removing the id means a later InitBulk starts again from 1 and runs
                    // onFirstEnter again.
                    _objectReferenceCount.Remove(id);
                }
                return referenceCount;
            }
        }

        sealed partial class ReferenceCountInitiator<T1> : IBulkInitiator
        {
            readonly T1 _objectId;
            readonly ReferenceCountBulkManager<T1> _bulkManager;
            /// <summary>
            /// Ensures one initiator contributes at most one reference, however often InitBulk is
            /// called.
            /// </summary>
            bool _isInBulkStage;
            bool _disposeStage;

            static Action Stub = () => { };

            public ReferenceCountInitiator(ReferenceCountBulkManager<T1> bulkManager, T1 objectId)
            {
                this._bulkManager = bulkManager;
                this._objectId = objectId;
            }

            public void InitBulk(Action onFirstEnter)
            {
                using (var autoLock = new AutoContextLock<T1>(_bulkManager._monitorContextLock, _objectId))
                {
                    if (!_isInBulkStage)
                    {
                        this._isInBulkStage = true;
                        if (_bulkManager.AddReferenceCount(_objectId) == 1)
                        {
                            _bulkManager._logger.DebugFormat("Reference Count. Object - {0}, process - enter bulk stage", this._objectId);
                            // Runs only on the first entry for the id, inside the per-object lock.
                            onFirstEnter();
                        }
                    }
                }
            }
            public void DeinitBulk(Action onLastExit)
            {
                if (_isInBulkStage)
                {
                    // Cleared before taking the lock, so a second DeinitBulk on this initiator
                    // does nothing.
                    this._isInBulkStage = false;
                    using (var autoLock = new AutoContextLock<T1>(_bulkManager._monitorContextLock, _objectId))
                    {
                        // Zero means no other initiator holds this object. The per-object lock
                        // keeps a concurrent InitBulk for the same id from running between the
                        // decrement and onLastExit.
                        if (_bulkManager.RemoveReferenceCount(_objectId) == 0)
                        {
                            onLastExit();
                            _bulkManager._logger.DebugFormat("Reference Count. Object - {0}, process - leave bulk", this._objectId);
                        }
                    }
                }
            }
        }
    }
}
