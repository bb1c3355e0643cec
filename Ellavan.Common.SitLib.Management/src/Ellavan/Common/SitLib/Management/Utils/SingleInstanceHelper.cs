/*
 * Named cross-process locks built on SingleInstance. The SitMutex.Lock overloads build a name,
 * either the given one or theme, audited system id and SIT_MUTEX joined by underscores, and turn
 * it into a global wait handle name. They then either poll once a second until the lock is taken
 * or cancellation is requested, or try once without waiting. SingleInstanceWrapper adds tracing
 * around acquiring and releasing, and SingleInstaceCollection releases a group of locks taken
 * together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Ellavan.Common.Services.Threading;

namespace Ellavan.Common.SitLib.Management.Utils
{
    public class SingleInstaceCollection : IDisposable
    {
        /// <summary>
        /// Dispose releases each wrapper and ignores any failure, so one failed release does not
        /// leave the rest held; the list is then dropped, so a second call does nothing.
        /// </summary>
        IEnumerable<SingleInstanceWrapper> _items;

        public SingleInstaceCollection(IEnumerable<SingleInstanceWrapper> instances)
        {
            _items = instances;
        }

        public void Dispose()
        {
            if (_items != null)
            {
                foreach (var item in _items)
                {
                    try
                    {
                        item.Dispose();
                    }
                    catch { }
                }
            }
            _items = null;
        }
    }

    public class SingleInstanceWrapper : SingleInstance, IDisposable
    {
        public SingleInstanceWrapper(string instanceId) : base(instanceId)
        {
        }

        public new string InstanceId
        {
            get { return base.InstanceId;}
        }

        public new WaitHandle WaitHandle
        {
            get { return base.WaitHandle; }
        }

        /// <summary>
        /// This hides the base Dispose, so the traced release runs through using blocks and wrapper
        /// references, but not when called through a SingleInstance reference.
        /// </summary>
        public new void Dispose()
        {
            base.Dispose();
            VerboseTracer.Trace("Release mutex " + InstanceId + ".");
        }

        public new bool TryMakeSingleInstance(TimeSpan timeout)
        {
            // Only affects the trace text; the timeout itself is passed on unchanged.
            var infinite = (timeout == TimeSpanTimeout.InfiniteTimeSpan);

            VerboseTracer.Trace($"Create mutex {InstanceId} (infinite wait: {infinite}).");
            var result = base.TryMakeSingleInstance(timeout);
            if (result)
            {
                VerboseTracer.Trace("Created mutex " + InstanceId + ".");
            }
            return result;
        }
    }

    public partial class SitMutex
    {
        /// <summary>
        /// The audited system id alone is the lock name, and the call waits until the lock is held
        /// or cancellation is requested.
        /// </summary>
        public static SingleInstanceWrapper LockSitConfigurationUpdate(string auditedSystemId, CancellationToken cancellationToken)
        {
            return Lock(auditedSystemId, cancellationToken);
        }

        public static SingleInstanceWrapper Lock(string theme, string auditedSystemId, CancellationToken cancellationToken)
        {
            bool wait = true;
            return Lock(theme, auditedSystemId, cancellationToken, ref wait);
        }

        public static SingleInstanceWrapper Lock(string theme, string auditedSystemId, CancellationToken cancellationToken, ref bool wait)
        {
            return Lock($"{theme}_{auditedSystemId}_{SIT_MUTEX}", cancellationToken, ref wait);
        }

        public static SingleInstanceWrapper Lock(string name, CancellationToken cancellationToken)
        {
            bool wait = true;
            return Lock(name, cancellationToken, ref wait);
        }

        public static SingleInstaceCollection Lock(IEnumerable<string> names, CancellationToken cancellationToken)
        {
            string prevName = null;
            List<SingleInstanceWrapper> instances = new List<SingleInstanceWrapper>();
            try
            {
                // Distinct stops one call from locking the same name twice; if any lock throws,
                // for example on cancellation, the ones already taken are released before the
                // exception is rethrown.
                foreach (var name in names.Distinct())
                {
                        prevName = name;
                        bool wait = true;
                        instances.Add(Lock(prevName, cancellationToken, ref wait));
                }
            }
            catch
            {
                new SingleInstaceCollection(instances).Dispose();
                throw;
            }

            return new SingleInstaceCollection(instances);
        }

        public static SingleInstanceWrapper Lock(string name, CancellationToken cancellationToken, ref bool wait)
        {
            bool shouldWait = wait;
            // In kernel object names a backslash separates namespaces, so "A\B" becomes "A-B"
            // before the global name is built.
            SingleInstanceWrapper instance = new SingleInstanceWrapper(SynchronizationHelper.CreateGlobalWaitHandleName(name.Replace('\\', '-')));

            if (shouldWait)
            {
                bool locked;
                // Each try waits at most one second, so cancellation is checked at least once a
                // second; the loop only ends with the lock held, leaving wait true.
                do
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    locked = instance.TryMakeSingleInstance(TimeSpan.FromSeconds(1));
                } while (!(wait = locked));                
            }
            else
            {
                // One immediate try, with wait reporting whether it worked; the wrapper is
                // returned either way, so the caller checks wait and still disposes it.
                wait = instance.TryMakeSingleInstance(TimeSpan.Zero);
            }
            return instance;
        }
    }
}
