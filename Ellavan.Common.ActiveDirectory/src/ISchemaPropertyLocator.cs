// Attribute lookup behind ActiveDirectorySchema (lost from this assembly); written from its four
// implementers (SchemaPropertyProvider, SchemaPropertyCache, the file and LDAP providers).
using System;
using System.Collections.ObjectModel;
using Ellavan.Common.ActiveDirectory;

internal interface ISchemaPropertyLocator
{
    SchemaProperty FindSchemaProperty(string propertyName);

    SchemaProperty FindSchemaProperty(Guid schemaIdGuid);

    ReadOnlyCollection<SchemaProperty> GetAllSchemaProperties();
}
