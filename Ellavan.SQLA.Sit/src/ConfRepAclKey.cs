/*
 * A dictionary key that holds either one ConfRepACLType or the Any sentinel. Equality treats two
 * sentinels as equal and two values as equal when they match, but Any never equals a concrete
 * value.
 */
using Ellavan.SQLA.Sit.Upload.DataBase.ConfRep;

internal sealed class ConfRepAclKey
{
    private ConfRepAclKey(ConfRepACLType value)
    {
        m_Value = value;
    }

    private ConfRepAclKey()
    {
        m_IsUknown = true;
    }

    public static readonly ConfRepAclKey Any = new ConfRepAclKey();

    public static implicit operator ConfRepAclKey(ConfRepACLType value)
    {
        return new ConfRepAclKey(value);
    }

    public override bool Equals(object obj)
    {
        // A non-key object casts to null, and == then returns false, because this is never null.
        return (obj as ConfRepAclKey) == this;
    }

    public override int GetHashCode()
    {
        // The unknown flag is mixed in so Any and a value key hash apart, keeping GetHashCode
        // consistent with ==.
        int code = m_IsUknown.GetHashCode();
        if (m_Value.HasValue)
            code ^= m_Value.GetHashCode();
        return code;
    }

    public static bool operator == (ConfRepAclKey x, ConfRepAclKey y)
    {
        if (((object)x == (object)y))
            return true;
        if (((object)x == null) || ((object)y == null))
            return false;
        if (x.m_IsUknown && y.m_IsUknown)
            return true;
        // Both values must match and be present, so two keys with no value only compare equal
        // through the unknown check above.
        return (x.m_Value == y.m_Value) && x.m_Value.HasValue;
    }

    public static bool operator !=(ConfRepAclKey x, ConfRepAclKey y)
    {
        return !(x == y);
    }

    private ConfRepACLType? m_Value;
    private bool m_IsUknown;
}
