/*
 * Builds lazily evaluated sequences of access-control entries for the importer, plus two small
 * value holders. Each sequence type is its own enumerator: the caller fills the public fields,
 * then GetEnumerator either reuses the object or makes a fresh one, and copies those fields into
 * private working fields. MoveNext then moves through state 0 (start), -3 (inside a source loop),
 * 1 or 2 (paused after a yield) and -1 (finished), building each entry only when it is asked for.
 * Reset throws, so a sequence is restarted by calling GetEnumerator again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

internal partial class ImportTypes : Ellavan.Common.SitLib.Upload.Importer.Common.CommonImporter
{
	private sealed partial class ObjectIdPair
	{
		/// <summary>
		/// Enabled means only that the pair is mapped; no other condition is checked.
		/// </summary>
		public bool IsEnabled()
		{
			return this.isMapped;
		}
	}

	private sealed partial class GroupPermissionIterator : IEnumerable<KeyValuePair<int, ICollection<global::AclEntry>>>, IEnumerable, IEnumerator<KeyValuePair<int, ICollection<global::AclEntry>>>, IDisposable, IEnumerator
	{
		/// <summary>
		/// Cursor position: -2 is a fresh sequence, 0 is ready to start, -3 is inside the item
		/// loop, 1 is paused after a yield, and -1 is finished or running.
		/// </summary>
		private int state;
		private KeyValuePair<int, ICollection<global::AclEntry>> current;
		/// <summary>
		/// GetEnumerator hands out this same instance only on the thread that created it, so two
		/// threads never share one cursor.
		/// </summary>
		private int initialThreadId;
		private TargetSet owner;
		/// <summary>
		/// The public fields are inputs. GetEnumerator copies them into the private twins, so later
		/// changes affect only enumerators obtained after the change.
		/// </summary>
		public TargetSet Owner;
		private ICollection<SessionToken> items;
		public ICollection<SessionToken> Items;
		private int baseId;
		public int BaseId;
		/// <summary>
		/// Computed once on the first MoveNext and shared by every entry this run yields.
		/// </summary>
		private BitSet accessMask;
		private IEnumerator<SessionToken> itemEnumerator;

		[DebuggerHidden]
		public GroupPermissionIterator(int state)
		{
			this.state = state;
			this.initialThreadId = Environment.CurrentManagedThreadId;
		}

		bool IEnumerator.MoveNext()
		{
			try {
				switch (this.state) {
					case 0:
						this.state = -1;
						// Takes the database-level bits the owner holds itself and removes a
						// trimmed permission named by a FormatStrings entry. This runs once,
						// before the first item is read.
						this.accessMask = this.owner.GetOwnBits((SecurableTarget)Ellavan.SQLA.Sit.ObjectModel.PermissionClass.DATABASE).Except(this.owner.GetTrimmedPermission((SecurableTarget)Ellavan.SQLA.Sit.ObjectModel.PermissionClass.DATABASE, FormatStrings.GetString(1048368081)));
						this.itemEnumerator = this.items.GetEnumerator();
						// -3 records that itemEnumerator is open, so disposal after a failure
						// knows there is something to release.
						this.state = -3;
						break;
					// Resuming after a yield: go back into the loop and fetch the next item.
					case 1:
						this.state = -3;
						break;
					default:
						return false;
				}
				if (this.itemEnumerator.MoveNext()) {
					SessionToken token = this.itemEnumerator.Current;
					// Only the third mask slot carries the computed bits; the first two stay
					// empty. The token's retry count serves as the settings id and, below, as the
					// entry id.
					SettingsSource settings = new SettingsSource(token.GetRetryCount(), new BitSet[] {
						BitSet.Empty,
						BitSet.Empty,
						this.accessMask
					});
					global::AclEntry entry = new global::AclEntry(token.GetRetryCount(), settings);
					// Every pair uses the same baseId key with a one-element array, so keys
					// repeat. For example, three tokens give three pairs, all keyed by baseId.
					this.current = new KeyValuePair<int, ICollection<global::AclEntry>>(this.baseId, new global::AclEntry[] { entry });
					this.state = 1;
					return true;
				}
				// Items are exhausted: dispose the item enumerator and mark the run finished, so
				// later MoveNext calls fall into the default branch and return false.
				this.ReleaseEnumerator();
				this.itemEnumerator = null;
				return false;
			}
			catch {
				((IDisposable)this).Dispose();
				// The object is disposed before the rethrow so the open item enumerator is
				// released, and the original exception still reaches the caller.
				throw;
			}
		}

		private void ReleaseEnumerator()
		{
			// State becomes -1 before the inner Dispose, so the iterator counts as finished even
			// if that Dispose throws.
			this.state = -1;
			if (this.itemEnumerator != null) {
				this.itemEnumerator.Dispose();
			}
		}

		KeyValuePair<int, ICollection<global::AclEntry>> IEnumerator<KeyValuePair<int, ICollection<global::AclEntry>>>.Current
		{
			[DebuggerHidden]
			get {
				return this.current;
			}
		}

		[DebuggerHidden]
		void IEnumerator.Reset()
		{
			// Restarting goes through GetEnumerator, which gives a fresh cursor starting at state
			// 0.
			throw new NotSupportedException();
		}

		object IEnumerator.Current
		{
			[DebuggerHidden]
			get {
				return this.current;
			}
		}

		[DebuggerHidden]
		IEnumerator<KeyValuePair<int, ICollection<global::AclEntry>>> IEnumerable<KeyValuePair<int, ICollection<global::AclEntry>>>.GetEnumerator()
		{
			GroupPermissionIterator iterator;
			// This object is reused only if it has never been enumerated and the call is on the
			// creating thread. Otherwise a new instance starts at state 0, so each foreach gets
			// its own cursor.
			if (this.state == -2 && this.initialThreadId == Environment.CurrentManagedThreadId) {
				this.state = 0;
				iterator = this;
			}
			else {
				iterator = new GroupPermissionIterator(0);
			}
			// The inputs are captured at this point, so the values in the public fields now are
			// the ones this run uses.
			iterator.baseId = this.BaseId;
			iterator.items = this.Items;
			iterator.owner = this.Owner;
			return iterator;
		}

		[DebuggerHidden]
		IEnumerator IEnumerable.GetEnumerator()
		{
			return ((IEnumerable<KeyValuePair<int, ICollection<global::AclEntry>>>)this).GetEnumerator();
		}
	}

	private sealed partial class ClassEntriesEnumerator : IEnumerable<KeyValuePair<int, ICollection<global::AclEntry>>>, IEnumerable, IEnumerator<KeyValuePair<int, ICollection<global::AclEntry>>>, IDisposable, IEnumerator
	{
		private int state;
		private KeyValuePair<int, ICollection<global::AclEntry>> current;
		private int initialThreadId;
		private TargetSet owner;
		public TargetSet Owner;
		/// <summary>
		/// Working copies of the public inputs, taken when GetEnumerator is called.
		/// </summary>
		private SecurableTarget permissionClass;
		public SecurableTarget PermissionClass;
		private int resourceId;
		public int ResourceId;
		private int offset;
		public int Offset;

		[DebuggerHidden]
		public ClassEntriesEnumerator(int state)
		{
			this.state = state;
			this.initialThreadId = Environment.CurrentManagedThreadId;
		}

		/// <summary>
		/// The fields shown hold no inner enumerator, so there is nothing to release.
		/// </summary>
		[DebuggerHidden]
		void IDisposable.Dispose()
		{
		}

		KeyValuePair<int, ICollection<global::AclEntry>> IEnumerator<KeyValuePair<int, ICollection<global::AclEntry>>>.Current
		{
			[DebuggerHidden]
			get {
				return this.current;
			}
		}

		[DebuggerHidden]
		void IEnumerator.Reset()
		{
			throw new NotSupportedException();
		}

		object IEnumerator.Current
		{
			[DebuggerHidden]
			get {
				return this.current;
			}
		}

		[DebuggerHidden]
		IEnumerator<KeyValuePair<int, ICollection<global::AclEntry>>> IEnumerable<KeyValuePair<int, ICollection<global::AclEntry>>>.GetEnumerator()
		{
			ClassEntriesEnumerator enumerator;
			if (this.state == -2 && this.initialThreadId == Environment.CurrentManagedThreadId) {
				this.state = 0;
				enumerator = this;
			}
			else {
				enumerator = new ClassEntriesEnumerator(0);
			}
			// The inputs are copied from the public fields, so a reused instance and a new
			// instance both start from the same values.
			enumerator.resourceId = this.ResourceId;
			enumerator.permissionClass = this.PermissionClass;
			enumerator.offset = this.Offset;
			enumerator.owner = this.Owner;
			return enumerator;
		}

		[DebuggerHidden]
		IEnumerator IEnumerable.GetEnumerator()
		{
			return ((IEnumerable<KeyValuePair<int, ICollection<global::AclEntry>>>)this).GetEnumerator();
		}
	}

	private sealed partial class IndexedEntryEnumerator : IEnumerable<KeyValuePair<int, ICollection<global::AclEntry>>>, IEnumerable, IEnumerator<KeyValuePair<int, ICollection<global::AclEntry>>>, IDisposable, IEnumerator
	{
		private int state;
		private KeyValuePair<int, ICollection<global::AclEntry>> current;
		private int initialThreadId;
		private TargetSet context;
		public TargetSet Context;
		private int firstId;
		public int FirstId;
		private int lastId;
		public int LastId;

		[DebuggerHidden]
		public IndexedEntryEnumerator(int state)
		{
			this.state = state;
			this.initialThreadId = Environment.CurrentManagedThreadId;
		}

		/// <summary>
		/// No inner enumerator is held among these fields, so disposal has nothing to release.
		/// </summary>
		[DebuggerHidden]
		void IDisposable.Dispose()
		{
		}

		KeyValuePair<int, ICollection<global::AclEntry>> IEnumerator<KeyValuePair<int, ICollection<global::AclEntry>>>.Current
		{
			[DebuggerHidden]
			get {
				return this.current;
			}
		}

		[DebuggerHidden]
		void IEnumerator.Reset()
		{
			throw new NotSupportedException();
		}

		object IEnumerator.Current
		{
			[DebuggerHidden]
			get {
				return this.current;
			}
		}

		[DebuggerHidden]
		IEnumerator<KeyValuePair<int, ICollection<global::AclEntry>>> IEnumerable<KeyValuePair<int, ICollection<global::AclEntry>>>.GetEnumerator()
		{
			IndexedEntryEnumerator enumerator;
			if (this.state == -2 && this.initialThreadId == Environment.CurrentManagedThreadId) {
				this.state = 0;
				enumerator = this;
			}
			else {
				enumerator = new IndexedEntryEnumerator(0);
			}
			// The id bounds and context are captured here; changing FirstId or LastId afterwards
			// does not affect this enumerator.
			enumerator.firstId = this.FirstId;
			enumerator.lastId = this.LastId;
			enumerator.context = this.Context;
			return enumerator;
		}

		[DebuggerHidden]
		IEnumerator IEnumerable.GetEnumerator()
		{
			return ((IEnumerable<KeyValuePair<int, ICollection<global::AclEntry>>>)this).GetEnumerator();
		}
	}

	private sealed partial class BoundPermissionIterator<TEntries> : IEnumerable<KeyValuePair<SecurableKey, ICollection<global::AclEntry>>>, IEnumerable, IEnumerator<KeyValuePair<SecurableKey, ICollection<global::AclEntry>>>, IDisposable, IEnumerator where TEntries : ICollection<global::AclEntry>
	{
		private int state;
		private KeyValuePair<SecurableKey, ICollection<global::AclEntry>> current;
		private int initialThreadId;
		/// <summary>
		/// Has no private twin. A reused instance keeps its own value, and a new instance gets it
		/// copied in the else branch of GetEnumerator.
		/// </summary>
		public ImportTypes importer;
		private IEnumerable<KeyValuePair<SecurableKey, TEntries>> source;
		public IEnumerable<KeyValuePair<SecurableKey, TEntries>> Source;
		/// <summary>
		/// Only source entries whose rule id equals kind are kept; all others are skipped.
		/// </summary>
		private int kind;
		public int Kind;
		/// <summary>
		/// Every output entry gets this rule id in place of its original one.
		/// </summary>
		private int ruleId;
		public int RuleId;
		private BitSet mask;
		private IEnumerator<KeyValuePair<SecurableKey, TEntries>> sourceEnumerator;

		[DebuggerHidden]
		public BoundPermissionIterator(int state)
		{
			this.state = state;
			this.initialThreadId = Environment.CurrentManagedThreadId;
		}

		bool IEnumerator.MoveNext()
		{
			try {
				switch (this.state) {
					case 0:
						this.state = -1;
						// The endpoint permission is looked up once through the importer's
						// resolver, using a FormatStrings name, and reused for every key.
						this.mask = this.importer.permissionResolver.GetPermission((SecurableTarget)Ellavan.SQLA.Sit.ObjectModel.PermissionClass.ENDPOINT, FormatStrings.GetString(1048367336));
						this.sourceEnumerator = this.source.GetEnumerator();
						this.state = -3;
						break;
					case 1:
						this.state = -3;
						break;
					default:
						return false;
				}
				if (this.sourceEnumerator.MoveNext()) {
					KeyValuePair<SecurableKey, TEntries> pair = this.sourceEnumerator.Current;
					List<global::AclEntry> entries = new List<global::AclEntry>();
					foreach (global::AclEntry entry in pair.Value) {
						// Entries with a different rule id are ignored entirely and never reach
						// the output list.
						if (entry.GetRuleId() == this.kind) {
							SettingsSource settings = entry.GetSettings();
							// Each slot becomes the whole of mask if it shares any bit with mask,
							// and empty otherwise. Example: mask {A,B} and first slot {B,C} give
							// {A,B}; second slot {C} gives empty.
							SettingsSource masked = new SettingsSource(settings.GetId(), new BitSet[] {
								(settings.GetFirstMask() & this.mask) != BitSet.Empty ? this.mask : BitSet.Empty,
								(settings.GetSecondMask() & this.mask) != BitSet.Empty ? this.mask : BitSet.Empty,
								(settings.GetThirdMask() & this.mask) != BitSet.Empty ? this.mask : BitSet.Empty
							});
							// An entry is dropped when no slot overlaps the mask.
							if (masked.GetFirstMask() != BitSet.Empty || masked.GetSecondMask() != BitSet.Empty || masked.GetThirdMask() != BitSet.Empty) {
								entries.Add(new global::AclEntry(this.ruleId, masked));
							}
						}
					}
					// A key is still yielded when all its entries were dropped; its list is then
					// empty.
					this.current = new KeyValuePair<SecurableKey, ICollection<global::AclEntry>>(pair.Key, entries);
					this.state = 1;
					return true;
				}
				this.ReleaseEnumerator();
				this.sourceEnumerator = null;
				return false;
			}
			catch {
				((IDisposable)this).Dispose();
				throw;
			}
		}

		private void ReleaseEnumerator()
		{
			this.state = -1;
			if (this.sourceEnumerator != null) {
				this.sourceEnumerator.Dispose();
			}
		}

		KeyValuePair<SecurableKey, ICollection<global::AclEntry>> IEnumerator<KeyValuePair<SecurableKey, ICollection<global::AclEntry>>>.Current
		{
			[DebuggerHidden]
			get {
				return this.current;
			}
		}

		[DebuggerHidden]
		void IEnumerator.Reset()
		{
			throw new NotSupportedException();
		}

		object IEnumerator.Current
		{
			[DebuggerHidden]
			get {
				return this.current;
			}
		}

		[DebuggerHidden]
		IEnumerator<KeyValuePair<SecurableKey, ICollection<global::AclEntry>>> IEnumerable<KeyValuePair<SecurableKey, ICollection<global::AclEntry>>>.GetEnumerator()
		{
			BoundPermissionIterator<TEntries> iterator;
			if (this.state == -2 && this.initialThreadId == Environment.CurrentManagedThreadId) {
				this.state = 0;
				iterator = this;
			}
			else {
				// A new instance needs importer passed across explicitly, because only the other
				// inputs are copied below.
				iterator = new BoundPermissionIterator<TEntries>(0);
				iterator.importer = this.importer;
			}
			iterator.kind = this.Kind;
			iterator.ruleId = this.RuleId;
			iterator.source = this.Source;
			return iterator;
		}

		[DebuggerHidden]
		IEnumerator IEnumerable.GetEnumerator()
		{
			return ((IEnumerable<KeyValuePair<SecurableKey, ICollection<global::AclEntry>>>)this).GetEnumerator();
		}
	}

	private sealed partial class PendingObjectEntry
	{
		private readonly Ellavan.SQLA.Sit.ObjectModel.ObjectId objectId;
		private readonly string label;
		private readonly string scope;

		/// <summary>
		/// The arguments come in the order scope, then label, which differs from the field order.
		/// </summary>
		public PendingObjectEntry(Ellavan.SQLA.Sit.ObjectModel.ObjectId objectId, string scope, string label)
		{
			this.objectId = objectId;
			this.label = label;
			this.scope = scope;
		}

		public Ellavan.SQLA.Sit.ObjectModel.ObjectId GetObjectId()
		{
			return this.objectId;
		}

		public string GetLabel()
		{
			return this.label;
		}

		public string GetScope()
		{
			return this.scope;
		}
	}

	private sealed partial class ChildEntriesEnumerator : IEnumerable<KeyValuePair<SecurableKey, ICollection<global::AclEntry>>>, IEnumerable, IEnumerator<KeyValuePair<SecurableKey, ICollection<global::AclEntry>>>, IDisposable, IEnumerator
	{
		/// <summary>
		/// 0 means start, 1 means after the combined scope entry, 2 means paused inside the child
		/// loop, -3 means inside that loop, and -1 means done.
		/// </summary>
		private int state;
		private KeyValuePair<SecurableKey, ICollection<global::AclEntry>> current;
		private int initialThreadId;
		private IEnumerable<KeyValuePair<AccessCheckBase, SecurableKey>> source;
		public IEnumerable<KeyValuePair<AccessCheckBase, SecurableKey>> Source;
		private SecurableKey scope;
		public SecurableKey Scope;
		private TargetSet context;
		public TargetSet Context;
		private IEnumerator<KeyValuePair<AccessCheckBase, SecurableKey>> sourceEnumerator;

		[DebuggerHidden]
		public ChildEntriesEnumerator(int state)
		{
			this.state = state;
			this.initialThreadId = Environment.CurrentManagedThreadId;
		}

		bool IEnumerator.MoveNext()
		{
			try {
				switch (this.state) {
					case 0:
						// The first yield is one pair keyed by scope that gathers rules from every
						// child. Source is walked fully here and then again from state 1, so it
						// must support being enumerated twice.
						this.state = -1;
						List<global::AclEntry> entries = new List<global::AclEntry>();
						foreach (KeyValuePair<AccessCheckBase, SecurableKey> pair in this.source) {
							// The combined query passes the scope's id first, the child's id
							// second, and the scope's target.
							entries.AddRange(pair.Key.QueryRules(this.scope.GetId(), pair.Value.GetId(), this.scope.GetTarget(), this.context));
						}
						// With an empty source this is still yielded, as a scope pair with an
						// empty list.
						this.current = new KeyValuePair<SecurableKey, ICollection<global::AclEntry>>(this.scope, entries);
						this.state = 1;
						return true;
					// After the combined entry, a second pass starts that yields one pair per
					// child.
					case 1:
						this.state = -1;
						this.sourceEnumerator = this.source.GetEnumerator();
						this.state = -3;
						break;
					case 2:
						this.state = -3;
						break;
					default:
						return false;
				}
				if (this.sourceEnumerator.MoveNext()) {
					KeyValuePair<AccessCheckBase, SecurableKey> child = this.sourceEnumerator.Current;
					// The per-child query passes the child's own id as both ids and its own
					// target. Example: two children yield three pairs in all: the scope, child
					// one, then child two.
					this.current = new KeyValuePair<SecurableKey, ICollection<global::AclEntry>>(child.Value, child.Key.QueryRules(child.Value.GetId(), child.Value.GetId(), child.Value.GetTarget(), this.context));
					this.state = 2;
					return true;
				}
				// The child pass is over: release the enumerator and finish, so further calls
				// return false.
				this.ReleaseEnumerator();
				this.sourceEnumerator = null;
				return false;
			}
			catch {
				((IDisposable)this).Dispose();
				throw;
			}
		}

		private void ReleaseEnumerator()
		{
			this.state = -1;
			if (this.sourceEnumerator != null) {
				this.sourceEnumerator.Dispose();
			}
		}

		KeyValuePair<SecurableKey, ICollection<global::AclEntry>> IEnumerator<KeyValuePair<SecurableKey, ICollection<global::AclEntry>>>.Current
		{
			[DebuggerHidden]
			get {
				return this.current;
			}
		}

		[DebuggerHidden]
		void IEnumerator.Reset()
		{
			throw new NotSupportedException();
		}

		object IEnumerator.Current
		{
			[DebuggerHidden]
			get {
				return this.current;
			}
		}

		[DebuggerHidden]
		IEnumerator<KeyValuePair<SecurableKey, ICollection<global::AclEntry>>> IEnumerable<KeyValuePair<SecurableKey, ICollection<global::AclEntry>>>.GetEnumerator()
		{
			ChildEntriesEnumerator enumerator;
			if (this.state == -2 && this.initialThreadId == Environment.CurrentManagedThreadId) {
				this.state = 0;
				enumerator = this;
			}
			else {
				enumerator = new ChildEntriesEnumerator(0);
			}
			enumerator.scope = this.Scope;
			enumerator.source = this.Source;
			enumerator.context = this.Context;
			return enumerator;
		}

		[DebuggerHidden]
		IEnumerator IEnumerable.GetEnumerator()
		{
			return ((IEnumerable<KeyValuePair<SecurableKey, ICollection<global::AclEntry>>>)this).GetEnumerator();
		}
	}

	private sealed partial class MaskedRuleEnumerator : IEnumerable<global::AclEntry>, IEnumerable, IEnumerator<global::AclEntry>, IDisposable, IEnumerator
	{
		private int state;
		private global::AclEntry current;
		private int initialThreadId;
		private IEnumerable<global::AclEntry> source;
		public IEnumerable<global::AclEntry> Source;
		/// <summary>
		/// The bits stripped from every entry; they are captured at GetEnumerator.
		/// </summary>
		private BitSet mask;
		public BitSet Mask;
		private IEnumerator<global::AclEntry> sourceEnumerator;

		[DebuggerHidden]
		public MaskedRuleEnumerator(int state)
		{
			this.state = state;
			this.initialThreadId = Environment.CurrentManagedThreadId;
		}

		bool IEnumerator.MoveNext()
		{
			try {
				switch (this.state) {
					case 0:
						this.state = -1;
						this.sourceEnumerator = this.source.GetEnumerator();
						this.state = -3;
						break;
					case 1:
						this.state = -3;
						break;
					default:
						return false;
				}
				if (this.sourceEnumerator.MoveNext()) {
					global::AclEntry entry = this.sourceEnumerator.Current;
					SettingsSource settings = entry.GetSettings();
					BitSet[] masks = new BitSet[3];
					// Mask bits are removed from each of the three slots, while the rule id and
					// settings id are kept. Example: first slot {A,B,C} minus mask {B} gives
					// {A,C}.
					masks[0] = settings.GetFirstMask().Except(this.mask);
					masks[1] = settings.GetSecondMask().Except(this.mask);
					masks[2] = settings.GetThirdMask().Except(this.mask);
					SettingsSource remaining = new SettingsSource(settings.GetId(), masks);
					// The entry is yielded even when all three slots end up empty; nothing is
					// filtered out here.
					this.current = new global::AclEntry(entry.GetRuleId(), remaining);
					this.state = 1;
					return true;
				}
				// The source is exhausted: dispose its enumerator and mark the run finished.
				this.ReleaseEnumerator();
				this.sourceEnumerator = null;
				return false;
			}
			catch {
				((IDisposable)this).Dispose();
				throw;
			}
		}

		private void ReleaseEnumerator()
		{
			this.state = -1;
			if (this.sourceEnumerator != null) {
				this.sourceEnumerator.Dispose();
			}
		}

		global::AclEntry IEnumerator<global::AclEntry>.Current
		{
			[DebuggerHidden]
			get {
				return this.current;
			}
		}

		[DebuggerHidden]
		void IEnumerator.Reset()
		{
			throw new NotSupportedException();
		}

		object IEnumerator.Current
		{
			[DebuggerHidden]
			get {
				return this.current;
			}
		}

		[DebuggerHidden]
		IEnumerator<global::AclEntry> IEnumerable<global::AclEntry>.GetEnumerator()
		{
			MaskedRuleEnumerator enumerator;
			if (this.state == -2 && this.initialThreadId == Environment.CurrentManagedThreadId) {
				this.state = 0;
				enumerator = this;
			}
			else {
				enumerator = new MaskedRuleEnumerator(0);
			}
			// Source is copied by reference, so changes to the underlying collection show up while
			// this enumerator is read.
			enumerator.source = this.Source;
			enumerator.mask = this.Mask;
			return enumerator;
		}

		[DebuggerHidden]
		IEnumerator IEnumerable.GetEnumerator()
		{
			return ((IEnumerable<global::AclEntry>)this).GetEnumerator();
		}
	}
}
