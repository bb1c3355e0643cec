/*
 * Turns LDAP attribute values into one joined string. Each entry point picks a value reader,
 * either from the schema and attribute name or from an explicit property type, and asks the reader
 * which form it wants. It then fetches the values as byte arrays or in their default form, lets
 * the reader turn them into strings and joins the strings with a resource separator. Both
 * FormatAttribute overloads also escape string and octet results, except for the member attribute,
 * while FormatPropertyValues does not escape. Preparation errors are traced and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.DirectoryServices;
using System.DirectoryServices.Protocols;
using Ellavan.Common.ActiveDirectory;
using Ellavan.ADA.Common.ActiveDirectoryServices.LDAPOperations;
using Ellavan.Common.Services;
using Ellavan.ADA.Common.Utils;
using System.Diagnostics;
using ActiveDirectorySyntax = System.DirectoryServices.ActiveDirectory.ActiveDirectorySyntax;

internal sealed class LdapValueFormatter
{
    /// <summary>
    /// Used only by the instance overload, to look up an attribute's syntax.
    /// </summary>
    private readonly ActiveDirectorySchema _schema;

    public LdapValueFormatter(ActiveDirectorySchema schema)
    {
        _schema = schema;
    }

    /// <summary>
    /// Convert AD Attribute in <see cref="DirectoryAttribute"/> form to string.
    /// </summary>
    public string FormatAttribute(DirectoryAttribute attribute)
    {
        // Strips options after a semicolon, so "member;range=0-1499" is looked up as "member". A
        // name that starts with a semicolon is kept whole, since idx must be above zero.
        int idx = attribute.Name.IndexOf(';');
        string attrName = idx > 0 ? attribute.Name.Substring(0, idx) : attribute.Name;

        ArrayTypes arrayType = ArrayTypes.String;
        object[] values = null;
        LdapValueReader propertyFormatter = null;

        try
        {
            // The reader decides the array type, and the array type decides how values are
            // fetched, so these three steps must run in this order.
            propertyFormatter = PreparePropertyFormatter(attrName);
            arrayType = propertyFormatter.GetArrayType();
            values = PrepareAttributeValues(attribute, arrayType);
        }
        catch (Exception ex)
        {
            Trace.TraceError("Failed to prepare data for attribute = {0} with exception={1}", attribute.Name, ex.ToString());
            throw;
        }

        // ReadValues gets the bare name, so the reader's trace messages show it without options.
        List<string> results = propertyFormatter.ReadValues(values, attrName);
        // Only the plain string and octet readers produce text that is escaped. GUID, SID and SDDL
        // output is passed through unchanged, as is an empty result.
        if ((propertyFormatter is ObjectArrayToStringList || propertyFormatter is OctetStringConverter) && results.Count > 0)
        {
            var modifiedResults = new List<string>();
            foreach (string data in results)
            {
                string tempData = data;
                // The "member" values are left unescaped; the name check here uses the bare
                // attribute name, so "member;range=..." is left unescaped too.
                if (string.Compare(attrName, "member", true) != 0)
                    tempData = CharacterEscaper.EscapeString(tempData);
                modifiedResults.Add(tempData);
            }
            // The escaped values replace the originals in the same list before joining.
            results.Clear();
            results.AddRange(modifiedResults);
            modifiedResults.Clear();
        }
        // Example: the values "a" and "b" become "a", the separator, then "b"; no values give an
        // empty string.
        string result = string.Join(ResourceStrings.GetString(-1403015303), results.ToArray());
        TraceHelper.TraceVerbose("FormatPropertyValue for attributeName= {0} converted value= {1}", attribute.Name, result);
        return result;
    }

    /// <summary>
    /// Simplified format property function for <see cref="ResultPropertyValueCollection"/>
    /// </summary>
    public static string FormatPropertyValues(ResultPropertyValueCollection attribute, string attrName, LDAPPropertyTypes propertyType)
    {
        object[] values = null;
        LdapValueReader formatter = null;
        try
        {
            // An unmapped property type yields a null reader, so the GetArrayType call below
            // throws inside this try and is traced and rethrown.
            formatter = PreparePropertyFormatter(propertyType);
            values = PrepareAttributeValues(attribute, formatter.GetArrayType());
        }
        catch (Exception ex)
        {
            Trace.TraceError("Failed to prepare data with exception={0}", attrName, propertyType.ToString(), ex.ToString());
            throw;
        }
        // Unlike the other two entry points, these results are joined without escaping.
        return string.Join(ResourceStrings.GetString(-1403015303), formatter.ReadValues(values, attrName).ToArray());
    }

    /// <summary>
    /// Simplified format property function for <see cref="DirectoryAttribute"/>
    /// </summary>
    public static string FormatAttribute(DirectoryAttribute attribute, LDAPPropertyTypes propertyType)
    {
        ArrayTypes arrayType = ArrayTypes.String;
        object[] values = null;
        LdapValueReader propertyFormatter = null;

        try
        {
            propertyFormatter = PreparePropertyFormatter(propertyType);
            arrayType = propertyFormatter.GetArrayType();
            values = PrepareAttributeValues(attribute, arrayType);
        }
        catch (Exception ex)
        {
            Trace.TraceError("Failed to prepare data for attribute = {0} with exception={1}", attribute.Name, ex.ToString());
            throw;
        }

        // Here the full attribute name, options included, is passed on and compared below, so only
        // an attribute named exactly "member" skips escaping.
        List<string> results = propertyFormatter.ReadValues(values, attribute.Name);
        if ((propertyFormatter is ObjectArrayToStringList || propertyFormatter is OctetStringConverter) && results.Count > 0)
        {
            var modifiedResults = new List<string>();
            foreach (string data in results)
            {
                string tempData = data;
                if (string.Compare(attribute.Name, "member", true) != 0)
                    tempData = CharacterEscaper.EscapeString(tempData);
                modifiedResults.Add(tempData);
            }
            results.Clear();
            results.AddRange(modifiedResults);
            modifiedResults.Clear();
        }
        string result = string.Join(ResourceStrings.GetString(-1403015303), results.ToArray());
        return result;
    }

    private LdapValueReader PreparePropertyFormatter(string attributeName)
    {
        // The schema lookup runs before the name checks, so it is made for every attribute,
        // including the five matched by name.
        SchemaProperty attribute = _schema.FindProperty(attributeName);

        // Name matches take priority over syntax: these three names always get the GUID reader and
        // the next two the SID reader, whatever their schema syntax.
        if (attributeName.Equals("objectGUID", StringComparison.OrdinalIgnoreCase) || attributeName.Equals("edsaEventData-FolderGuid", StringComparison.OrdinalIgnoreCase) || attributeName.Equals("msExchMailboxGuid", StringComparison.OrdinalIgnoreCase))
            return new GuidValueConverter();
        if (attributeName.Equals("objectSid", StringComparison.OrdinalIgnoreCase) || attributeName.Equals("edsaGroupPolicyData-FileSecurityOwnerSID", StringComparison.OrdinalIgnoreCase))
            return new SidBytesConverter();

        // Other attributes are chosen by syntax: octet strings and security descriptors get their
        // own readers, and anything else gets the plain string reader.
        if (attribute.Syntax.Equals(ActiveDirectorySyntax.OctetString))
            return new OctetStringConverter();
        if (attribute.Syntax.Equals(ActiveDirectorySyntax.SecurityDescriptor))
            return new SddlConverter();

        return new ObjectArrayToStringList();
    }

    /// <summary>
    /// Maps five property types to readers; any other value returns null, which the callers turn
    /// into a traced exception.
    /// </summary>
    private static LdapValueReader PreparePropertyFormatter(LDAPPropertyTypes valueType)
    {
        switch (valueType)
        {
            case LDAPPropertyTypes.Guid:
                return new GuidValueConverter();
            case LDAPPropertyTypes.Octet:
                return new OctetStringConverter();
            case LDAPPropertyTypes.SDDL:
                return new SddlConverter();
            case LDAPPropertyTypes.Sid:
                return new SidBytesConverter();
            case LDAPPropertyTypes.SimpleString:
                return new ObjectArrayToStringList();
        }
        return null;
    }

    private static object[] PrepareAttributeValues(DirectoryAttribute attribute, ArrayTypes arrayType)
    {
        // DirectoryAttribute.GetValues converts each stored value to the requested type, so byte
        // mode yields byte[] items and the other mode yields strings.
        if (arrayType == ArrayTypes.Byte)
            return attribute.GetValues(typeof (byte[]));
        return attribute.GetValues(typeof (string));
    }

    /// <summary>
    /// In byte mode each value is kept as its own byte array, as the byte readers take them.
    /// </summary>
    private static object[] PrepareAttributeValues(ResultPropertyValueCollection attribute, ArrayTypes arrayType)
    {
        if (arrayType == ArrayTypes.Byte)
        {
            int i = 0;
            object[] items = new object[attribute.Count];
            // Each item is cast to byte[]; an item of another type throws InvalidCastException.
            foreach (byte[] item in attribute)
            {
                items[i] = item;
                i++;
            }
            return items;
        }
        else
        {
            int i = 0;
            object[] items = new object[attribute.Count];
            // Items are copied as the collection holds them, without conversion to string.
            foreach (var item in attribute)
            {
                items[i] = item;
                i++;
            }
            return items;
        }
    }
}
