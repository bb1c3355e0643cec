// Written from its subclasses and callers (ServerPermissionClass, DatabaseClassKind,
// DefaultTemplateCatalog, ChildEntriesEnumerator): the base of the fixed-role permission templates,
// lost from Ellavan.SQLA.Sit.
using System.Collections.Generic;

/// <summary>
/// A named template (a fixed role) that grants and denies named permissions of one permission
/// class. QueryRules gives the rule it puts on a securable: the template's scope as grantee, the
/// granted and denied permission bits of the target's class.
/// </summary>
internal abstract class ClassKindBase : AccessCheckBase
{
    private readonly ICollection<string> granted;
    private readonly ICollection<string> denied;

    protected ClassKindBase(string name, ICollection<string> granted, ICollection<string> denied)
        : base(name)
    {
        this.granted = granted;
        this.denied = denied;
    }

    /// <summary>The permission class whose permissions the names stand for.</summary>
    protected abstract SecurableTarget ClassKind { get; }

    public override ICollection<global::AclEntry> QueryRules(int scopeId, int itemId, SecurableTarget target, TargetSet targets)
    {
        BitSet grant = CombineAccess(ClassKind, granted, targets);
        BitSet deny = CombineAccess(ClassKind, denied, targets);
        return new List<global::AclEntry>
        {
            new global::AclEntry(itemId, new SettingsSource(itemId, new BitSet[] { grant, BitSet.Empty, deny }))
        };
    }
}
