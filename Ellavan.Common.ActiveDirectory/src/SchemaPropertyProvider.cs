/*
 * Answers schema property lookups by name, by GUID or as a full list, all from one collection
 * built lazily from the framework schema passed to the constructor. The first lookup enumerates
 * every schema property, converts each into a SchemaProperty and disposes the framework object.
 * Later lookups reuse that collection for the life of the provider.
 */
using System;
using System.Collections.ObjectModel;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Linq;
using Ellavan.Common.ActiveDirectory;
// The framework schema is read here, not the Ellavan front of the same name.
using ActiveDirectorySchema = System.DirectoryServices.ActiveDirectory.ActiveDirectorySchema;

internal sealed class SchemaPropertyProvider : ISchemaPropertyLocator
{
	private SchemaPropertyCollection properties;

	private ActiveDirectorySchema schema;

	public SchemaPropertyProvider(ActiveDirectorySchema schema)
	{
		this.schema = schema;
	}

	private SchemaPropertyCollection GetProperties()
	{
		if (properties == null)
		{
			var all = new SchemaPropertyCollection();
			foreach (ActiveDirectorySchemaProperty item in schema.FindAllProperties())
			{
				all.Add(CreateSchemaProperty(item));
				item.Dispose();
			}
			// The cache is assigned only after the loop finishes, so if a conversion throws
			// partway through, the cache stays null and the next call starts over.
			properties = all;
		}
		return properties;
	}

	public SchemaProperty FindSchemaProperty(string name)
	{
		return GetProperties()[name];
	}

	public SchemaProperty FindSchemaProperty(Guid schemaGuid)
	{
		return GetProperties()[schemaGuid];
	}

	public ReadOnlyCollection<SchemaProperty> GetAllSchemaProperties()
	{
		// ToList copies the cached items, so each call returns its own read-only snapshot.
		return new ReadOnlyCollection<SchemaProperty>(GetProperties().ToList());
	}

	private static SchemaProperty CreateSchemaProperty(ActiveDirectorySchemaProperty property)
	{
		SchemaProperty schemaProperty = new SchemaProperty
		{
			Name = property.Name
		};
		int? linkId = property.LinkId;
		// A missing link id means the property is not a back link. Otherwise odd values count, the
		// same rule the LDAP entry reader uses.
		schemaProperty.IsBackLink = linkId.HasValue && linkId.Value % 2 > 0;
		schemaProperty.IsInGlobalCatalog = property.IsInGlobalCatalog;
		schemaProperty.IsIndexed = property.IsIndexed;
		schemaProperty.IsOnTombstonedObject = property.IsOnTombstonedObject;
		schemaProperty.IsSingleValued = property.IsSingleValued;
		schemaProperty.SchemaGuid = property.SchemaGuid;
		schemaProperty.Syntax = property.Syntax;
		DirectoryEntry directoryEntry = property.GetDirectoryEntry();
		// Only this one attribute is fetched into the entry's cache. AttributeSecurityGuid is set
		// only when the attribute is present with at least one value; otherwise it keeps its
		// default.
		directoryEntry.RefreshCache(new string[1] { EncryptedStringCache.GetString(73456572) });
		if (directoryEntry.Properties.Contains(EncryptedStringCache.GetString(73456572)))
		{
			if (directoryEntry.Properties[EncryptedStringCache.GetString(73456572)].Count > 0)
			{
				schemaProperty.AttributeSecurityGuid = new Guid((byte[])directoryEntry.Properties[EncryptedStringCache.GetString(73456572)][0]);
			}
		}
		return schemaProperty;
	}
}
