// Written from their callers (ActiveDirectorySyntaxResolver, AttributeSyntaxLdapProvider): an
// attribute's oMObjectClass value and the (attributeSyntax, oMSyntax, oMObjectClass) triple that
// selects an ActiveDirectorySyntax.
using System;

internal sealed class BinaryAttributeValue
{
    private readonly byte[] _data;

    public BinaryAttributeValue(byte[] data)
    {
        _data = data;
    }

    public bool SameBytes(BinaryAttributeValue other)
    {
        if (other == null || _data.Length != other._data.Length)
            return false;
        for (int i = 0; i < _data.Length; i++)
        {
            if (_data[i] != other._data[i])
                return false;
        }
        return true;
    }
}

internal sealed class SyntaxMatcher
{
    private readonly string _attributeSyntax;
    private readonly int _omSyntax;
    private readonly BinaryAttributeValue _omObjectClass;

    public SyntaxMatcher(string attributeSyntax, int omSyntax, BinaryAttributeValue omObjectClass)
    {
        _attributeSyntax = attributeSyntax;
        _omSyntax = omSyntax;
        _omObjectClass = omObjectClass;
    }

    /// <summary>
    /// True when the other triple has the same syntax OID and oMSyntax, and, where this one names an
    /// oMObjectClass, the same oMObjectClass.
    /// </summary>
    public bool Matches(SyntaxMatcher other)
    {
        if (!string.Equals(_attributeSyntax, other._attributeSyntax, StringComparison.Ordinal) || _omSyntax != other._omSyntax)
            return false;
        return _omObjectClass == null || _omObjectClass.SameBytes(other._omObjectClass);
    }
}
