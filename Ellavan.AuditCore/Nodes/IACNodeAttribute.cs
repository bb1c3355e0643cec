// Part of Ellavan.AuditCore, the product's core, missing from the tree and written from its callers.
using System;

namespace Ellavan.AuditCore
{
    /// <summary>
    /// A typed, named value of a node, live: SetValue changes the node. GetString gives any scalar as text; the other getters
    /// convert where the value allows it and throw InvalidCastException/FormatException otherwise.
    /// </summary>
    public interface IACNodeAttribute
    {
        string Name { get; }
        string GetName();
        AttributeType ValueType { get; }
        AttributeType GetValueType();
        /// <summary>True for an attribute set with no value (IACNode.SetEmptyAttribute).</summary>
        bool Empty { get; }
        /// <summary>The value as held (null when Empty); arrays are the attribute's own.</summary>
        object Value { get; }
        /// <summary>Changes the value in the node that holds the attribute.</summary>
        void SetValue(string value);

        string GetString();
        bool GetBool();
        int GetInt32();
        long GetInt64();
        uint GetUInt32();
        ulong GetUInt64();
        Guid GetGuid();
        byte[] GetBinary();
        string[] GetMVString();
        int[] GetMVInt32();
        long[] GetMVInt64();
        bool[] GetMVBool();
        Guid[] GetMVGuid();
    }
}
