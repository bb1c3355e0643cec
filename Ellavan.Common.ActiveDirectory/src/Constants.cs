// Constant holders of this assembly that were lost; written from their readers (Classes.cs,
// SecurityDescriptor, Tombstone, DirectorySchema, SchemaCacheStore).
internal static class AdLdapDirectoryControlKeys
{
    // LDAP_SERVER_SD_FLAGS_OID: the control that selects which parts of nTSecurityDescriptor are read.
    internal const string SecurityDescriptorControlOid = "1.2.840.113556.1.4.801";
}

internal static class LdapSchemaAttribute
{
    internal const string NTSecurityDescriptor = "nTSecurityDescriptor";
    internal const string LastKnownParent = "lastKnownParent";
}

internal static class CommaDelimiter
{
    internal const string Comma = ",";
}

// File names of the schema cache that DirectorySchema writes and reads in a cache directory.
internal static class CachedSchemaPaths
{
    internal const string SchemaBaseDNFileName = "SchemaProperties.cache";
    internal const string SchemaClassesFileName = "SchemaClasses.cache";
}

// Format strings of SchemaCacheStore's comma-separated line: every field but the last is followed
// by a comma, so Deserialize splits the line back into nine parts.
internal static class Strings
{
    internal const string BinaryToInt32 = "{0},";
    internal const string Base10Number = "{0}";
    internal const string IncorrectStrings = "The schema property line does not hold nine comma-separated fields.";
}
