/*
 * Nested helpers for the type importer that turn object permission maps into ACL rule pairs, plus
 * equality comparers and state holders. ObjectIdEnumerator and SecurableEntriesEnumerator are
 * hand-written lazy iterators, each acting as both the enumerable and its enumerator. A caller
 * sets the public fields, and GetEnumerator copies them into private fields that MoveNext reads.
 * ObjectIdEnumerator walks every object permission, logs a warning for each entry it cannot
 * resolve, and yields one generated rule per entry. SecurableEntriesEnumerator yields the
 * class-level ACL collection for each allowed securable. AceEqualityComparer builds on
 * ObjectIdComparer so ACE-like records can be deduplicated in hashed collections.
 */
using Ellavan.Common.SitLib.Properties;
using Ellavan.Common.SitLib.Upload.Importer;
using Ellavan.Common.SitLib.Upload.Importer.Common;
using Ellavan.Common.SitLib.Utils;
using Ellavan.SQLA.Sit.ObjectModel;
using Ellavan.SQLA.Sit.Upload.DataBase.ConfRep;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

internal partial class ImportTypes : CommonImporter
{
  private sealed partial class ObjectIdComparer : IEqualityComparer<ObjectId>
  {
    /// <summary>
    /// XORs the hashes of Id, Type and both scopes, so two ids that agree on all four fields always
    /// hash alike, whatever order the fields are compared in.
    /// </summary>
    public int GetHashCode(ObjectId obj) => obj.Id.GetHashCode() ^ obj.Type.GetHashCode() ^ intHasher.GetHashCode(obj.DbScope) ^ intHasher.GetHashCode(obj.ObjectScope);
  }

  /// <summary>
  /// Immutable pair of an optional principal source id and an enabled flag. Inside these
  /// enumerators the bare name AclEntry means this nested type, while global::AclEntry is a
  /// separate top-level rule type that the enumerators yield.
  /// </summary>
  public sealed class AclEntry
  {
    /// <summary>
    /// Null means no principal mapping exists, and ObjectIdEnumerator then reports
    /// Sqla_PrincipalConformityNotFound and emits no rule for the entry.
    /// </summary>
    private readonly int? sourceId;
    /// <summary>
    /// When true, ObjectIdEnumerator skips the entry if its parent's target already covers it, so
    /// only rights the parent lacks get a rule.
    /// </summary>
    private readonly bool isEnabled;

    public AclEntry(int? sourceId, bool isEnabled)
    {
      this.sourceId = sourceId;
      this.isEnabled = isEnabled;
    }

    public int? GetSourceId() => this.sourceId;

    public bool IsEnabled() => this.isEnabled;
  }

  private sealed partial class ObjectIdEnumerator : IEnumerable<KeyValuePair<SecurableKey, ICollection<global::AclEntry>>>, IEnumerable, IEnumerator<KeyValuePair<SecurableKey, ICollection<global::AclEntry>>>, IDisposable, IEnumerator
  {
    /// <summary>
    /// 0 means not started, -3 iterating, 1 resumed after a yield, and -1 finished. GetEnumerator
    /// checks for -2 before it reuses this instance.
    /// </summary>
    private int state;
    private KeyValuePair<SecurableKey, ICollection<global::AclEntry>> current;
    /// <summary>
    /// Recorded so GetEnumerator reuses this instance only on the thread that created it. Any other
    /// thread gets a fresh enumerator.
    /// </summary>
    private int initialThreadId;
    private ImportContext context;
    /// <summary>
    /// The public fields are the inputs set by the caller. MoveNext reads only the private copies,
    /// which GetEnumerator fills.
    /// </summary>
    public ImportContext Context;
    private IDictionary<ObjectId, SecurableKey> objectPermissions;
    public IDictionary<ObjectId, SecurableKey> ObjectPermissions;
    private IDictionary<ObjectId, AclEntry> objectAcls;
    public IDictionary<ObjectId, AclEntry> ObjectAcls;
    public ImportTypes Importer;
    private TargetSet rightsResolver;
    public TargetSet RightsResolver;
    private IDictionary<int, SessionToken> groupsById;
    public IDictionary<int, SessionToken> GroupsById;
    private string sourceName;
    /// <summary>
    /// Holds the position in objectPermissions between calls, because each yield returns from
    /// MoveNext in the middle of the loop.
    /// </summary>
    private IEnumerator<KeyValuePair<ObjectId, SecurableKey>> sourceEnumerator;

    [DebuggerHidden]
    public ObjectIdEnumerator(int state)
    {
      this.state = state;
      this.initialThreadId = Environment.CurrentManagedThreadId;
    }

    bool IEnumerator.MoveNext()
    {
      // Stays false only when an exception escapes the body, which lets the finally block dispose
      // the enumerator in that case alone.
      bool finished = false;
      try
      {
        ImportTypes importer = this.Importer;
        // First call: the database name is looked up once for all warning messages. It stays empty
        // when no context was supplied.
        if (this.state == 0)
        {
          this.state = -1;
          this.sourceName = string.Empty;
          if (this.context != null)
            this.sourceName = this.context.GetDatabaseName();
          this.sourceEnumerator = this.objectPermissions.GetEnumerator();
          this.state = -3;
        }
        else if (this.state == 1)
        {
          // A call after a yield resumes the while loop from the next source entry.
          this.state = -3;
        }
        else
        {
          // States -1 and -3 land here, so a finished or disposed enumerator keeps returning
          // false.
          finished = true;
          return false;
        }
        while (this.sourceEnumerator.MoveNext())
        {
          KeyValuePair<ObjectId, SecurableKey> entry = this.sourceEnumerator.Current;
          // Entries whose GetTarget() is DATABASE or OBJECT are passed over without a warning or a rule.
          if (entry.Value.GetTarget() == (SecurableTarget) PermissionClass.DATABASE || entry.Value.GetTarget() == (SecurableTarget) PermissionClass.OBJECT)
            continue;
          AclEntry acl;
          // A missing key and a stored null value give two different warnings. In neither case is
          // a rule yielded, and the loop moves to the next entry.
          if (!this.objectAcls.TryGetValue(entry.Value.GetObjectId(), out acl))
          {
            importer.trace.TraceError(Resources.Sqla_UnknownPrincipalInDbObjPermissionProtoNoException, new object[2]
            {
              FormatObjectId(entry.Value.GetObjectId()),
              this.sourceName
            });
            importer.RaiseImportError(SeverityLevel.Warning, this.context);
          }
          else if (acl == null)
          {
            importer.trace.TraceError(Resources.Sqla_UnknownPermissionesInDbObjPermissionProtoNoException, new object[2]
            {
              FormatObjectId(entry.Value.GetObjectId()),
              this.sourceName
            });
            importer.RaiseImportError(SeverityLevel.Warning, this.context);
          }
          else
          {
            if (acl.IsEnabled())
            {
              SecurableKey parent;
              // The parent is looked up in the same objectPermissions map by GetParentId. When the
              // parent's target covers this entry's target, the entry is skipped.
              if (this.objectPermissions.TryGetValue(entry.Value.GetParentId(), out parent))
              {
                if (this.rightsResolver.IsCoveredBy(parent.GetTarget(), entry.Value.GetTarget()))
                  continue;
              }
              else
              {
                // A missing parent is only a warning: execution falls through to the source id
                // checks, so a rule may still be emitted for this entry.
                importer.trace.TraceError(Resources.Sqla_ObjTargetIdNotFound, new object[3]
                {
                  FormatObjectId(entry.Value.GetParentId()),
                  FormatObjectId(entry.Value.GetObjectId()),
                  this.sourceName
                });
                importer.RaiseImportError(SeverityLevel.Warning, this.context);
              }
            }
            int? sourceId = acl.GetSourceId();
            if (!sourceId.HasValue)
            {
              importer.trace.TraceError(Resources.Sqla_PrincipalConformityNotFound, new object[2]
              {
                FormatObjectId(entry.Value.GetObjectId()),
                this.sourceName
              });
              importer.RaiseImportError(SeverityLevel.Warning, this.context);
            }
            else
            {
              SessionToken token;
              sourceId = acl.GetSourceId();
              // The principal must be in groupsById. If it is not, the source id itself is passed
              // to RaiseUniqueError along with the warning, and the entry is skipped.
              if (!this.groupsById.TryGetValue(sourceId.Value, out token))
              {
                sourceId = acl.GetSourceId();
                importer.trace.TraceError(Resources.Sqla_PrincipalConformityNotImported, new object[3]
                {
                  sourceId.Value,
                  FormatObjectId(entry.Value.GetObjectId()),
                  this.sourceName
                });
                sourceId = acl.GetSourceId();
                importer.RaiseUniqueError(SeverityLevel.Warning, sourceId.Value, this.context);
                continue;
              }
              // An entry whose target has no own bits produces no rule and no warning. The loop
              // simply continues.
              BitSet bits = this.rightsResolver.GetOwnBits(entry.Value.GetTarget());
              if (bits != BitSet.Empty)
              {
                int retryCount = token.GetRetryCount();
                // For own bits B the settings receive {B, B, Empty}, and the token's retry count
                // is passed both to the settings and to the rule.
                BitSet[] bitSets = new BitSet[3]
                {
                  bits,
                  bits,
                  BitSet.Empty
                };
                SettingsSource settings = new SettingsSource(retryCount, bitSets);
                global::AclEntry rule = new global::AclEntry(token.GetRetryCount(), settings);
                // Each yielded pair carries exactly one rule, wrapped in a one-element array.
                this.current = new KeyValuePair<SecurableKey, ICollection<global::AclEntry>>(entry.Value, new global::AclEntry[1] { rule });
                // Setting state to 1 before returning is what makes the next MoveNext resume the
                // loop rather than restart it.
                this.state = 1;
                finished = true;
                return true;
              }
            }
          }
        }
        // Exhaustion releases the source enumerator and sets state to -1, so further calls return
        // false at once.
        this.DisposeEnumerator();
        this.sourceEnumerator = null;
        finished = true;
        return false;
      }
      finally
      {
        if (!finished)
          ((IDisposable) this).Dispose();
      }
    }

    /// <summary>
    /// The null-conditional call lets this run safely even when iteration never started and no
    /// source enumerator exists.
    /// </summary>
    private void DisposeEnumerator()
    {
      this.state = -1;
      this.sourceEnumerator?.Dispose();
    }

    KeyValuePair<SecurableKey, ICollection<global::AclEntry>> IEnumerator<KeyValuePair<SecurableKey, ICollection<global::AclEntry>>>.Current
    {
      [DebuggerHidden] get => this.current;
    }

    /// <summary>
    /// Resetting is not supported. A new pass needs a fresh enumerator from GetEnumerator.
    /// </summary>
    [DebuggerHidden]
    void IEnumerator.Reset() => throw new NotSupportedException();

    object IEnumerator.Current
    {
      [DebuggerHidden] get => this.current;
    }

    [DebuggerHidden]
    IEnumerator<KeyValuePair<SecurableKey, ICollection<global::AclEntry>>> IEnumerable<KeyValuePair<SecurableKey, ICollection<global::AclEntry>>>.GetEnumerator()
    {
      ObjectIdEnumerator enumerator;
      // The instance is reused only when its state is -2 and the call comes from the creating
      // thread. Otherwise a new instance with state 0 is built. Only that new instance needs
      // Importer copied, because the reused one already holds it.
      if (this.state == -2 && this.initialThreadId == Environment.CurrentManagedThreadId)
      {
        this.state = 0;
        enumerator = this;
      }
      else
      {
        enumerator = new ObjectIdEnumerator(0);
        enumerator.Importer = this.Importer;
      }
      // Copying the inputs here fixes them for this pass, so changes to the public fields after
      // this call do not affect it.
      enumerator.groupsById = this.GroupsById;
      enumerator.objectPermissions = this.ObjectPermissions;
      enumerator.objectAcls = this.ObjectAcls;
      enumerator.context = this.Context;
      enumerator.rightsResolver = this.RightsResolver;
      return enumerator;
    }

    [DebuggerHidden]
    IEnumerator IEnumerable.GetEnumerator() => ((IEnumerable<KeyValuePair<SecurableKey, ICollection<global::AclEntry>>>) this).GetEnumerator();
  }

  private sealed partial class IdEnumerator : IEnumerable<KeyValuePair<int, ICollection<global::AclEntry>>>, IEnumerable, IEnumerator<KeyValuePair<int, ICollection<global::AclEntry>>>, IDisposable, IEnumerator
  {
    private int state;
    private KeyValuePair<int, ICollection<global::AclEntry>> current;
    private int initialThreadId;
    private TargetSet sourceItems;
    public TargetSet SourceItems;
    private int minId;
    public int MinId;
    private int maxId;
    public int MaxId;

    [DebuggerHidden]
    public IdEnumerator(int state)
    {
      this.state = state;
      this.initialThreadId = Environment.CurrentManagedThreadId;
    }

    /// <summary>
    /// This enumerator holds nothing to release, so disposal does nothing.
    /// </summary>
    [DebuggerHidden]
    void IDisposable.Dispose()
    {
    }

    KeyValuePair<int, ICollection<global::AclEntry>> IEnumerator<KeyValuePair<int, ICollection<global::AclEntry>>>.Current
    {
      [DebuggerHidden] get => this.current;
    }

    [DebuggerHidden]
    void IEnumerator.Reset() => throw new NotSupportedException();

    object IEnumerator.Current
    {
      [DebuggerHidden] get => this.current;
    }

    [DebuggerHidden]
    IEnumerator<KeyValuePair<int, ICollection<global::AclEntry>>> IEnumerable<KeyValuePair<int, ICollection<global::AclEntry>>>.GetEnumerator()
    {
      // Same reuse rule as the other enumerators. It copies only the id bounds and SourceItems and
      // needs no importer reference.
      IdEnumerator enumerator;
      if (this.state == -2 && this.initialThreadId == Environment.CurrentManagedThreadId)
      {
        this.state = 0;
        enumerator = this;
      }
      else
        enumerator = new IdEnumerator(0);
      enumerator.minId = this.MinId;
      enumerator.maxId = this.MaxId;
      enumerator.sourceItems = this.SourceItems;
      return enumerator;
    }

    [DebuggerHidden]
    IEnumerator IEnumerable.GetEnumerator() => ((IEnumerable<KeyValuePair<int, ICollection<global::AclEntry>>>) this).GetEnumerator();
  }

  private sealed partial class SecurableEntriesEnumerator : IEnumerable<KeyValuePair<SecurableKey, ICollection<global::AclEntry>>>, IEnumerable, IEnumerator<KeyValuePair<SecurableKey, ICollection<global::AclEntry>>>, IDisposable, IEnumerator
  {
    private int state;
    private KeyValuePair<SecurableKey, ICollection<global::AclEntry>> current;
    private int initialThreadId;
    public ImportTypes Importer;
    private IDictionary<SecurableObjectId, SecurableKey> securableObjectPermissions;
    public IDictionary<SecurableObjectId, SecurableKey> SecurableObjectPermissions;
    private HashSet<int> allowedIds;
    public HashSet<int> AllowedIds;
    /// <summary>
    /// Filled on the first MoveNext from the first entry of the importer's aclsByType. The
    /// enumerator then keeps it for the rest of the pass.
    /// </summary>
    private IDictionary<SecurableTarget, ICollection<global::AclEntry>> aclsByClass;
    private IEnumerator<KeyValuePair<SecurableObjectId, SecurableKey>> sourceEnumerator;

    [DebuggerHidden]
    public SecurableEntriesEnumerator(int state)
    {
      this.state = state;
      this.initialThreadId = Environment.CurrentManagedThreadId;
    }

    bool IEnumerator.MoveNext()
    {
      bool finished = false;
      try
      {
        ImportTypes importer = this.Importer;
        if (this.state == 0)
        {
          this.state = -1;
          // Enumerable.First throws InvalidOperationException when aclsByType is empty. When it
          // has several entries, only the first in enumeration order is used and the rest are
          // ignored.
          KeyValuePair<ConfRepACLType, IDictionary<SecurableTarget, ICollection<global::AclEntry>>> keyValuePair = ((IEnumerable<KeyValuePair<ConfRepACLType, IDictionary<SecurableTarget, ICollection<global::AclEntry>>>>) importer.aclsByType).First<KeyValuePair<ConfRepACLType, IDictionary<SecurableTarget, ICollection<global::AclEntry>>>>();
          this.aclsByClass = keyValuePair.Value;
          this.sourceEnumerator = this.securableObjectPermissions.GetEnumerator();
          this.state = -3;
        }
        else if (this.state == 1)
        {
          this.state = -3;
        }
        else
        {
          finished = true;
          return false;
        }
        while (this.sourceEnumerator.MoveNext())
        {
          KeyValuePair<SecurableObjectId, SecurableKey> keyValuePair = this.sourceEnumerator.Current;
          ICollection<global::AclEntry> acls;
          // A securable is also skipped silently when aclsByClass has no collection for its target
          // class.
          if (this.aclsByClass.TryGetValue(keyValuePair.Value.GetTarget(), out acls) && this.allowedIds.Contains(keyValuePair.Value.GetId()))
          {
            // The yielded collection is the same instance stored in aclsByClass, so every
            // securable of one class shares it, and a consumer that changes it changes it for all.
            // Entries whose GetId() is not in AllowedIds are skipped silently.
            this.current = new KeyValuePair<SecurableKey, ICollection<global::AclEntry>>(keyValuePair.Value, acls);
            this.state = 1;
            finished = true;
            return true;
          }
        }
        // Reached when the source is exhausted. State becomes -1 and the source enumerator is
        // released.
        this.DisposeEnumerator();
        this.sourceEnumerator = null;
        finished = true;
        return false;
      }
      finally
      {
        if (!finished)
          ((IDisposable) this).Dispose();
      }
    }

    private void DisposeEnumerator()
    {
      this.state = -1;
      this.sourceEnumerator?.Dispose();
    }

    KeyValuePair<SecurableKey, ICollection<global::AclEntry>> IEnumerator<KeyValuePair<SecurableKey, ICollection<global::AclEntry>>>.Current
    {
      [DebuggerHidden] get => this.current;
    }

    [DebuggerHidden]
    void IEnumerator.Reset() => throw new NotSupportedException();

    object IEnumerator.Current
    {
      [DebuggerHidden] get => this.current;
    }

    [DebuggerHidden]
    IEnumerator<KeyValuePair<SecurableKey, ICollection<global::AclEntry>>> IEnumerable<KeyValuePair<SecurableKey, ICollection<global::AclEntry>>>.GetEnumerator()
    {
      SecurableEntriesEnumerator enumerator;
      if (this.state == -2 && this.initialThreadId == Environment.CurrentManagedThreadId)
      {
        this.state = 0;
        enumerator = this;
      }
      else
      {
        enumerator = new SecurableEntriesEnumerator(0);
        enumerator.Importer = this.Importer;
      }
      // Only the permissions map and the allowed ids are copied here. aclsByClass is not copied,
      // because MoveNext loads it from the importer on its first call.
      enumerator.securableObjectPermissions = this.SecurableObjectPermissions;
      enumerator.allowedIds = this.AllowedIds;
      return enumerator;
    }

    [DebuggerHidden]
    IEnumerator IEnumerable.GetEnumerator() => ((IEnumerable<KeyValuePair<SecurableKey, ICollection<global::AclEntry>>>) this).GetEnumerator();
  }

  /// <summary>
  /// Two records are equal when their second object ids match under ObjectIdComparer and their
  /// third texts match ordinally, with null treated as empty. For example, null and "" compare
  /// equal and hash alike.
  /// </summary>
  private sealed class AceEqualityComparer : IEqualityComparer<ObjectReferenceException>
  {
    /// <summary>
    /// A single comparer instance shared by all AceEqualityComparer objects. It has no fields and
    /// so can be reused.
    /// </summary>
    private static readonly ObjectIdComparer objectIdComparer = new ObjectIdComparer();

    public bool Equals(ObjectReferenceException x, ObjectReferenceException y)
    {
      string xText = x.GetThirdText();
      if (xText == null)
        xText = string.Empty;
      string yText = y.GetThirdText();
      if (yText == null)
        yText = string.Empty;
      return ((IEqualityComparer<ObjectId>) AceEqualityComparer.objectIdComparer).Equals(x.GetSecondObjectId(), y.GetSecondObjectId()) && StringComparer.Ordinal.Equals(xText, yText);
    }

    /// <summary>
    /// Normalizes null text exactly as Equals does, so records that Equals treats as equal always
    /// produce the same hash.
    /// </summary>
    public int GetHashCode(ObjectReferenceException obj)
    {
      string text = obj.GetThirdText();
      if (text == null)
        text = string.Empty;
      return StringComparer.Ordinal.GetHashCode(text) ^ ((IEqualityComparer<ObjectId>) AceEqualityComparer.objectIdComparer).GetHashCode(obj.GetSecondObjectId());
    }
  }

  /// <summary>
  /// Pairs an importer with its map from NamedObject keys to session tokens.
  /// </summary>
  private struct ImportSnapshot
  {
    public ImportTypes Importer;
    public Dictionary<NamedObject, SessionToken> EntriesByKey;
  }

  /// <summary>
  /// Carries an importer, its source context and options, id sets, ordered and pending id lists,
  /// and token maps as one value. DefaultId may be null.
  /// </summary>
  private struct ImportContext2
  {
    public ImportTypes Importer;
    public HashSet<int> groupIds;
    public HashSet<int> objectIds;
    public HashSet<int> classIds;
    public HashSet<int> roleIds;
    public HashSet<int> containerIds;
    public Dictionary<int, SessionToken> GroupsById;
    public ImportContext Source;
    public List<int> pendingIds;
    public Dictionary<NamedObject, SessionToken> EntriesByKey;
    public List<int> removedIds;
    public ImportOptions Options;
    public int? DefaultId;
    public List<int> orderedIds;
  }
}
