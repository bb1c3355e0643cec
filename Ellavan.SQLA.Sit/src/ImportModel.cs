// Written from their callers in the importer (ImportTypes.*, ConfRepObjectIdCache, NullableKeyComparer,
// ImportErrorMapper): the small value types the SQL Server importer passes around, lost from
// Ellavan.SQLA.Sit. The decompiled callers read some fields under more than one getter name; each
// name is kept as a getter of the same field.
using System;
using System.Collections.Generic;
using Ellavan.SQLA.Sit.ObjectModel;

/// <summary>
/// A principal node written to the store: its store id (read as the "retry count" by the
/// callers), its object GUID (the "token") and whether the principal is enabled.
/// </summary>
internal sealed class SessionToken
{
    private readonly int? objectId;
    private readonly bool enabled;
    private int retryCount;
    private Guid token;

    public SessionToken(bool enabled)
    {
        this.enabled = enabled;
    }

    public SessionToken(int objectId, bool enabled)
    {
        this.objectId = objectId;
        this.enabled = enabled;
    }

    /// <summary>A node already written: its store id and object GUID; it counts as enabled.</summary>
    public SessionToken(int retryCount, Guid token)
    {
        this.retryCount = retryCount;
        this.token = token;
        this.enabled = true;
    }

    public int GetRetryCount() => retryCount;

    public void SetRetryCount(int value) => retryCount = value;

    public Guid GetToken() => token;

    public void SetToken(Guid value) => token = value;

    public bool GetEnabled() => enabled;
}

/// <summary>
/// The grantor and permission bits of one rule: grant, grant-with-option, deny and revoke (the
/// slots the callers build and read back).
/// </summary>
internal sealed class SettingsSource
{
    private readonly int id;
    private readonly BitSet[] masks = { BitSet.Empty, BitSet.Empty, BitSet.Empty, BitSet.Empty };

    public SettingsSource(int id, BitSet[] masks)
    {
        this.id = id;
        for (int i = 0; i < masks.Length && i < this.masks.Length; i++)
            this.masks[i] = masks[i] ?? BitSet.Empty;
    }

    /// <summary>The bits go to the slot of the permission's state (GRANT_WITH_GRANT_OPTION to the second).</summary>
    public SettingsSource(int id, PermissionState state, BitSet bits)
    {
        this.id = id;
        this.masks[SlotOf(state)] = bits ?? BitSet.Empty;
    }

    private static int SlotOf(PermissionState state)
    {
        switch (state)
        {
            case PermissionState.GRANT:
                return 0;
            case PermissionState.GRANT_WITH_GRANT_OPTION:
                return 1;
            case PermissionState.DENY:
                return 2;
            default:
                return 3;
        }
    }

    public int GetId() => id;
    public int GetGrantorId() => id;
    public int GetTrusteeId() => id;

    public BitSet GetGrantBits() => masks[0];
    public BitSet GetFirstBits() => masks[0];
    public BitSet GetFirstMask() => masks[0];
    public BitSet GetPrimaryMask() => masks[0];

    public BitSet GetGrantWithOptionBits() => masks[1];
    public BitSet GetSecondBits() => masks[1];
    public BitSet GetSecondMask() => masks[1];
    public BitSet GetSecondaryMask() => masks[1];
    public BitSet GetAdditionalMask() => masks[1];

    public BitSet GetDenyBits() => masks[2];
    public BitSet GetThirdMask() => masks[2];
    public BitSet GetThirdBits() => masks[2];
    public BitSet GetEffectiveMask() => masks[2];

    public BitSet GetRevokeBits() => masks[3];

    // The ConfRep objects that store a rule's settings (ConfRepObjectBuilder.CreateOptionValue,
    // ConfRepObjectBuilder2.BuildDatabaseObject) read the id and the first three masks under
    // these names.
    public int GetOptionId() => id;
    public int asb() => id;
    public BitSet GetConfiguredValue() => masks[0];
    public BitSet asc() => masks[0];
    public BitSet GetRunValue() => masks[1];
    public BitSet asd() => masks[1];
    public BitSet GetDefaultValue() => masks[2];
    public BitSet ase() => masks[2];

    public override bool Equals(object obj)
    {
        var other = obj as SettingsSource;
        if (other == null || other.id != id)
            return false;
        for (int i = 0; i < masks.Length; i++)
        {
            if (masks[i] != other.masks[i])
                return false;
        }
        return true;
    }

    public override int GetHashCode() => id;
}

/// <summary>One rule: the principal it applies to and its grantor and bits.</summary>
internal sealed class AclEntry
{
    private readonly int principalId;
    private readonly SettingsSource settings;

    public AclEntry(int principalId, SettingsSource settings)
    {
        this.principalId = principalId;
        this.settings = settings;
    }

    public int GetPrincipalId() => principalId;
    public int GetRuleId() => principalId;
    public int GetId() => principalId;
    public int GetObjectId() => principalId;

    public SettingsSource GetGrantValue() => settings;
    public SettingsSource GetSettings() => settings;
    public SettingsSource GetFlags() => settings;
    public SettingsSource GetSource() => settings;
}

/// <summary>A dictionary key that may stand for null (ConfRepObjectIdCache).</summary>
internal struct NullableKey<T> where T : struct
{
    private readonly bool hasValue;
    private readonly T value;

    private NullableKey(T? value)
    {
        hasValue = value.HasValue;
        this.value = value.GetValueOrDefault();
    }

    public static explicit operator NullableKey<T>(T? value) => new NullableKey<T>(value);

    public static explicit operator T?(NullableKey<T> key) => key.hasValue ? key.value : (T?)null;
}

/// <summary>
/// An import error about one record: its text (the identity), the scope it was met in and the
/// scope being imported. Made from the text alone, it is the special case with no scopes.
/// </summary>
internal sealed class ImportRecordException : Exception
{
    private readonly string identity;
    private readonly string scope;
    private readonly string currentScope;
    private readonly bool isSpecialCase;

    public ImportRecordException(string identity)
        : base(identity)
    {
        this.identity = identity;
        this.isSpecialCase = true;
    }

    public ImportRecordException(string identity, string scope, string currentScope)
        : base(identity)
    {
        this.identity = identity;
        this.scope = scope;
        this.currentScope = currentScope;
    }

    public string GetIdentity() => identity;
    public string GetScope() => scope;
    public string GetCurrentScope() => currentScope;
    public bool IsSpecialCase() => isSpecialCase;
}

/// <summary>An import error that carries only its text.</summary>
internal sealed class ImportMessageException : Exception
{
    private readonly string detailText;

    public ImportMessageException(string detailText)
        : base(detailText)
    {
        this.detailText = detailText;
    }

    public string GetDetailText() => detailText;
}

/// <summary>
/// The rules on one securable by principal id; the permissions a set of principals holds there are
/// what their rules grant (with or without grant option) less what they deny.
/// </summary>
internal sealed class ImportOptions
{
    private readonly IDictionary<int, SettingsSource> rulesByPrincipal;

    public ImportOptions(IDictionary<int, SettingsSource> rulesByPrincipal)
    {
        this.rulesByPrincipal = rulesByPrincipal;
    }

    public BitSet ResolvePermissions(IEnumerable<int> principalIds)
    {
        BitSet granted = BitSet.Empty;
        BitSet denied = BitSet.Empty;
        foreach (int id in principalIds)
        {
            SettingsSource rule;
            if (!rulesByPrincipal.TryGetValue(id, out rule))
                continue;
            granted |= rule.GetGrantBits() | rule.GetGrantWithOptionBits();
            denied |= rule.GetDenyBits();
        }
        return granted.Except(denied);
    }

    public BitSet GetPermissions(IEnumerable<int> principalIds) => ResolvePermissions(principalIds);

    public BitSet GetPermissionBits(IEnumerable<int> principalIds) => ResolvePermissions(principalIds);
}

/// <summary>A mask as the text of a ConfRep property (its hex form, BitSet.ToHexString).</summary>
internal static class BitSetPropertyText
{
    public static string ToPropertyString(this BitSet bits) => bits.ToHexString();

    public static string apa(this BitSet bits) => bits.ToHexString();
}
