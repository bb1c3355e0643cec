/*
 * Registry of instances of T; GetInstance asks SingletonHolder for the shared container of this
 * closed type. Registration, removal and snapshot reads all run under a private monitor lock.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Common.Logging;
using Ellavan.Spa.Common;

namespace Ellavan.Spa.Services.SpaService
{
    internal class InstanceContainer<T>
    {
        static readonly ILog Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Returns a list copied under the lock, so callers can enumerate it while other threads
        /// register or unregister.
        /// </summary>
        public IEnumerable<T> GetRegisteredInstances()
        {
            var instances = Utils.ExecuteWithLock(lockPolicy, CreateCopy);
            return instances;
        }

        List<T> CreateCopy()
        {
            var instances = registeredInstances.ToList();
            return instances;
        }

        public void Register(T instance)
        {
            Logger.DebugFormat(CultureInfo.InvariantCulture, "Register instance {0}.", typeof(T));
            // The backing HashSet ignores a duplicate registration, and unregistering an instance
            // that is not registered does nothing.
            Utils.ExecuteWithLock(lockPolicy, () => registeredInstances.Add(instance));
        }

        public void Unregister(T instance)
        {
            Logger.DebugFormat(CultureInfo.InvariantCulture, "Unregister instance {0}.", typeof(T));
            Utils.ExecuteWithLock(lockPolicy, () => registeredInstances.Remove(instance));
        }

        public static InstanceContainer<T> GetInstance()
        {
            return SingletonHolder<InstanceContainer<T>, MultithreadedModel<ClassLevelLockPolicy<InstanceContainer<T>>>, CreationUsingNew<InstanceContainer<T>>>.GetInstance();
        }

        /// <summary>
        /// Whether two instances count as the same follows T's default equality comparer.
        /// </summary>
        private readonly HashSet<T> registeredInstances = new HashSet<T>();
        private readonly ILockPolicy lockPolicy = new MonitorResourceLock();
    }
}
