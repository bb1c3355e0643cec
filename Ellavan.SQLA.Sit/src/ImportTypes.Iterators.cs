// The halves of the importer's iterator classes that were lost from Ellavan.SQLA.Sit: their Dispose
// (which releases the source enumerator a suspended iteration holds, as the compiler-made iterators
// do), and the whole of CollectionEnumerable, written after ChildEntriesEnumerator, which asks the
// same template checks (AccessCheckBase.QueryRules) for one scope.
// The iterators whose MoveNext was lost and whose sequence nothing in the tree shows (the
// ObjectIdEntry*, SecurableKey, ClassEntries, IndexedEntry, IdEntries, GroupEntries and Id
// enumerators; no code calls their Enumerate* helpers) throw NotSupportedException from MoveNext
// rather than yield made-up rules.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

internal partial class ImportTypes
{
    private const string LostIteratorMessage = "The body of this importer iterator was lost; nothing in the importer enumerates it.";

    private sealed partial class GroupPermissionIterator
    {
        void IDisposable.Dispose()
        {
            if (this.state == -3 || this.state == 1)
                this.ReleaseEnumerator();
        }
    }

    private sealed partial class BoundPermissionIterator<TEntries>
    {
        void IDisposable.Dispose()
        {
            if (this.state == -3 || this.state == 1)
                this.ReleaseEnumerator();
        }
    }

    private sealed partial class ChildEntriesEnumerator
    {
        void IDisposable.Dispose()
        {
            if (this.state == -3 || this.state == 1)
                this.ReleaseEnumerator();
        }
    }

    private sealed partial class MaskedRuleEnumerator
    {
        void IDisposable.Dispose()
        {
            if (this.state == -3 || this.state == 1)
                this.ReleaseEnumerator();
        }
    }

    private sealed partial class PermissionApplier<T0>
    {
        void IDisposable.Dispose()
        {
            if (this.state == -3 || this.state == 1)
                this.DisposeEnumerator();
        }
    }

    private sealed partial class IntKeyedEnumerator<T0>
    {
        void IDisposable.Dispose()
        {
            if (this.state == -3 || this.state == 1)
                this.DisposeEnumerator();
        }
    }

    private sealed partial class ExcludingPermissionEnumerable
    {
        void IDisposable.Dispose()
        {
            if (this.state == -3 || this.state == 1)
                this.DisposeEnumerator();
        }
    }

    private sealed partial class ObjectIdEnumerator
    {
        void IDisposable.Dispose()
        {
            if (this.state == -3 || this.state == 1)
                this.DisposeEnumerator();
        }
    }

    private sealed partial class SecurableEntriesEnumerator
    {
        void IDisposable.Dispose()
        {
            if (this.state == -3 || this.state == 1)
                this.DisposeEnumerator();
        }
    }

    private sealed partial class IdEntriesEnumerator
    {
        void IDisposable.Dispose()
        {
            if (this.state == -3 || this.state == 1)
                this.DisposeEnumerator();
        }

        bool IEnumerator.MoveNext()
        {
            throw new NotSupportedException(LostIteratorMessage);
        }
    }

    private sealed partial class GroupEntriesEnumerator
    {
        void IDisposable.Dispose()
        {
            if (this.state == -3 || this.state == 1)
                this.DisposeEnumerator();
        }

        bool IEnumerator.MoveNext()
        {
            throw new NotSupportedException(LostIteratorMessage);
        }
    }

    private sealed partial class ObjectIdEntryEnumerator
    {
        bool IEnumerator.MoveNext()
        {
            throw new NotSupportedException(LostIteratorMessage);
        }
    }

    private sealed partial class ObjectIdEntryEnumeratorB
    {
        bool IEnumerator.MoveNext()
        {
            throw new NotSupportedException(LostIteratorMessage);
        }
    }

    private sealed partial class ObjectIdEntryEnumeratorC
    {
        bool IEnumerator.MoveNext()
        {
            throw new NotSupportedException(LostIteratorMessage);
        }
    }

    private sealed partial class SecurableKeyEnumerator
    {
        bool IEnumerator.MoveNext()
        {
            throw new NotSupportedException(LostIteratorMessage);
        }
    }

    private sealed partial class ClassEntriesEnumerator
    {
        bool IEnumerator.MoveNext()
        {
            throw new NotSupportedException(LostIteratorMessage);
        }
    }

    private sealed partial class IndexedEntryEnumerator
    {
        bool IEnumerator.MoveNext()
        {
            throw new NotSupportedException(LostIteratorMessage);
        }
    }

    private sealed partial class IdEnumerator
    {
        bool IEnumerator.MoveNext()
        {
            throw new NotSupportedException(LostIteratorMessage);
        }
    }

    /// <summary>
    /// For each template scope whose id is not excluded, the rules the template gives that scope
    /// on Key (keyed by the scope's id).
    /// </summary>
    private sealed partial class CollectionEnumerable
    {
        private int state;
        private KeyValuePair<int, ICollection<global::AclEntry>> current;
        private readonly int initialThreadId;
        private SecurableKey key;
        public SecurableKey Key;
        private ICollection<int> excludedIds;
        public ICollection<int> ExcludedIds;
        private IDictionary<AccessCheckBase, SecurableKey> scopes;
        public IDictionary<AccessCheckBase, SecurableKey> Scopes;
        private TargetSet source;
        public TargetSet Source;
        private IEnumerator<KeyValuePair<AccessCheckBase, SecurableKey>> scopeEnumerator;

        [DebuggerHidden]
        public CollectionEnumerable(int initialState)
        {
            state = initialState;
            initialThreadId = Environment.CurrentManagedThreadId;
        }

        bool IEnumerator.MoveNext()
        {
            try
            {
                switch (state)
                {
                    case 0:
                        state = -1;
                        scopeEnumerator = scopes.GetEnumerator();
                        state = -3;
                        break;
                    case 1:
                        state = -3;
                        break;
                    default:
                        return false;
                }
                while (scopeEnumerator.MoveNext())
                {
                    KeyValuePair<AccessCheckBase, SecurableKey> scope = scopeEnumerator.Current;
                    if (excludedIds != null && excludedIds.Contains(scope.Value.GetId()))
                        continue;
                    current = new KeyValuePair<int, ICollection<global::AclEntry>>(scope.Value.GetId(),
                        scope.Key.QueryRules(key.GetId(), scope.Value.GetId(), key.GetTarget(), source));
                    state = 1;
                    return true;
                }
                ReleaseEnumerator();
                scopeEnumerator = null;
                return false;
            }
            catch
            {
                ((IDisposable)this).Dispose();
                throw;
            }
        }

        private void ReleaseEnumerator()
        {
            state = -1;
            if (scopeEnumerator != null)
                scopeEnumerator.Dispose();
        }

        void IDisposable.Dispose()
        {
            if (state == -3 || state == 1)
                ReleaseEnumerator();
        }

        KeyValuePair<int, ICollection<global::AclEntry>> IEnumerator<KeyValuePair<int, ICollection<global::AclEntry>>>.Current
        {
            [DebuggerHidden]
            get { return current; }
        }

        object IEnumerator.Current
        {
            [DebuggerHidden]
            get { return current; }
        }

        [DebuggerHidden]
        void IEnumerator.Reset()
        {
            throw new NotSupportedException();
        }

        [DebuggerHidden]
        IEnumerator<KeyValuePair<int, ICollection<global::AclEntry>>> IEnumerable<KeyValuePair<int, ICollection<global::AclEntry>>>.GetEnumerator()
        {
            CollectionEnumerable iterator;
            if (state == -2 && initialThreadId == Environment.CurrentManagedThreadId)
            {
                state = 0;
                iterator = this;
            }
            else
            {
                iterator = new CollectionEnumerable(0);
            }
            iterator.key = Key;
            iterator.excludedIds = ExcludedIds;
            iterator.scopes = Scopes;
            iterator.source = Source;
            return iterator;
        }
    }
}
