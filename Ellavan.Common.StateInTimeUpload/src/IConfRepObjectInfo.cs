/*
 * Identity fields shared by captured objects and changes: type, name, GUID, path and SID.
 */
namespace Ellavan.Common.StateInTimeUpload
{
    public interface IConfRepObjectInfo
    {
        string ObjectType { get; set; }
        string ObjectName { get; set; }
        string ObjectGUID { get; set; }
        string ObjectPath { get; set; }
        string ObjectSid { get; set; }
    }
}
