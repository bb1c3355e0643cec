/*
 * Serves a value for a context by loading the stored source for that context and passing it
 * through the converter. Every Get loads again and nothing is cached. Both constructor arguments
 * are required.
 */
using System;
using Ellavan.Common.Sit.Storage;

namespace Ellavan.Common.Sit.Provider.Adapter
{
    public class ContextProviderStorageAdapter<TContext, T, TSource> : IProvider<TContext, T>
    {
        readonly IStorage<TContext, TSource> _target;
        readonly Func<TSource, T> _converter;

        public ContextProviderStorageAdapter(IStorage<TContext, TSource> target, Func<TSource, T> converter)
        {
            if (target == null) throw new ArgumentNullException(ExceptionStrings.Param_target);
            if (converter == null) throw new ArgumentNullException(ExceptionStrings.Param_converter);
            _target = target;
            _converter = converter;
        }

        public T Get(TContext context)
        {
            // Exceptions from the load or from the converter pass straight to the caller.
            return _converter(_target.Load(context));
        }
    }
}
