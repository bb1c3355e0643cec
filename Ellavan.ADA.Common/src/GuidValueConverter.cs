/*
 * Reads the first byte-array value of a GUID attribute and returns it as one formatted GUID
 * string, or returns an empty list when there are no values. Any failure, including a bad cast or
 * an unparsable GUID, is traced with the attribute name and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.ActiveDirectoryServices.LDAPOperations;

internal sealed class GuidValueConverter : LdapValueReader
{
    public override List<string> ReadValues(object[] values, string attributeName)
    {
        try
        {
            List<string> results = new List<string>();
            // Only values[0] is converted; any further values are ignored.
            if (values != null && values.Length != 0)
            {
                string value = AD_Utils.ByteToHec((byte[])values[0]);
                value = NormalizeGuid(value);
                results.Add(value);
            }
            return results;
        }
        catch (Exception ex)
        {
            Trace.TraceError(ResourceStrings.GetString(-1403001935), attributeName, ex.ToString());
            throw;
        }
    }

    public override ArrayTypes GetArrayType()
    {
        // Tells the formatter to supply the values as byte arrays.
        return ArrayTypes.Byte;
    }

    private string NormalizeGuid(string value)
    {
        // The hex string is parsed as a GUID, reformatted with hyphens, run through
        // Guid2OctetString, stripped of every occurrence of a resource-defined substring and
        // parsed again, so the result always comes out in hyphenated form.
        Guid guid = new Guid(value);
        value = guid.ToString();
        string octetString = ToOctetString(value);
        octetString = octetString.Replace(ResourceStrings.GetString(-1403017144), string.Empty);
        Guid normalized = new Guid(octetString);
        value = normalized.ToString();
        return value;
    }

    private string ToOctetString(string value)
    {
        return AD_Utils.Guid2OctetString(value);
    }
}
