/*
 * A property value as text, carried together with its BeforeValue.
 */
namespace Ellavan.Common.StateInTimeUpload
{
    public interface IConfRepPropertyValue : IConfRepPropertyInfo
    {
        string Value { get; set; }
        string BeforeValue { get; set; }
    }
}
