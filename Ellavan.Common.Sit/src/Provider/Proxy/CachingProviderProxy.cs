/*
 * Proxies that remember the last successful result and hand it back when the target later throws.
 * The context version keeps one cached value per context in a dictionary, guards it with a lock,
 * and lets callers drop a context's entry with ClearCache. On failure the exception handler
 * receives the cached value, whether one exists, and the exception. The proxy then returns the
 * stale value or rethrows.
 */
using System;

namespace Ellavan.Common.Sit.Provider.Proxy
{
    public class CachingProviderProxy<T> : IProvider<T>
    {
        readonly IProvider<T> _target;
        readonly Action<T, bool, Exception> _exceptionHandler;
        bool _hasCache;
        T _cache;

        public CachingProviderProxy(IProvider<T> target, Action<T, bool, Exception> exceptionHandler)
        {
            Throw.IfNull(target, ExceptionStrings.Param_target);
            Throw.IfNull(exceptionHandler, ExceptionStrings.Param_exceptionHandler);
            _target = target;
            _exceptionHandler = exceptionHandler;
        }

        /// <summary>
        /// get result of target and cache it;
        /// if target fails return the cached result when it exists
        /// </summary>
        public T Get()
        {
            try
            {
                // Each success overwrites the cache, so it always holds the most recent good
                // value.
                _cache = _target.Get();
                _hasCache = true;
                return _cache;
            }
            catch (Exception e)
            {
                // Before any success, _cache is default(T) and _hasCache is false. An exception
                // thrown by the handler itself replaces the original one.
                _exceptionHandler(_cache, _hasCache, e);
                if (!_hasCache)
                    throw;
                return _cache;
            }
        }
    }

    public class CachingProviderProxy<TContext, T> : IProvider<TContext, T>
    {
        readonly IProvider<TContext, T> _target;
        readonly object _lock;
        readonly System.Collections.Generic.Dictionary<TContext, T> _cache;
        readonly Action<TContext, T, bool, Exception> _exceptionHandler;

        public CachingProviderProxy(IProvider<TContext, T> target, Action<TContext, T, bool, Exception> exceptionHandler)
        {
            Throw.IfNull(target, ExceptionStrings.Param_target);
            Throw.IfNull(exceptionHandler, ExceptionStrings.Param_exceptionHandler);
            _target = target;
            _exceptionHandler = exceptionHandler;
            _lock = new object();
            _cache = new System.Collections.Generic.Dictionary<TContext, T>();
        }

        /// <summary>
        /// get result of target for context and cache it;
        /// if target fails return the cached result for context when it exists
        /// </summary>
        public T Get(TContext context)
        {
            lock (_lock)
            {
                return InternalGet(context);
            }
        }

        /// <summary>
        /// Clear cache for context
        /// </summary>
        /// <param name="context"> context for cache</param>
        public void ClearCache(TContext context)
        {
            lock (_lock)
            {
                InternalClearCache(context);
            }
        }

        T InternalGet(TContext x)
        {
            try
            {
                // Example: Get("a") succeeds with 5 and caches it. If the target then throws for
                // "a", the handler gets ("a", 5, true, e) and 5 is returned. For a never-cached
                // "b", it gets ("b", default, false, e) and the exception is rethrown.
                _cache[x] = _target.Get(x);
                return _cache[x];
            }
            catch (Exception e)
            {
                T tmpCache;
                var hasCache = _cache.TryGetValue(x, out tmpCache);
                _exceptionHandler(x, tmpCache, hasCache, e);
                if (!hasCache)
                    throw;
                return tmpCache;
            }
        }

        void InternalClearCache(TContext x)
        {
            // Clearing a context that has no entry does nothing.
            if (_cache.ContainsKey(x))
                _cache.Remove(x);
        }
    }
}
