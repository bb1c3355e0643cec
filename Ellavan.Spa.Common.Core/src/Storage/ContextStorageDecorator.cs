/*
 * Adapts a context-keyed storage to the context-free IStorage<T> contract by fixing one context at
 * construction, so that Load and Save forward to the target with that same context each time.
 */
namespace Ellavan.Spa.Common.Core.Storage
{
    using System;

    using Ellavan.Spa.Common.Data;
    using Ellavan.Spa.Common.Loader;
    using Ellavan.Spa.Common.Saver;
    using Ellavan.Spa.Common.Storage;

    public class ContextStorageDecorator<C, T> : IStorage<T>
    {
        private readonly IContextStorage<C, T> _target;
        private readonly C _context;

        public ContextStorageDecorator(IContextStorage<C, T> target, C context)
        {
            // Only the target is checked; a null context is kept and passed on to the target
            // unchanged.
            if (target == null)
            {
                throw new ArgumentNullException(nameof(target));
            }

            _target = target;
            _context = context;
        }

        #region IStorage<T> implementation

        public T Load()
        {
            return _target.Load(_context);
        }

        public void Save(T instance)
        {
            _target.Save(instance, _context);
        }

        #endregion
    }
}
