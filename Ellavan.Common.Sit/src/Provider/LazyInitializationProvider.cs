/*
 * Runs the factory once on the first Get, using double-checked locking on a private object. Later
 * calls return the stored result, even a null one.
 */
using System;

namespace Ellavan.Common.Sit.Provider
{
    public class LazyInitializationProvider<T> : IProvider<T>
    {
        T _instance;
        bool _isInited;
        readonly object _lock;
        readonly Func<T> _factoryFunc;

        public LazyInitializationProvider(Func<T> factoryFunc) : this()
        {
            _factoryFunc = factoryFunc;
        }

        LazyInitializationProvider()
        {
            _lock = new object();
        }

        public T Get()
        {
            if (!_isInited)
                lock (_lock)
                {
                    if (!_isInited)
                    {
                        _instance = _factoryFunc();
                        // The flag is set only after the factory returns, so a throwing factory is
                        // retried on the next call.
                        _isInited = true;
                    }
                }
            return _instance;
        }
    }
}
