/*
 * Describes one recorded change: a change-type code, a property value or principal-reference
 * value, and its session and item.
 */
namespace Ellavan.Common.StateInTimeUpload
{
    public interface IConfRepChange : IConfRepObjectInfo
    {
        int ObjectChangeType { get; set; }
        IConfRepPropertyValue Value { get; set; }
        IConfRepReferencedPropertyValue ReferencedValue { get; set; }
        IConfRepSession Session { get; set; }
        IConfRepItem Item { get; set; }
    }
}
