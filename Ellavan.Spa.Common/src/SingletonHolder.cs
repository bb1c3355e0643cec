// Written from its caller (171 InstanceContainer<T>.GetInstance: SingletonHolder<T, MultithreadedModel<
// ClassLevelLockPolicy<T>>, CreationUsingNew<T>>.GetInstance()): the product's singleton holder and its
// policies, missing from the tree.
using Ellavan.Common.Sit.CreationPolicy;
using Ellavan.Common.Sit.LockPolicy;

namespace Ellavan.Spa.Common
{
    /// <summary>
    /// Holds one T per closed type: the first GetInstance creates it with TCreationPolicy under a lock
    /// of TThreadingModel; later calls return the same object.
    /// </summary>
    public static class SingletonHolder<T, TThreadingModel, TCreationPolicy>
        where T : class
        where TThreadingModel : IThreadingModel, new()
        where TCreationPolicy : ICreationPolicy<T>, new()
    {
        private static readonly ILockPolicy LockPolicy = new TThreadingModel().CreateLockObject();
        private static volatile T instance;

        public static T GetInstance()
        {
            if (instance == null)
            {
                using (new AutoLock(LockPolicy))
                {
                    if (instance == null)
                        instance = new TCreationPolicy().Create();
                }
            }

            return instance;
        }
    }

    /// <summary>One monitor lock shared by every ClassLevelLockPolicy of the same T.</summary>
    public class ClassLevelLockPolicy<T> : ILockPolicy
    {
        private static readonly MonitorResourceLock ClassLock = new MonitorResourceLock();

        public void Lock() => ClassLock.Lock();

        public void Unlock() => ClassLock.Unlock();
    }

    /// <summary>Creates each T with its parameterless constructor.</summary>
    public class CreationUsingNew<T> : ICreationPolicy<T>
        where T : new()
    {
        public T Create() => new T();
    }
}
