/*
 * Declares lookup of schema classes by LDAP display name or by schema ID GUID, and a read-only
 * listing of all of them.
 */
using System;
using System.Collections.ObjectModel;

namespace Ellavan.Common.ActiveDirectory
{
    public interface ISchemaClassesProvider
    {
        SchemaClass FindClass(string ldapDisplayName);

        SchemaClass FindClass(Guid schemaIdGuid);

        ReadOnlyCollection<SchemaClass> FindAllClasses();
    }
}
