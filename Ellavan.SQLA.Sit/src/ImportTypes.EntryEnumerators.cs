/*
 * Wraps access-control entry collections in lazily evaluated sequences, and supplies equality
 * comparers for securable ids and permission keys plus a small holder for a pair of object ids.
 * The sequence classes follow one pattern: callers set the public fields, and GetEnumerator copies
 * them into private fields of the instance it returns. That instance is the same object when it
 * was built with state -2 and is asked for on its creating thread; otherwise it is a fresh object.
 * PermissionApplier writes each entry through the ACL cache and the owning importer as it passes
 * it on. IntKeyedEnumerator re-keys entries from SecurableKey to the integer object id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Ellavan.Common.SitLib.Upload.DataBase;
using Ellavan.Common.SitLib.Upload.Importer.Common;
using Ellavan.SQLA.Sit.ObjectModel;
using Ellavan.SQLA.Sit.Upload.DataBase.ConfRep;

internal partial class ImportTypes : CommonImporter {
	private sealed partial class CollectionEnumerable : IEnumerable<KeyValuePair<int, ICollection<global::AclEntry>>>, IEnumerable, IEnumerator<KeyValuePair<int, ICollection<global::AclEntry>>>, IDisposable, IEnumerator {
		/// <summary>
		/// Lets non-generic foreach share the typed enumeration path, so both views return the same
		/// object.
		/// </summary>
		[DebuggerHidden]
		IEnumerator IEnumerable.GetEnumerator() {
			return ((IEnumerable<KeyValuePair<int, ICollection<global::AclEntry>>>)this).GetEnumerator();
		}
	}

	/// <summary>
	/// Two ids are equal only when MajorId, MinorId and Type all match. The hash XORs the three
	/// parts, so ids with swapped major and minor values can collide, but Equals still tells them
	/// apart.
	/// </summary>
	private sealed class SecurableObjectIdComparer : IEqualityComparer<SecurableObjectId> {
		public bool Equals(SecurableObjectId x, SecurableObjectId y) {
			if (x.MajorId == y.MajorId && x.MinorId == y.MinorId) {
				return x.Type == y.Type;
			}
			return false;
		}

		public int GetHashCode(SecurableObjectId x) {
			// Combines exactly the fields compared in Equals, which keeps hashing consistent with
			// equality.
			return x.MajorId.GetHashCode() ^ x.MinorId.GetHashCode() ^ x.Type.GetHashCode();
		}
	}

	private sealed partial class ObjectIdEntryEnumerator : IEnumerable<KeyValuePair<int, ICollection<global::AclEntry>>>, IEnumerable, IEnumerator<KeyValuePair<int, ICollection<global::AclEntry>>>, IDisposable, IEnumerator {
		/// <summary>
		/// Drives GetEnumerator. An instance built with -2 may hand itself out once and switches to
		/// 0 when it does. Instances created inside GetEnumerator start at 0.
		/// </summary>
		private int state;

		private KeyValuePair<int, ICollection<global::AclEntry>> current;

		/// <summary>
		/// Recorded at construction so another thread never receives this same instance from
		/// GetEnumerator.
		/// </summary>
		private int initialThreadId;

		private TargetSet source;

		/// <summary>
		/// The public fields hold the arguments given at creation. The private ones are what a
		/// running enumeration reads, so each new enumerator starts from these values.
		/// </summary>
		public TargetSet Source;

		private bool hasFilter;

		public bool HasFilter;

		private int start;

		public int Start;

		private int end;

		public int End;

		[DebuggerHidden]
		public ObjectIdEntryEnumerator(int initialState) {
			state = initialState;
			initialThreadId = Environment.CurrentManagedThreadId;
		}

		[DebuggerHidden]
		void IDisposable.Dispose() {
		}

		KeyValuePair<int, ICollection<global::AclEntry>> IEnumerator<KeyValuePair<int, ICollection<global::AclEntry>>>.Current {
			[DebuggerHidden]
			get {
				return current;
			}
		}

		[DebuggerHidden]
		void IEnumerator.Reset() {
			// An enumeration cannot restart. Call GetEnumerator again to get a new one reading the
			// public fields.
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
			ObjectIdEntryEnumerator iterator;
			// Reuse applies only on the first request from the creating thread. A second foreach,
			// or one on another thread, gets its own object and does not share the same state.
			if (state == -2 && initialThreadId == Environment.CurrentManagedThreadId) {
				state = 0;
				iterator = this;
			} else {
				iterator = new ObjectIdEntryEnumerator(0);
			}
			// Copies the range bounds, the filter flag and the target set from the public fields.
			// This runs for both the reused and the new instance.
			iterator.start = Start;
			iterator.end = End;
			iterator.hasFilter = HasFilter;
			iterator.source = Source;
			return iterator;
		}

		[DebuggerHidden]
		IEnumerator IEnumerable.GetEnumerator() {
			return ((IEnumerable<KeyValuePair<int, ICollection<global::AclEntry>>>)this).GetEnumerator();
		}
	}

	private sealed partial class ObjectIdEntryEnumeratorB : IEnumerable<KeyValuePair<int, ICollection<global::AclEntry>>>, IEnumerable, IEnumerator<KeyValuePair<int, ICollection<global::AclEntry>>>, IDisposable, IEnumerator {
		/// <summary>
		/// Same lifecycle as the start/end variant, but the range over Source is described by
		/// Offset and Length.
		/// </summary>
		private int state;

		private KeyValuePair<int, ICollection<global::AclEntry>> current;

		private int initialThreadId;

		private TargetSet source;

		public TargetSet Source;

		private int offset;

		public int Offset;

		private int length;

		public int Length;

		[DebuggerHidden]
		public ObjectIdEntryEnumeratorB(int initialState) {
			state = initialState;
			initialThreadId = Environment.CurrentManagedThreadId;
		}

		[DebuggerHidden]
		void IDisposable.Dispose() {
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
			ObjectIdEntryEnumeratorB iterator;
			if (state == -2 && initialThreadId == Environment.CurrentManagedThreadId) {
				state = 0;
				iterator = this;
			} else {
				iterator = new ObjectIdEntryEnumeratorB(0);
			}
			// Only offset, length and source are carried over. This variant has no filter flag.
			iterator.offset = Offset;
			iterator.length = Length;
			iterator.source = Source;
			return iterator;
		}

		[DebuggerHidden]
		IEnumerator IEnumerable.GetEnumerator() {
			return ((IEnumerable<KeyValuePair<int, ICollection<global::AclEntry>>>)this).GetEnumerator();
		}
	}

	private sealed partial class ObjectIdEntryEnumeratorC : IEnumerable<KeyValuePair<int, ICollection<global::AclEntry>>>, IEnumerable, IEnumerator<KeyValuePair<int, ICollection<global::AclEntry>>>, IDisposable, IEnumerator {
		/// <summary>
		/// Same pattern again with a Start/End range over Source and without a filter flag.
		/// </summary>
		private int state;

		private KeyValuePair<int, ICollection<global::AclEntry>> current;

		private int initialThreadId;

		private TargetSet source;

		public TargetSet Source;

		private int start;

		public int Start;

		private int end;

		public int End;

		[DebuggerHidden]
		public ObjectIdEntryEnumeratorC(int initialState) {
			state = initialState;
			initialThreadId = Environment.CurrentManagedThreadId;
		}

		[DebuggerHidden]
		void IDisposable.Dispose() {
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
			ObjectIdEntryEnumeratorC iterator;
			if (state == -2 && initialThreadId == Environment.CurrentManagedThreadId) {
				state = 0;
				iterator = this;
			} else {
				iterator = new ObjectIdEntryEnumeratorC(0);
			}
			iterator.start = Start;
			iterator.end = End;
			iterator.source = Source;
			return iterator;
		}

		[DebuggerHidden]
		IEnumerator IEnumerable.GetEnumerator() {
			return ((IEnumerable<KeyValuePair<int, ICollection<global::AclEntry>>>)this).GetEnumerator();
		}
	}

	private sealed partial class PermissionApplier<T0> : IEnumerable<KeyValuePair<SecurableKey, T0>>, IEnumerable, IEnumerator<KeyValuePair<SecurableKey, T0>>, IDisposable, IEnumerator where T0 : ICollection<global::AclEntry> {
		/// <summary>
		/// 0 means ready to open the source, -1 finished, -3 holding a live source enumerator, and
		/// 1 an item was just returned. Any other value makes MoveNext return false.
		/// </summary>
		private int state;

		private KeyValuePair<SecurableKey, T0> current;

		private int initialThreadId;

		private IEnumerable<KeyValuePair<SecurableKey, T0>> source;

		public IEnumerable<KeyValuePair<SecurableKey, T0>> Source;

		private ConfRepObjectIdCache aclBuilder;

		public ConfRepObjectIdCache AclBuilder;

		private ConfRepACLType aclType;

		public ConfRepACLType AclType;

		/// <summary>
		/// Only copied onto new instances in GetEnumerator. A reused instance keeps the owner it
		/// already has.
		/// </summary>
		public ImportTypes owner;

		private global::ImportContext context;

		public global::ImportContext Context;

		/// <summary>
		/// Stays open across MoveNext calls and is disposed once the source runs out.
		/// </summary>
		private IEnumerator<KeyValuePair<SecurableKey, T0>> enumerator;

		[DebuggerHidden]
		public PermissionApplier(int initialState) {
			state = initialState;
			initialThreadId = Environment.CurrentManagedThreadId;
		}

		/// <summary>
		/// Each call pulls one source item, applies its ACLs, then returns it unchanged. Writes
		/// happen only for items the consumer actually reaches, so stopping a foreach early leaves
		/// later entries unwritten.
		/// </summary>
		bool IEnumerator.MoveNext() {
			bool result = false;
			bool finishedNormally = false;
			try {
				ImportTypes importer = owner;
				switch (state) {
				case 0:
					// The state is -1 while the source enumerator is being opened. If opening
					// fails, the instance reads as finished.
					state = -1;
					enumerator = source.GetEnumerator();
					state = -3;
					break;
				case 1:
					state = -3;
					break;
				// Covers finished or unstarted instances, returning false without touching the
				// source.
				default:
					result = false;
					finishedNormally = true;
					return result;
				}
				if (enumerator.MoveNext()) {
					KeyValuePair<SecurableKey, T0> item = enumerator.Current;
					// Table-like targets record their own ACLs when present. WriteSubClassAcls
					// runs even when the value is null, using the normalized ACL type.
					if (PermissionClassRegistry.GetTableKinds().Contains(item.Key.GetTarget())) {
						if (item.Value != null) {
							aclBuilder.AddAcls(item.Key.GetId(), item.Value, aclType);
						}
						importer.WriteSubClassAcls<T0>(item.Value, ImportTypes.NormalizeAclType(aclType), item.Key.GetId(), aclBuilder, context, item.Key.GetTarget());
					} else if (PermissionClassRegistry.GetObjectKinds().Contains(item.Key.GetTarget())) {
						// Object-level targets are cached only for the default ACL type. Other
						// types pass through without any write.
						if (aclType == default(ConfRepACLType) && item.Value != null) {
							aclBuilder.AddAcls(item.Key.GetId(), item.Value, aclType);
						}
					} else if (item.Key.GetTarget() == (SecurableTarget)PermissionClass.SCHEMA) {
						// Schemas skip AddAcls here and go only through WriteSchemaAcls with the
						// schema-resolved type.
						importer.WriteSchemaAcls<T0>(item.Value, ImportTypes.ResolveSchemaAclType(aclType), item.Key.GetId(), aclBuilder, context);
					} else if (item.Key.GetTarget() == (SecurableTarget)PermissionClass.DATABASE) {
						// Databases cache their own entries, then WriteDatabaseAcls applies the
						// database-resolved type.
						if (item.Value != null) {
							aclBuilder.AddAcls(item.Key.GetId(), item.Value, aclType);
						}
						importer.WriteDatabaseAcls<T0>(item.Value, ImportTypes.ResolveDatabaseAclType(aclType), item.Key.GetId(), aclBuilder, context);
					} else if (item.Key.GetTarget() == (SecurableTarget)PermissionClass.ENDPOINT) {
						// Endpoints are only cached and get no extra importer call.
						if (item.Value != null) {
							aclBuilder.AddAcls(item.Key.GetId(), item.Value, aclType);
						}
					} else if (item.Key.GetTarget() == (SecurableTarget)PermissionClass.SERVER) {
						// Servers cache their own entries, then WriteServerAcls applies the
						// server-resolved type. A target matching none of these branches is still
						// returned, with nothing written.
						if (item.Value != null) {
							aclBuilder.AddAcls(item.Key.GetId(), item.Value, aclType);
						}
						importer.WriteServerAcls<T0>(item.Value, ImportTypes.ResolveServerAclType(aclType), item.Key.GetId(), aclBuilder, context);
					}
					// Set only after the writes succeed, so Current never shows an item whose
					// write threw.
					current = item;
					state = 1;
					result = true;
					finishedNormally = true;
				} else {
					// Source exhausted: the state moves to -1 before the source enumerator is
					// released. Later calls then hit the default branch.
					DisposeEnumerator();
					enumerator = null;
					result = false;
					finishedNormally = true;
				}
			} finally {
				// finishedNormally is still false only when an exception is escaping. The iterator
				// is disposed before that exception reaches the caller.
				if (!finishedNormally) {
					((IDisposable)this).Dispose();
				}
			}
			return result;
		}

		private void DisposeEnumerator() {
			// Setting -1 first means this enumerator reports finished even if disposing the source
			// throws.
			state = -1;
			if (enumerator != null) {
				enumerator.Dispose();
			}
		}

		KeyValuePair<SecurableKey, T0> IEnumerator<KeyValuePair<SecurableKey, T0>>.Current {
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
		IEnumerator<KeyValuePair<SecurableKey, T0>> IEnumerable<KeyValuePair<SecurableKey, T0>>.GetEnumerator() {
			PermissionApplier<T0> iterator;
			if (state == -2 && initialThreadId == Environment.CurrentManagedThreadId) {
				state = 0;
				iterator = this;
			} else {
				// New instances need the owner because MoveNext calls the importer's write methods
				// through it.
				iterator = new PermissionApplier<T0>(0);
				iterator.owner = owner;
			}
			// Context, cache, source and ACL type come from the public fields on each request.
			// Changing them affects only later GetEnumerator calls.
			iterator.context = Context;
			iterator.aclBuilder = AclBuilder;
			iterator.source = Source;
			iterator.aclType = AclType;
			return iterator;
		}

		[DebuggerHidden]
		IEnumerator IEnumerable.GetEnumerator() {
			return ((IEnumerable<KeyValuePair<SecurableKey, T0>>)this).GetEnumerator();
		}
	}

	/// <summary>
	/// Keys are equal when the class ids match and the names match ordinally, which is
	/// case-sensitive. A null name counts as empty, so (null, 3) equals ("", 3) but ("a", 3)
	/// differs from ("A", 3).
	/// </summary>
	private sealed class PermissionKeyComparer : IEqualityComparer<PermissionKey> {
		public bool Equals(PermissionKey x, PermissionKey y) {
			string xName = x.GetName();
			if (xName == null) {
				xName = string.Empty;
			}
			string leftName = xName;
			string yName = y.GetName();
			if (yName == null) {
				yName = string.Empty;
			}
			string rightName = yName;
			return x.GetClassId() == y.GetClassId() && StringComparer.Ordinal.Equals(leftName, rightName);
		}

		public int GetHashCode(PermissionKey x) {
			// Maps null to empty before hashing, the same as Equals, so keys that compare equal
			// also hash equally.
			string text = x.GetName();
			if (text == null) {
				text = string.Empty;
			}
			return StringComparer.Ordinal.GetHashCode(text) ^ x.GetClassId().GetHashCode();
		}
	}

	private sealed partial class IntKeyedEnumerator<T0> : IEnumerable<KeyValuePair<int, T0>>, IEnumerable, IEnumerator<KeyValuePair<int, T0>>, IDisposable, IEnumerator where T0 : ICollection<global::AclEntry> {
		/// <summary>
		/// Uses the same state values as the permission applier: 0 ready, -3 source open, 1 item
		/// returned, -1 done.
		/// </summary>
		private int state;

		private KeyValuePair<int, T0> current;

		private int initialThreadId;

		private IEnumerable<KeyValuePair<SecurableKey, T0>> source;

		public IEnumerable<KeyValuePair<SecurableKey, T0>> Source;

		private IEnumerator<KeyValuePair<SecurableKey, T0>> enumerator;

		[DebuggerHidden]
		public IntKeyedEnumerator(int initialState) {
			state = initialState;
			initialThreadId = Environment.CurrentManagedThreadId;
		}

		/// <summary>
		/// Yields one pair per source item, keeping the value and replacing the key with its object
		/// id. Two keys sharing an id produce two pairs with the same integer key, and no merging
		/// happens.
		/// </summary>
		bool IEnumerator.MoveNext() {
			bool result = false;
			bool finishedNormally = false;
			try {
				switch (state) {
				case 0:
					state = -1;
					enumerator = source.GetEnumerator();
					state = -3;
					break;
				case 1:
					state = -3;
					break;
				default:
					result = false;
					finishedNormally = true;
					return result;
				}
				if (enumerator.MoveNext()) {
					KeyValuePair<SecurableKey, T0> item = enumerator.Current;
					// Only GetObjectId().Id is kept. Any other part of the SecurableKey is dropped
					// here.
					current = new KeyValuePair<int, T0>(item.Key.GetObjectId().Id, item.Value);
					state = 1;
					result = true;
					finishedNormally = true;
				} else {
					// Releases the source enumerator as soon as it runs out, then returns false
					// for this and every later call.
					DisposeEnumerator();
					enumerator = null;
					result = false;
					finishedNormally = true;
				}
			} finally {
				if (!finishedNormally) {
					((IDisposable)this).Dispose();
				}
			}
			return result;
		}

		private void DisposeEnumerator() {
			state = -1;
			if (enumerator != null) {
				enumerator.Dispose();
			}
		}

		KeyValuePair<int, T0> IEnumerator<KeyValuePair<int, T0>>.Current {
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
		IEnumerator<KeyValuePair<int, T0>> IEnumerable<KeyValuePair<int, T0>>.GetEnumerator() {
			IntKeyedEnumerator<T0> iterator;
			if (state == -2 && initialThreadId == Environment.CurrentManagedThreadId) {
				state = 0;
				iterator = this;
			} else {
				// Needs only the source. The new instance gets no other fields.
				iterator = new IntKeyedEnumerator<T0>(0);
			}
			iterator.source = Source;
			return iterator;
		}

		[DebuggerHidden]
		IEnumerator IEnumerable.GetEnumerator() {
			return ((IEnumerable<KeyValuePair<int, T0>>)this).GetEnumerator();
		}
	}

	private sealed partial class SecurableKeyEnumerator : IEnumerable<KeyValuePair<SecurableKey, ICollection<global::AclEntry>>>, IEnumerable, IEnumerator<KeyValuePair<SecurableKey, ICollection<global::AclEntry>>>, IDisposable, IEnumerator {
		/// <summary>
		/// Same lifecycle as the other sequences. Its parameters are a fixed key, an offset and the
		/// target set.
		/// </summary>
		private int state;

		private KeyValuePair<SecurableKey, ICollection<global::AclEntry>> current;

		private int initialThreadId;

		private TargetSet source;

		public TargetSet Source;

		private SecurableKey key;

		public SecurableKey Key;

		private int offset;

		public int Offset;

		[DebuggerHidden]
		public SecurableKeyEnumerator(int initialState) {
			state = initialState;
			initialThreadId = Environment.CurrentManagedThreadId;
		}

		[DebuggerHidden]
		void IDisposable.Dispose() {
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
			SecurableKeyEnumerator iterator;
			if (state == -2 && initialThreadId == Environment.CurrentManagedThreadId) {
				state = 0;
				iterator = this;
			} else {
				iterator = new SecurableKeyEnumerator(0);
			}
			// Key, offset and source are copied per request, so concurrent enumerations do not
			// share them.
			iterator.key = Key;
			iterator.offset = Offset;
			iterator.source = Source;
			return iterator;
		}

		[DebuggerHidden]
		IEnumerator IEnumerable.GetEnumerator() {
			return ((IEnumerable<KeyValuePair<SecurableKey, ICollection<global::AclEntry>>>)this).GetEnumerator();
		}
	}

	private sealed partial class ObjectIdPair {
		/// <summary>
		/// Fixed at construction. Both ids and the flag are readonly and there are no setters.
		/// </summary>
		private readonly ObjectIdInfo sourceId;

		private readonly ObjectIdInfo targetId;

		private readonly bool isMapped;

		/// <summary>
		/// Stores the two ids as given.
		/// </summary>
		public ObjectIdPair(ObjectIdInfo sourceId, ObjectIdInfo targetId, bool isMapped) {
			this.sourceId = sourceId;
			this.targetId = targetId;
			this.isMapped = isMapped;
		}

		public ObjectIdInfo GetSourceId() {
			return sourceId;
		}

		public ObjectIdInfo GetTargetId() {
			return targetId;
		}
	}
}
