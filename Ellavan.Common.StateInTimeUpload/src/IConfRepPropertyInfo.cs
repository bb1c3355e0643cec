/*
 * Ties a property to the object type and the object GUID it belongs to.
 */
namespace Ellavan.Common.StateInTimeUpload
{
    public interface IConfRepPropertyInfo
    {
        IConfRepObjectType ObjectType { get; set; }
        string ObjectGUID { get; set; }
        IConfRepObjectProperty ObjectProperty { get; set; }
    }
}
