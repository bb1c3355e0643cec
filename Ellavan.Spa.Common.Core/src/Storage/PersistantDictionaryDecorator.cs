/*
 * Exposes a persistent keyed collection as context storage, with the context serving as the key;
 * Load and Save each hold an AutoLock on the collection for their whole work, so the lookup, or
 * the add followed by the save, runs as one step.
 */
namespace Ellavan.Spa.Common.Core.Storage
{
    using Ellavan.Spa.Common.Data;
    using Ellavan.Spa.Common.Storage;

    public class PersistantDictionaryDecorator<TContext, TItem> : IContextStorage<TContext, TItem>
    {
        private readonly IPersistentKeyedCollection<TContext, TItem> _target;

        public PersistantDictionaryDecorator(IPersistentKeyedCollection<TContext, TItem> target)
        {
            _target = Throw.IfNullElseReturn(target, nameof(target));
        }

        #region IContextStorage<TContext, TItem> implementation

        public TItem Load(TContext context)
        {
            TItem item = default;

            using (new AutoLock(_target))
            {
                // The result of TryGetValue is ignored, so a key that is not found gives
                // default(TItem), for example null for a reference type.
                _target.TryGetValue(context, out item);
            }

            return item;
        }

        public void Save(TItem instance, TContext context)
        {
            using (new AutoLock(_target))
            {
                _target.Add(context, instance);
                _target.Save();
            }
        }

        #endregion
    }
}
