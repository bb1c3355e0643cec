// Part of Ellavan.AuditCore, the product's core, missing from the tree and written from its callers.
namespace Ellavan.AuditCore
{
    /// <summary>
    /// Value type of a node attribute. The numbers are written by the serializers, so they must
    /// not change.
    /// </summary>
    public enum AttributeType
    {
        None = 0,
        String = 1,
        Int32 = 2,
        Int64 = 3,
        UInt32 = 4,
        UInt64 = 5,
        Bool = 6,
        Guid = 7,
        Binary = 8,
        /// <summary>A string kept apart from String by its type only (callers read both with GetString).</summary>
        Text = 9,
        ArrayOfString = 10,
        ArrayOfInt32 = 11,
        ArrayOfInt64 = 12,
        ArrayOfBool = 13,
        ArrayOfGuid = 14,
        GUID = Guid,
    }
}
