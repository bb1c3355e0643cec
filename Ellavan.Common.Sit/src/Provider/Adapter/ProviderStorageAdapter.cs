/*
 * Reads the single stored source on each Get and returns it through the converter, without
 * caching. A null storage or converter is rejected at construction.
 */
using System;
using Ellavan.Common.Sit.Storage;

namespace Ellavan.Common.Sit.Provider.Adapter
{
    public class ProviderStorageAdapter<T, TSource> : IProvider<T>
    {
        readonly IStorage<TSource> _target;
        readonly Func<TSource, T> _converter;

        public ProviderStorageAdapter(IStorage<TSource> target, Func<TSource, T> converter)
        {
            if (target == null) throw new ArgumentNullException(ExceptionStrings.Param_target);
            if (converter == null) throw new ArgumentNullException(ExceptionStrings.Param_converter);
            _target = target;
            _converter = converter;
        }

        public T Get()
        {
            return _converter(_target.Load());
        }
    }
}
