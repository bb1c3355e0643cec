/*
 * Reads octet-string LDAP values as byte arrays and turns each into a display string in two steps.
 * AD_Utils.ByteToHec renders the bytes as hex text, and AD_Utils.Octet2ADDumper then reshapes that
 * text. Values that come out empty are dropped, so the output can be shorter than the input.
 * GetArrayType reports Byte for this reader.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices.Protocols;
using System.Linq;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.ActiveDirectoryServices;
using Ellavan.Common.ActiveDirectory;

/// <summary>
/// Converts octet string attribute values to strings.
/// </summary>
internal sealed class OctetStringConverter : LdapValueReader
{
    public override List<string> ReadValues(object[] byteValues, string attributeName)
    {
        try
        {
            var convertedValues = new List<string>();

            // An empty input returns an empty list without calling either conversion.
            if (byteValues.Length > 0)
            {
                // convert the byte array to a hex string
                var convertedByteValues = new Byte[byteValues.Length][];
                for (int i = 0; i < byteValues.Length; i++)
                {
                    // Every value must be a byte[]; any other type throws InvalidCastException,
                    // which the catch below traces with the attribute name.
                    convertedByteValues[i] = (byte[])byteValues[i];
                }

                foreach (var byteValue in convertedByteValues)
                {
                    String currConvertedValue = String.Empty;
                    currConvertedValue = AD_Utils.ByteToHec(byteValue);
                    currConvertedValue = ConvertOctetString(currConvertedValue);

                    // Empty results are skipped. For example, three inputs where one converts to
                    // an empty string give a two-item list.
                    if (!String.IsNullOrEmpty(currConvertedValue))
                    {
                        convertedValues.Add(currConvertedValue);
                    }
                }
            }

            return convertedValues;
        }
        catch (Exception ex)
        {
            Trace.TraceError("Can't convert values from byte[] to string for {0};{1}", attributeName, ex.ToString());
            // A bare throw rethrows the original exception with its stack trace after tracing it.
            throw;
        }
    }

    /// <summary>
    /// Gets array value type.
    /// </summary>
    public override Ellavan.ADA.Common.ActiveDirectoryServices.LDAPOperations.ArrayTypes GetArrayType()
    {
        return Ellavan.ADA.Common.ActiveDirectoryServices.LDAPOperations.ArrayTypes.Byte;
    }

    /// <summary>
    /// Converts a hex octet string to its dump form.
    /// </summary>
    /// <param name="hexValue">Attribute value.</param>
    /// <returns>Converted attribute value.</returns>
    private string ConvertOctetString(string hexValue)
    {
        String sValue = hexValue;
        string result = AD_Utils.Octet2ADDumper(sValue);

        return result;
    }
}
