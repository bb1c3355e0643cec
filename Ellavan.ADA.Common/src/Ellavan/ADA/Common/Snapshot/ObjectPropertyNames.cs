// Written from their callers (AlertDump, AlertDumpStringConvertor): the names the properties of a
// snapshot object and of its properties context are kept under. Directory attributes keep their
// LDAP display names; the others are named as their constants.
namespace Ellavan.ADA.Common.Snapshot
{
    public static class kObjectPropertyNames
    {
        public const string CanonicalName = "canonicalName";
        public const string DistinguishedName = "distinguishedName";
        public const string ObjectCategory = "objectCategory";
        public const string InternalApplicationDirectoryObjectId = "InternalApplicationDirectoryObjectId";
    }

    public static class kObjectPropertiesContextPropertyNames
    {
        public const string DistinguishedName = "distinguishedName";
        public const string ObjectSid = "objectSid";
        public const string ObjType = "ObjType";
        public const string ParentId = "ParentId";
    }
}
