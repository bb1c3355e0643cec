#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Ellavan.Common.SitLib.Upload.DataBase;
using Ellavan.Common.SitLib.Upload.Importer.Common;
using Ellavan.SQLA.Sit.ObjectModel;
using Ellavan.SQLA.Sit.Upload.Importer.Permissions;

#endregion

internal partial class ImportTypes : CommonImporter
{
    /// <summary>
    /// Tracks the objects, securables and record ids written for one owner, plus at most one
    /// pending entry per new parent.
    /// </summary>
    private sealed class ExclusionSet {
        private ObjectId owner;
        private Dictionary<ObjectId, SecurableKey> objectRecords = new Dictionary<ObjectId, SecurableKey>(ImportTypes.defaultSidComparer);
        private Dictionary<SecurableObjectId, SecurableKey> securableRecords = new Dictionary<SecurableObjectId, SecurableKey>(ImportTypes.defaultScopeComparer);
        private Dictionary<int, SecurableKey> recordsById = new Dictionary<int, SecurableKey>();
        private HashSet<ObjectId> processedObjects = new HashSet<ObjectId>(ImportTypes.defaultSidComparer);
        private Dictionary<ObjectId, PendingObjectEntry> pendingEntries = new Dictionary<ObjectId, PendingObjectEntry>(ImportTypes.defaultSidComparer);

        public ExclusionSet(ObjectId ownerId) {
            owner = ownerId;
        }

        /// <summary>
        /// Returns a copy built with the same comparer, so callers cannot change the set's own
        /// maps.
        /// </summary>
        public IDictionary<ObjectId, SecurableKey> GetObjectRecords() {
            return new Dictionary<ObjectId, SecurableKey>(objectRecords, ImportTypes.defaultSidComparer);
        }

        public IDictionary<SecurableObjectId, SecurableKey> GetSecurableRecords() {
            return new Dictionary<SecurableObjectId, SecurableKey>(securableRecords, ImportTypes.defaultScopeComparer);
        }

        public ICollection<KeyValuePair<ObjectId, PendingObjectEntry>> GetPendingEntries() {
            return new List<KeyValuePair<ObjectId, PendingObjectEntry>>(pendingEntries);
        }

        public bool TryGetRecord(ObjectId objectId, out SecurableKey record) {
            return objectRecords.TryGetValue(objectId, out record);
        }

        public bool TryGetRecord(int id, out SecurableKey record) {
            return recordsById.TryGetValue(id, out record);
        }

        public bool IsProcessed(ObjectId objectId) {
            return processedObjects.Contains(objectId);
        }

        /// <summary>
        /// A known object reuses its stored id; an unknown one is marked Database. A known parent
        /// reuses its id, the owner maps to Sql, and any other parent is marked Database.
        /// </summary>
        public ObjectIdPair CreateIdInfoPair(ObjectId objectId, SecurableObjectId securableId, ObjectId parentId) {
            ObjectIdInfo parentInfo, objectInfo;
            if (objectRecords.TryGetValue(objectId, out SecurableKey objectRecord)) {
                objectInfo = new ObjectIdInfo(objectRecord.GetId());
            }
            else {
                objectInfo = new ObjectIdInfo(IdSourceType.Increment);
            }

            if (objectRecords.TryGetValue(parentId, out SecurableKey parentRecord)) {
                parentInfo = new ObjectIdInfo(parentRecord.GetId());
            }
            else if (ImportTypes.defaultSidComparer.Equals(parentId, owner)) {
                parentInfo = new ObjectIdInfo(IdSourceType.None);
            }
            else {
                parentInfo = new ObjectIdInfo(IdSourceType.Increment);
            }

            // Tells the caller whether the parent was already written in this run.
            bool parentProcessed = processedObjects.Contains(parentId);
            return new ObjectIdPair(objectInfo, parentInfo, parentProcessed);
        }

        /// <summary>
        /// Records a finished write. Any pending entry for this object is dropped first. When the
        /// parent is new, this object becomes the parent's pending entry, unless one is already
        /// waiting there.
        /// </summary>
        public void RecordPermissionWrite(ObjectId objectId, SecurableObjectId securableId, ObjectId parentId, SecurableTarget target, string name, string displayName, int? principalId, ObjectIdPair pair, WriteResult result) {
            pendingEntries.Remove(objectId);
            if (pair.GetTargetId().IdSource == IdSourceType.Increment) {
                if (!pendingEntries.ContainsKey(parentId)) {
                    pendingEntries.Add(parentId, new PendingObjectEntry(objectId, name, displayName));
                }
            }

            processedObjects.Add(objectId);
            var record = new SecurableKey(objectId, securableId, target, parentId, principalId);
            record.SetId(result.Id);
            // A Database source means the object had no record yet. Each Add throws on a duplicate
            // key, so the same object, securable or id cannot be recorded twice as new.
            if (pair.GetSourceId().IdSource == IdSourceType.Increment) {
                objectRecords.Add(objectId, record);
                securableRecords.Add(securableId, record);
                recordsById.Add(record.GetId(), record);
            }
            else {
                // Otherwise the object must already be known both by key and by id, and its record
                // is replaced rather than added.
                if (!objectRecords.ContainsKey(objectId)) {
                    throw new InvalidOperationException();
                }

                objectRecords[objectId] = record;
                // securableRecords is added to in both branches, so a second write for the same
                // securable always throws.
                securableRecords.Add(securableId, record);

                if (!recordsById.ContainsKey(record.GetId())) {
                    throw new InvalidOperationException();
                }

                recordsById[record.GetId()] = record;
            }

            // A new parent gets its own record, carrying the parent id the write returned.
            // result.ParentId must then have a value, or Value throws.
            if (pair.GetTargetId().IdSource == IdSourceType.Increment) {
                SecurableTarget parentTarget;
                // Only schema and object parents are supported; any other type throws.
                if (parentId.Type == ObjectType.Schema) {
                    parentTarget = (SecurableTarget)PermissionClass.SCHEMA;
                }
                else {
                    if (parentId.Type == ObjectType.Object) {
                        parentTarget = (SecurableTarget)PermissionClass.OBJECT;
                    }
                    else {
                        throw new InvalidOperationException();
                    }
                }

                // The parent record uses parentId as both its own id and its parent id, and has no
                // principal.
                var parentRecord = new SecurableKey(parentId, securableId, parentTarget, parentId, null);
                parentRecord.SetId(result.ParentId.Value);
                objectRecords.Add(parentId, parentRecord);
                recordsById.Add(parentRecord.GetId(), parentRecord);
            }
        }
    }

    private sealed partial class ExcludingPermissionEnumerable : IEnumerable<Permission>, IEnumerable, IEnumerator<Permission>, IDisposable, IEnumerator {
        private int state;
        private Permission current;
        private int threadId;
        private IEnumerable<Permission> source;
        public IEnumerable<Permission> Source;
        private HashSet<SecurableObjectId> excludedObjects;
        public HashSet<SecurableObjectId> ExcludedObjects;
        private IEnumerator<Permission> sourceEnumerator;
        [DebuggerHidden]
        public ExcludingPermissionEnumerable(int initialState) {
            state = initialState;
            threadId = Environment.CurrentManagedThreadId;
        }

        /// <summary>
        /// Resumes by state. 0 opens the source, 1 continues after the last yielded item, and any
        /// other state ends the sequence.
        /// </summary>
        bool IEnumerator.MoveNext() {
            bool completed = false;
            try {
                switch (state) {
                    case 0:
                        state = -1;
                        sourceEnumerator = source.GetEnumerator();
                        state = -3;
                        break;
                    case 1:
                        state = -3;
                        break;
                    default:
                        completed = true;
                        return false;
                }

                while (sourceEnumerator.MoveNext()) {
                    Permission permission = sourceEnumerator.Current;
                    // Permissions on excluded objects are skipped and never yielded.
                    if (excludedObjects.Contains(permission.Object)) {
                        continue;
                    }

                    current = permission;
                    state = 1;
                    completed = true;
                    return true;
                }

                // Once the source is exhausted, its enumerator is disposed and state becomes -1,
                // so later calls return false.
                DisposeEnumerator();
                sourceEnumerator = null;
                completed = true;
                return false;
            }
            finally {
                // When an exception escapes, completed is still false, so the instance is disposed
                // before the exception propagates.
                if (!completed) {
                    ((IDisposable) this).Dispose();
                }
            }
        }

        private void DisposeEnumerator() {
            state = -1;
            if (sourceEnumerator != null) {
                sourceEnumerator.Dispose();
            }
        }

        Permission IEnumerator<Permission>.Current {
            [DebuggerHidden]
            get {
                return current;
            }
        }

        [DebuggerHidden]
        void IEnumerator.Reset() {
            throw new NotSupportedException();
        }

        object IEnumerator.Current {
            [DebuggerHidden]
            get {
                return current;
            }
        }

        [DebuggerHidden]
        IEnumerator<Permission> IEnumerable<Permission>.GetEnumerator() {
            // Only a call on the creating thread with state -2 reuses this instance; every other
            // call gets a fresh one at state 0. Source and ExcludedObjects are read here, so later
            // changes to those fields do not reach an enumerator already handed out.
            ExcludingPermissionEnumerable enumerator;
            if (state == -2 && threadId == Environment.CurrentManagedThreadId) {
                state = 0;
                enumerator = this;
            }
            else {
                enumerator = new ExcludingPermissionEnumerable(0);
            }

            enumerator.source = Source;
            enumerator.excludedObjects = ExcludedObjects;
            return enumerator;
        }

        [DebuggerHidden]
        IEnumerator IEnumerable.GetEnumerator() {
            return ((IEnumerable<Permission>) this).GetEnumerator();
        }
    }

    private sealed partial class IdEntriesEnumerator : IEnumerable<KeyValuePair<int, ICollection<global::AclEntry>>>, IEnumerable, IEnumerator<KeyValuePair<int, ICollection<global::AclEntry>>>, IDisposable, IEnumerator {
        private int state;
        private KeyValuePair<int, ICollection<global::AclEntry>> current;
        private int threadId;
        private TargetSet provider;
        public TargetSet Provider;
        private ICollection<int> ids;
        public ICollection<int> Ids;
        private int ownerId;
        public int OwnerId;
        private BitSet mask;
        private IEnumerator<int> idEnumerator;
        [DebuggerHidden]
        public IdEntriesEnumerator(int initialState) {
            state = initialState;
            threadId = Environment.CurrentManagedThreadId;
        }

        private void DisposeEnumerator() {
            state = -1;
            if (idEnumerator != null) {
                idEnumerator.Dispose();
            }
        }

        KeyValuePair<int, ICollection<global::AclEntry>> IEnumerator<KeyValuePair<int, ICollection<global::AclEntry>>>.Current {
            [DebuggerHidden]
            get {
                return current;
            }
        }

        [DebuggerHidden]
        void IEnumerator.Reset() {
            throw new NotSupportedException();
        }

        object IEnumerator.Current {
            [DebuggerHidden]
            get {
                return current;
            }
        }

        [DebuggerHidden]
        IEnumerator<KeyValuePair<int, ICollection<global::AclEntry>>> IEnumerable<KeyValuePair<int, ICollection<global::AclEntry>>>.GetEnumerator() {
            // Reuses this instance under the same state and thread rule. Ids, OwnerId and Provider
            // are copied at this point.
            IdEntriesEnumerator enumerator;
            if (state == -2 && threadId == Environment.CurrentManagedThreadId) {
                state = 0;
                enumerator = this;
            }
            else {
                enumerator = new IdEntriesEnumerator(0);
            }

            enumerator.ids = Ids;
            enumerator.ownerId = OwnerId;
            enumerator.provider = Provider;
            return enumerator;
        }

        [DebuggerHidden]
        IEnumerator IEnumerable.GetEnumerator() {
            return ((IEnumerable<KeyValuePair<int, ICollection<global::AclEntry>>>) this).GetEnumerator();
        }
    }

    /// <summary>
    /// Maps each sub-class permission mask to the same-named mask on its table kind, then uses that
    /// map to merge updates.
    /// </summary>
    private sealed class PermissionImplicationMerger {
        private readonly static ItemComparer entryComparer = new ItemComparer();
        private TargetSet provider;
        private Dictionary<SecurableTarget, IDictionary<BitSet, BitSet>> implications =
            new Dictionary<SecurableTarget, IDictionary<BitSet, BitSet>>();

        public PermissionImplicationMerger(TargetSet targets) {
            provider = targets;
            foreach (SecurableTarget kind in PermissionClassRegistry.GetTableKinds()) {
                SecurableSubClasses subClass = PermissionClassRegistry.ToSubClass(kind);
                implications.Add(kind, new Dictionary<BitSet, BitSet>());
                foreach (KeyValuePair<string, BitSet> subPermission in targets.GetPermissionsFor((SecurableTarget) subClass)) {
                    foreach (KeyValuePair<string, BitSet> permission in targets.GetPermissionsFor(kind)) {
                        // Names match by exact, case-sensitive comparison. Two matches with equal
                        // sub-class masks make Add throw.
                        if (subPermission.Key == permission.Key) {
                            implications[kind].Add(subPermission.Value, permission.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Works on a sorted copy, so the inputs are unchanged and the result is in comparer order,
        /// not input order. An update with no matching entry is ignored, never added. changed is
        /// true only if some mask actually differed.
        /// </summary>
        public ICollection<global::AclEntry> MergeEntries<T>(T entries, SecurableTarget target, T updates, out bool changed) where T : ICollection<global::AclEntry> {
            changed = false;
            var merged = new List<global::AclEntry>(entries);
            merged.Sort(entryComparer);

            foreach (var update in updates) {
                var index = merged.BinarySearch(update, entryComparer);
                if (index < 0) {
                    continue;
                }

                var existing = merged[index];
                SettingsSource settings = existing.GetSource();
                // Bits implied by the update's primary mask are removed and the remainder is
                // expanded by ImpliedBits. Only then are bits from the additional mask added.
                // Adding first would let the removal strip them again.
                BitSet mask = ResolveMask(update.GetSource().GetPrimaryMask(), target);
                BitSet effective = provider.ImpliedBits(target, settings.GetEffectiveMask().Except(mask));
                mask = ResolveMask(update.GetSource().GetAdditionalMask(), target);
                effective |= mask;
                if (effective != settings.GetEffectiveMask()) {
                    changed = true;
                    // Only the third mask is replaced; both ids and the first two masks are
                    // carried over.
                    merged[index] = new global::AclEntry(existing.GetId(),
                        new SettingsSource(settings.GetId(), new BitSet[] { settings.GetPrimaryMask(), settings.GetSecondaryMask(), effective })
                    );
                }
            }

            return merged;
        }

        /// <summary>
        /// Any overlap with a key pulls in that key's whole value. For example, if key A maps to X
        /// and key B to Y, a mask touching A and B gives X | Y, and an empty mask gives Empty.
        /// target must be a table kind, or the lookup throws.
        /// </summary>
        private BitSet ResolveMask(BitSet mask, SecurableTarget target) {
            BitSet result = BitSet.Empty;
            foreach (var implication in implications[target]) {
                if ((mask & implication.Key) == BitSet.Empty) {
                    continue;
                }

                result |= implication.Value;
            }

            return result;
        }
    }

    private sealed partial class GroupEntriesEnumerator : IEnumerable<KeyValuePair<int, ICollection<global::AclEntry>>>, IEnumerable, IEnumerator<KeyValuePair<int, ICollection<global::AclEntry>>>, IDisposable, IEnumerator {
        private int state;
        private KeyValuePair<int, ICollection<global::AclEntry>> current;
        private int threadId;
        private TargetSet provider;
        public TargetSet Provider;
        private ICollection<int> ids;
        public ICollection<int> Ids;
        private int ownerId;
        public int OwnerId;
        private BitSet mask;
        private IEnumerator<int> idEnumerator;
        [DebuggerHidden]
        public GroupEntriesEnumerator(int initialState) {
            state = initialState;
            threadId = Environment.CurrentManagedThreadId;
        }

        private void DisposeEnumerator() {
            state = -1;
            if (idEnumerator != null) {
                idEnumerator.Dispose();
            }
        }

        KeyValuePair<int, ICollection<global::AclEntry>> IEnumerator<KeyValuePair<int, ICollection<global::AclEntry>>>.Current {
            [DebuggerHidden]
            get {
                return current;
            }
        }

        [DebuggerHidden]
        void IEnumerator.Reset() {
            throw new NotSupportedException();
        }

        object IEnumerator.Current {
            [DebuggerHidden]
            get {
                return current;
            }
        }

        [DebuggerHidden]
        IEnumerator<KeyValuePair<int, ICollection<global::AclEntry>>> IEnumerable<KeyValuePair<int, ICollection<global::AclEntry>>>.GetEnumerator() {
            // Same reuse rule. The public fields are copied into the returned instance here.
            GroupEntriesEnumerator enumerator;
            if (state == -2 && threadId == Environment.CurrentManagedThreadId) {
                state = 0;
                enumerator = this;
            }
            else {
                enumerator = new GroupEntriesEnumerator(0);
            }

            enumerator.ids = Ids;
            enumerator.ownerId = OwnerId;
            enumerator.provider = Provider;
            return enumerator;
        }

        [DebuggerHidden]
        IEnumerator IEnumerable.GetEnumerator() {
            return ((IEnumerable<KeyValuePair<int, ICollection<global::AclEntry>>>) this).GetEnumerator();
        }
    }

    /// <summary>
    /// Yields exactly one pair: Record with a single entry for OwnerId.
    /// </summary>
    private sealed class DatabaseEntriesEnumerable : IEnumerable<KeyValuePair<SecurableKey, ICollection<global::AclEntry>>>, IEnumerable, IEnumerator<KeyValuePair<SecurableKey, ICollection<global::AclEntry>>>, IDisposable, IEnumerator {
        private int state;
        private KeyValuePair<SecurableKey, ICollection<global::AclEntry>> current;
        private int threadId;
        private TargetSet provider;
        public TargetSet Provider;
        private int ownerId;
        public int OwnerId;
        private SecurableKey record;
        public SecurableKey Record;
        [DebuggerHidden]
        public DatabaseEntriesEnumerable(int initialState) {
            state = initialState;
            threadId = Environment.CurrentManagedThreadId;
        }

        /// <summary>
        /// Nothing is held, so there is nothing to release.
        /// </summary>
        [DebuggerHidden]
        void IDisposable.Dispose() {
        }

        bool IEnumerator.MoveNext() {
            switch (state) {
                case 0:
                    state = -1;
                    // This is checked on the first MoveNext, not at construction. A database class
                    // with no own bits throws.
                    var ownBits = provider.GetOwnBits((SecurableTarget) PermissionClass.DATABASE);
                    if (ownBits == BitSet.Empty) {
                        throw new InvalidOperationException();
                    }

                    // The own bits fill the first two masks; the third starts empty.
                    var settings = new SettingsSource(ownerId, new BitSet[] { ownBits, ownBits, BitSet.Empty });
                    var entry = new global::AclEntry(ownerId, settings);
                    current = new KeyValuePair<SecurableKey, ICollection<global::AclEntry>>(record, new[] { entry });
                    state = 1;
                    return true;
                // A second call ends the sequence.
                case 1:
                    state = -1;
                    return false;
                default:
                    return false;
            }
        }

        KeyValuePair<SecurableKey, ICollection<global::AclEntry>> IEnumerator<KeyValuePair<SecurableKey, ICollection<global::AclEntry>>>.Current {
            [DebuggerHidden]
            get {
                return current;
            }
        }

        [DebuggerHidden]
        void IEnumerator.Reset() {
            throw new NotSupportedException();
        }

        object IEnumerator.Current {
            [DebuggerHidden]
            get {
                return current;
            }
        }

        [DebuggerHidden]
        IEnumerator<KeyValuePair<SecurableKey, ICollection<global::AclEntry>>> IEnumerable<KeyValuePair<SecurableKey, ICollection<global::AclEntry>>>.GetEnumerator() {
            DatabaseEntriesEnumerable enumerator;
            if (state == -2 && threadId == Environment.CurrentManagedThreadId) {
                state = 0;
                enumerator = this;
            }
            else {
                enumerator = new DatabaseEntriesEnumerable(0);
            }

            enumerator.record = Record;
            enumerator.ownerId = OwnerId;
            enumerator.provider = Provider;
            return enumerator;
        }

        [DebuggerHidden]
        IEnumerator IEnumerable.GetEnumerator() {
            return ((IEnumerable<KeyValuePair<SecurableKey, ICollection<global::AclEntry>>>) this).GetEnumerator();
        }
    }

    private sealed partial class ObjectIdComparer : IEqualityComparer<ObjectId> {
        private readonly static NullableEqualityComparer<int> intHasher = new NullableEqualityComparer<int>();
        /// <summary>
        /// Equal only when Id, Type, DbScope and ObjectScope all match. The nullable scopes are
        /// compared through intHasher.
        /// </summary>
        public bool Equals(ObjectId first, ObjectId second) {
            if (first.Id == second.Id && first.Type == second.Type) {
                if (intHasher.Equals(first.DbScope, second.DbScope)) {
                    return intHasher.Equals(first.ObjectScope, second.ObjectScope);
                }
            }

            return false;
        }
    }
}
