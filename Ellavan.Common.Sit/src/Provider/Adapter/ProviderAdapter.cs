/*
 * Turns a context provider into a context-free one by always asking the target with the context
 * fixed at construction; that context is not checked and may be null.
 */
using System;

namespace Ellavan.Common.Sit.Provider.Adapter
{
    public class ProviderAdapter<TContext, T> : IProvider<T>
    {
        readonly TContext _context;
        readonly IProvider<TContext, T> _target;

        public ProviderAdapter(IProvider<TContext, T> target, TContext context)
        {
            _target = target ?? throw new ArgumentNullException(ExceptionStrings.Param_target);
            _context = context;
        }

        public T Get()
        {
            return _target.Get(_context);
        }
    }
}
