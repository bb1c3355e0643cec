/*
 * Keeps each host item's collect status in a dictionary supplied by the caller, and reports
 * Unknown for items never set or already cleared. Set, clear and map snapshot calls run inside an
 * AutoLock on the shared lock policy. Each of these public methods delegates to a private Internal
 * method that is only called while that lock is held. GetStatus reads the dictionary without
 * taking the lock.
 */
namespace Ellavan.O365.Spa.Sit.Collect.Manager
{
    using System.Collections.Generic;

    using Ellavan.Spa.Common;
    using Ellavan.Spa.Common.Core.Configurations;

    internal class InMemoryItemStatusProvider : IItemCollectStatusProvider
    {
        private readonly IDictionary<HostItemKey, ItemCollectStatus> _dictionary;

        private readonly ILockPolicy _lockPolicy;

        public InMemoryItemStatusProvider(IDictionary<HostItemKey, ItemCollectStatus> dictionary, ILockPolicy lockPolicy)
        {
            _dictionary = Throw.IfNullElseReturn(dictionary, nameof(dictionary));

            _lockPolicy = Throw.IfNullElseReturn(lockPolicy, nameof(lockPolicy));
        }

        public ItemCollectStatus GetStatus(HostItemKey context)
        {
            // This lookup takes no lock, so it can run at the same time as a locked write from
            // another caller.
            if (_dictionary.TryGetValue(context, out var status))
            {
                return status;
            }

            return ItemCollectStatus.Unknown;
        }

        public void SetStatus(HostItemKey context, ItemCollectStatus status)
        {
            using (new AutoLock(_lockPolicy))
            {
                SetStatusInternal(context, status);
            }
        }

        private void SetStatusInternal(HostItemKey context, ItemCollectStatus status)
        {
            // Updates the value in place when the key exists and adds it otherwise, so setting the
            // same item twice replaces its status instead of hitting Add's duplicate-key rule.
            if (_dictionary.ContainsKey(context))
            {
                _dictionary[context] = status;
                return;
            }

            _dictionary.Add(context, status);
        }

        public void ClearStatus(HostItemKey context)
        {
            using (new AutoLock(_lockPolicy))
            {
                ClearStatusInternal(context);
            }
        }

        private void ClearStatusInternal(HostItemKey context)
        {
            // Removing a key that is not present simply returns false for standard dictionaries,
            // so clearing an unknown item does nothing.
            _dictionary.Remove(context);
        }

        public IDictionary<HostItemKey, ItemCollectStatus> GetItemsStatusMap()
        {
            using (new AutoLock(_lockPolicy))
            {
                return GetItemsStatusMapInternal();
            }
        }

        private IDictionary<HostItemKey, ItemCollectStatus> GetItemsStatusMapInternal()
        {
            // The read-only result is built while GetItemsStatusMap holds the lock, so it cannot
            // be built halfway through a set or clear.
            return _dictionary.ToReadOnlyDictionary();
        }
    }
}
