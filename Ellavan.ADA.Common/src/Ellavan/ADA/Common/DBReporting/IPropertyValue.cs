/*
 * Contract for a named property value with its single-valued flag and the name, GUID, type, path
 * and SID of its object.
 */
namespace Ellavan.ADA.Common.DBReporting
{
    public interface IPropertyValue
    {
        string Name { get; set; }

        string Value { get; set; }

        bool SingleValued { get; set; }

        string ObjectName { get; set; }

        string ObjectGuid { get; set; }

        string ObjectType { get; set; }

        string ObjectPath { get; set; }

        string ObjectSid { get; set; }
    }
}
