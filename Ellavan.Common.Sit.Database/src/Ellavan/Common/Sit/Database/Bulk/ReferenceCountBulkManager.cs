/*
 * Reference-counts bulk scopes per context, so a setup action runs only when the first scope for a
 * context opens, and a teardown action only when the last one closes. Each BulkInitiator from
 * GetBulkInitiator calls IncBulkCount in InitBulk and DecBulkCount in DeinitBulk. The shared
 * syncBulkCount dictionary is guarded by the lock policy, while each init or deinit step also
 * holds _bulkLock for its context.
 */
#region

using System;
using System.Collections.Generic;
using Ellavan.Common.Sit.LockPolicy;
using Ellavan.Common.Sit.Tracer;

#endregion

namespace Ellavan.Common.Sit.Database.Bulk
{
    public class ReferenceCountBulkManager<T> : IBulkManager<T>
    {
        private readonly ILockPolicy lockPolicy;
        private readonly ITracer tracer;
        /// <summary>
        /// Open scope count per context; an entry stays only while its count is above zero.
        /// </summary>
        private readonly Dictionary<T, int> syncBulkCount;

        public ReferenceCountBulkManager(ILockPolicy lockPolicy, ITracer tracer) : this()
        {
            this.lockPolicy = Throw.IfNullElseReturn(lockPolicy, "lockPolicy");
            this.tracer = Throw.IfNullElseReturn(tracer, "tracer");
        }
        /// <summary>
        /// Taken by InitBulk and DeinitBulk, keyed by context, around both the count change and the
        /// action that change triggers.
        /// </summary>
        readonly MonitorResourceLock<T> _bulkLock = new MonitorResourceLock<T>();

        /// <summary>
        /// Chained from the public constructor so the dictionary exists before the dependencies are
        /// stored.
        /// </summary>
        private ReferenceCountBulkManager()
        {
            syncBulkCount = new Dictionary<T, int>();
        }

        public IBulkInitiator GetBulkInitiator(T context)
        {
            return new BulkInitiator(this, context);
        }


        private int IncBulkCount(T context)
        {
            using (var lockk = new AutoLock(lockPolicy))
            {
                if (!syncBulkCount.ContainsKey(context))
                {
                    syncBulkCount.Add(context, 0);
                }

                // A missing context starts at 0, so the first call returns 1.
                return syncBulkCount[context] = syncBulkCount[context] + 1;
            }
        }

        private int DecBulkCount(T context)
        {
            using (var lockk = new AutoLock(lockPolicy))
            {
                int count;
                // Returns the decremented count; at 0 or below the entry is removed, so a later
                // IncBulkCount starts again from 1. The context must be present, or the Dictionary
                // indexer throws KeyNotFoundException.
                return (count = (syncBulkCount[context] = syncBulkCount[context] - 1)) > 0
                    ? count
                    : ((Func<int>)(() =>
                    {
                        syncBulkCount.Remove(context);
                        return count;
                    }))();
            }
        }

        private sealed class BulkInitiator : IBulkInitiator
        {
            private readonly T context;
            private readonly ReferenceCountBulkManager<T> manager;
            /// <summary>
            /// Set by InitBulk and cleared by DeinitBulk, so one initiator adds at most one count.
            /// A repeated InitBulk, or a DeinitBulk with no InitBulk before it, changes nothing.
            /// </summary>
            private bool inInitialization;
            private bool bulkContextDisposed;

            public BulkInitiator(ReferenceCountBulkManager<T> manager, T context)
            {
                this.manager = manager;
                this.context = context;
            }

            public void InitBulk(Action initializer)
            {
                using (var autoLock = new AutoLock<T>(this.manager._bulkLock, this.context))
                {
                    if (!inInitialization)
                    {
                        inInitialization = true;

                        // A result of 1 means this is the first entry for the context, so only
                        // that entry is traced and runs the setup.
                        if (manager.IncBulkCount(context) == 1)
                        {
                            manager.tracer.Debug(string.Format("BulkContext({0}): entering initialization.", context));
                            // Runs only on the first entry for the context, inside the per-context
                            // lock.
                            initializer();
                        }
                    }
                }
            }

            // Lost from the decompiled tree: disposing ends this initiator's bulk scope (IBulkInitiator)
            // with no teardown action of its own.
            public void Dispose() => DeinitBulk(() => { });

            public void DeinitBulk(Action initializer)
            {
                if (inInitialization)
                {
                    inInitialization = false;
                    using (var autoLock = new AutoLock<T>(this.manager._bulkLock, this.context))
                    {
                        // Example: two initiators on one context reach counts 1 then 2 in
                        // InitBulk, so only the first runs setup. Their DeinitBulk calls give 1
                        // then 0, so only the last runs its action.
                        if (manager.DecBulkCount(context) == 0)
                        {
                            initializer();
                            manager.tracer.Debug(string.Format("BulkContext({0}): exiting initialization.", context));
                        }
                    }
                }
            }
        }
    }
}
