using System;
using Ellavan.Common.Sit.LockPolicy;

namespace Ellavan.Common.Sit.Provider
{
    // Written from its callers (126's snapshot writer caches build it from the factory alone): the
    // provider with a lock of its own, a monitor over this instance.
    public partial class LazyInitializationDisposableProvider<T>
    {
        public LazyInitializationDisposableProvider(Func<T> factoryFunc)
            : this(factoryFunc, new MonitorResourceLock())
        {
        }
    }
}
