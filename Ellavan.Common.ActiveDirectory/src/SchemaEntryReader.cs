/*
 * Turns raw LDAP search result entries from the schema into SchemaProperty and SchemaClass
 * objects. Attribute names come from the encrypted string cache, and single values are taken from
 * position zero of each attribute. To find a property's syntax, three attribute values are packed
 * into a KeyedValue and compared with a table of signatures whose positions line up with
 * ActiveDirectorySyntax values.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices.ActiveDirectory;
using System.DirectoryServices.Protocols;
using Ellavan.Common.ActiveDirectory;

internal static class SchemaEntryReader
{
	private static ByteBlob dnObjectClass;

	private static ByteBlob dnWithBinaryObjectClass;

	private static ByteBlob dnWithStringObjectClass;

	private static ByteBlob accessPointDnObjectClass;

	private static ByteBlob orNameObjectClass;

	private static ByteBlob presentationAddressObjectClass;

	private static ByteBlob replicaLinkObjectClass;

	/// <summary>
	/// The index of each entry is cast straight to ActiveDirectorySyntax, so the order of this
	/// array must follow the enum's order.
	/// </summary>
	private static KeyedValue[] syntaxSignatures;

	/// <summary>
	/// Scans in order and returns the first match, so if two signatures could match the same
	/// triple, the lower index wins. When nothing matches, it throws
	/// ActiveDirectoryOperationException instead of returning a default.
	/// </summary>
	private static ActiveDirectorySyntax FindSyntax(string attributeSyntax, int omSyntax, ByteBlob omObjectClass)
	{
		KeyedValue other = new KeyedValue(attributeSyntax, omSyntax, omObjectClass);
		for (int i = 0; i < syntaxSignatures.Length; i++)
		{
			if (syntaxSignatures[i].Matches(other))
			{
				return (ActiveDirectorySyntax)i;
			}
		}
		throw new ActiveDirectoryOperationException(EncryptedStringCache.GetString(73457645));
	}

	private static ActiveDirectorySyntax ReadSyntax(SearchResultEntry entry)
	{
		string attributeSyntax = entry.Attributes[EncryptedStringCache.GetString(73457618)][0].ToString();
		int omSyntax = Convert.ToInt32(entry.Attributes[EncryptedStringCache.GetString(73457464)][0]);
		// Stays null when the entry lacks the object-class attribute, and that null is passed on
		// into the comparison key.
		ByteBlob omObjectClass = null;
		if (entry.Attributes.Contains(EncryptedStringCache.GetString(73457463)))
		{
			omObjectClass = new ByteBlob((byte[])entry.Attributes[EncryptedStringCache.GetString(73457463)].GetValues(typeof(byte[]))[0]);
		}
		return FindSyntax(attributeSyntax, omSyntax, omObjectClass);
	}

	internal static SchemaProperty ReadSchemaProperty(SearchResultEntry entry)
	{
		SchemaProperty schemaProperty = new SchemaProperty();
		// Name, schema GUID and the two syntax values are read without a Contains check, so the
		// entry must carry them. Each boolean flag instead falls back to false when its attribute
		// is absent, because the && stops before the value is read.
		schemaProperty.Name = entry.Attributes[EncryptedStringCache.GetString(73457435)][0].ToString();
		schemaProperty.IsIndexed = entry.Attributes.Contains(EncryptedStringCache.GetString(73457409)) && Convert.ToBoolean(entry.Attributes[EncryptedStringCache.GetString(73457409)][0]);
		schemaProperty.IsInGlobalCatalog = entry.Attributes.Contains(EncryptedStringCache.GetString(73457521)) && Convert.ToBoolean(entry.Attributes[EncryptedStringCache.GetString(73457521)][0]);
		schemaProperty.IsOnTombstonedObject = entry.Attributes.Contains(EncryptedStringCache.GetString(73457497)) && Convert.ToBoolean(entry.Attributes[EncryptedStringCache.GetString(73457497)][0]);
		schemaProperty.IsSingleValued = entry.Attributes.Contains(EncryptedStringCache.GetString(73457476)) && Convert.ToBoolean(entry.Attributes[EncryptedStringCache.GetString(73457476)][0]);
		schemaProperty.SchemaGuid = new Guid((byte[])entry.Attributes[EncryptedStringCache.GetString(73457321)].GetValues(typeof(byte[]))[0]);
		schemaProperty.Syntax = ReadSyntax(entry);
		// An odd link value marks a back link. 3 % 2 is 1, so 3 counts; 2 gives 0 and does not. A
		// negative odd value gives -1 and does not count either.
		schemaProperty.IsBackLink = entry.Attributes.Contains(EncryptedStringCache.GetString(73457308)) && Convert.ToInt32(entry.Attributes[EncryptedStringCache.GetString(73457308)][0]) % 2 > 0;
		return schemaProperty;
	}

	internal static SchemaClass ReadSchemaClass(SearchResultEntry entry)
	{
		// Both lists stay empty when their attributes are missing. When an attribute is present,
		// all of its values are added, not just the first.
		List<string> subClassOf = new List<string>();
		List<string> auxiliaryClass = new List<string>();
		if (entry.Attributes.Contains(EncryptedStringCache.GetString(73457289)))
		{
			subClassOf.AddRange((string[])entry.Attributes[EncryptedStringCache.GetString(73457289)].GetValues(typeof(string)));
		}
		if (entry.Attributes.Contains(EncryptedStringCache.GetString(73457393)))
		{
			auxiliaryClass.AddRange((string[])entry.Attributes[EncryptedStringCache.GetString(73457393)].GetValues(typeof(string)));
		}
		return new SchemaClass(subClassOf, auxiliaryClass)
		{
			Name = entry.Attributes[EncryptedStringCache.GetString(73457435)][0].ToString(),
			SchemaGuid = new Guid((byte[])entry.Attributes[EncryptedStringCache.GetString(73457321)].GetValues(typeof(byte[]))[0])
		};
	}
}
