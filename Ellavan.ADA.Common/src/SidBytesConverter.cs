/*
 * Turns LDAP SID attribute values into string SIDs. A static helper converts hexadecimal SIDs and
 * passes values that cannot be converted through unchanged.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.Principal;

using Ellavan.ADA.Common.ActiveDirectoryServices;
using Ellavan.ADA.Common.Snapshot;

/// <summary>
/// Reads SID values stored as byte arrays.
/// </summary>
internal sealed class SidBytesConverter : LdapValueReader
{
    public override List<string> ReadValues(object[] values, string propertyName)
    {
        try
        {
            List<string> result = new List<string>();
            // Null or empty input yields an empty list.
            if (values != null && values.Length != 0)
            {
                // The first element decides the layout. If it is a byte array, every element is
                // read as a separate SID. Otherwise the whole array is read as the bytes of one
                // SID, with each element cast to byte.
                if (values[0] is byte[])
                {
                    for (int i = 0; i < values.Length; i++)
                    {
                        SecurityIdentifier sid = new SecurityIdentifier((byte[])values[i], 0);
                        result.Add(sid.Value);
                    }
                }
                else
                {
                    SecurityIdentifier sid = new SecurityIdentifier(Array.ConvertAll(values, value => (byte)value), 0);
                    result.Add(sid.Value);
                }
            }
            return result;
        }
        catch (Exception ex)
        {
            // The error is traced with the property name and the same exception is rethrown.
            Trace.TraceError(ResourceStrings.GetString(-1403001935), propertyName, ex.ToString());
            throw;
        }
    }

    public override Ellavan.ADA.Common.ActiveDirectoryServices.LDAPOperations.ArrayTypes GetArrayType()
    {
        return Ellavan.ADA.Common.ActiveDirectoryServices.LDAPOperations.ArrayTypes.Byte;
    }

    /// <summary>
    /// Converts a hexadecimal SID to its string form, or returns the value unchanged if it cannot be converted.
    /// </summary>
    public static string HexSidOrOriginal(string value)
    {
        try
        {
            return SidHelper.HexSidToString(value);
        }
        catch
        {
            // Any failure, including a malformed value, returns the input exactly as given.
            return value;
        }
    }
}
