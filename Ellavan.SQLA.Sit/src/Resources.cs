// Stands in for string resources of Ellavan.SQLA.Sit whose .resx and designer code were not in the
// tree (Resources of the collector, the importer's Sqla_* traces, the ConfRep property and type
// names, the object path categories, the database checks' texts). The names are plain in the code;
// each text is the plain meaning of its name, with the placeholders its callers fill.
namespace Ellavan.SQLA.Sit
{
    internal static class Resources
    {
        internal static string ForcedStop => "Collection was stopped by request.";
        internal static string ErrorExtractingTemplateMessage => "Error while extracting the server snapshot: {0}";
        internal static string ErrExtractingTemplateMessage => "Error while extracting database {0}: {1}";
        internal static string FailedExtractDbErrorInitLabel => "Failed to extract database {0}: {1}";
        internal static string MountingDatabase => "Connecting to server ";
        internal static string ServerUnmounted => "Disconnected from server ";
        internal static string UserNotInAdminRoleWarning => "The account {0} is not a member of the sysadmin server role; some objects may not be collected.";
        internal static string ServerDetected => "Server {0} detected, version {1}.";
        internal static string OmittedGroupMemberInOmitList => "Group members omitted by the omit list on ";
        internal static string OmittedObjectTypeInOmitList => "Object type {0} is omitted by the omit list.";
        internal static string ValidatingComputeNameWarning => "Could not validate the computer name {0}: {1}";
        internal static string TableImporter1 => "Object type {0} is not a user table; no table is built.";
        internal static string UpdatingBuiltinAudit23 => "name";
    }
}

namespace Ellavan.Common.SitLib.Properties
{
    internal static class Resources
    {
        internal static string Sqla_UnknownPrincipalInDbObjPermissionProtoNoException => "Unknown principal in the permissions of object {0} ({1}).";
        internal static string Sqla_UnknownPermissionesInDbObjPermissionProtoNoException => "Unknown permissions on object {0} ({1}).";
        internal static string Sqla_ObjTargetIdNotFound => "Parent {0} of object {1} was not found ({2}).";
        internal static string Sqla_PrincipalConformityNotFound => "No principal matches the owner of object {0} ({1}).";
        internal static string Sqla_PrincipalConformityNotImported => "Principal {0} owning object {1} was not imported ({2}).";
    }
}
