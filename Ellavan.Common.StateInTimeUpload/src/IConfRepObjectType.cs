/*
 * Names an object type; property metadata refers to it through IConfRepPropertyInfo.
 */
namespace Ellavan.Common.StateInTimeUpload
{
    public interface IConfRepObjectType
    {
        string ObjectTypeName { get; set; }
    }
}
