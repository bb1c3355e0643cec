/*
 * Creates the disposable instance on the first Get and returns the same instance afterwards. It
 * takes the lock policy so that concurrent first calls run the factory only once.
 */
using System;
using Ellavan.Common.Sit.LockPolicy;

namespace Ellavan.Common.Sit.Provider
{
    public partial class LazyInitializationDisposableProvider<T> : IProvider<T>, IDisposable
        where T : IDisposable
    {
        readonly Func<T> _factoryFunc;
        readonly ILockPolicy _lockPolicy;
        T _instance;
        bool _isDisposed;
        bool _isInited;

        public LazyInitializationDisposableProvider(Func<T> factoryFunc, ILockPolicy lockPolicy)
        {
            _factoryFunc = Throw.IfNullElseReturn(factoryFunc, ExceptionStrings.Param_FactoryFunc);
            _lockPolicy = Throw.IfNullElseReturn(lockPolicy, ExceptionStrings.Param_lockPolicy);
        }

        public T Get()
        {
            if (_isDisposed)
                throw new ObjectDisposedException(null);

            if (!_isInited)
                using (new AutoLock(_lockPolicy))
                {
                    // Both flags are checked again under the lock because another thread may have
                    // changed them between the first check and taking the lock.
                    if (_isDisposed)
                        throw new ObjectDisposedException(null);

                    if (!_isInited)
                    {
                        _instance = _factoryFunc();
                        // The flag is set only after the factory returns, so if the factory
                        // throws, the next Get tries again.
                        _isInited = true;
                    }
                }
            return _instance;
        }
    }
}
