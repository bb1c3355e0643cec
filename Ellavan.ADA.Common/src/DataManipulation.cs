/*
 * Holds three helpers for directory data. DirectoryAttributeProcessor wraps another
 * IAttributeProcessor: it converts LastLogon and LastLogonTimestamp values into SQL-compatible
 * date strings and hands every other attribute to the inner processor. It then renames attributes
 * using a name map parsed from the embedded sidPropNames text, falling back to the inner
 * processor's names. ObjectArrayToStringList turns an array of LDAP values into strings with
 * ToString, and EllavanListFactory reads key lists from configuration files or strings and wraps
 * them in the matching container type.
 */
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.ActiveDirectoryServices;
using Ellavan.ADA.Common.EllavanLists;
using Ellavan.ADA.Common.Resources;
using Ellavan.ADA.Common.Utils;
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Diagnostics;
using System.IO;

sealed class DirectoryAttributeProcessor : IAttributeProcessor
{
    /// <summary>
    /// Receives all non-date attributes and every name lookup that the map does not answer.
    /// </summary>
    private readonly IAttributeProcessor _innerProcessor;

    /// <summary>
    /// Case-insensitive map from attribute name to replacement name, built once in the constructor.
    /// </summary>
    private Dictionary<string, string> _sidPropNames;

    public DirectoryAttributeProcessor(IAttributeProcessor innerProcessor)
    {
        _innerProcessor = innerProcessor;
        InitializeSidPropertyNames();
    }


    /// <summary>
    /// Lines of the name map whose first non-blank character is this one are skipped.
    /// </summary>
    private static readonly char commentChar = '#';

    /// <summary>
    /// Splits a map line into name and replacement at its first occurrence.
    /// </summary>
    private static readonly string separator = "=";

    /// <summary>
    /// Keeps the incoming name because the inner processor may change attrName, and the rename
    /// lookup always uses the original. A match in the map or in the inner processor overwrites
    /// whatever name the value step produced; with no match, attrName is left as that step set it.
    /// </summary>
    public void Process(string dn, ref string attrName, ref string attrValue)
    {
        string propertyLDAPName = attrName;
        substituteDates(dn, ref attrName, ref attrValue);

        string name;
        if (TryGetName(dn, propertyLDAPName, out name))
            attrName = name;
    }

    #region Dates, DN and Time
    /// <summary>
    /// Only the two logon attributes, matched ignoring case, are converted here, and their name is
    /// not changed in this step.
    /// </summary>
    private void substituteDates(string dn, ref string attrName, ref string attrValue)
    {
        // DateTime difference between Windows and SQL Server
        //--------------------------------------------------------------------------------------
        // DateTime.MinValue       0001-01-01 00:00:00.000                                   x
        // DateTime.MaxValue       9999-12-31 23:59:59.999                                   x
        // SqlDateTime.MinValue    1753-01-01 00:00:00.000                                   x
        // SqlDateTime.MaxValue    9999-12-31 23:59:59.997                                   X
        //--------------------------------------------------------------------------------------

        if ((String.Equals(attrName, "LastLogon", StringComparison.OrdinalIgnoreCase)) ||
           (String.Equals(attrName, "LastLogonTimestamp", StringComparison.OrdinalIgnoreCase)))
        {
            // A value equal to this resource string becomes the date one year after
            // SqlDateTime.MinValue: 1753-01-01 plus one year gives 1754-01-01, formatted with
            // TicksToDateFormat.
            if (String.Equals(attrValue, ResourceStrings.GetString(-1403012102), StringComparison.OrdinalIgnoreCase))
            {
                SqlDateTime minimalSqlDateLimit = SqlDateTime.MinValue;
                DateTime minSqlDate = minimalSqlDateLimit.Value;
                DateTime nextSqlDate = minSqlDate.AddYears(1);
                attrValue = nextSqlDate.ToString(DateTimeUtils.TicksToDateFormat);
            }
            else
            {
                string parsedDate;
                // Other values are parsed as ticks. A value that fails to parse is stored as the
                // maximum SQL date string instead of being passed through.
                if (DateTimeSqlUtils.TryParseTicksToSqlDate(attrValue, out parsedDate))
                {
                    attrValue = parsedDate;
                }
                else
                {
                    attrValue = DateTimeSqlUtils.MaxSqlDateString;
                }
            }
        }
        else
        {
            // The inner processor may rewrite both the name and the value.
            _innerProcessor.Process(dn, ref attrName, ref attrValue);
        }

    }

    #endregion
    /// <summary>
    /// The map takes precedence over the inner processor. A map key listed without a separator
    /// yields an empty name together with true.
    /// </summary>
    public bool TryGetName(string dn, string name, out string result)
    {
        string tempResult;
        if (_sidPropNames.TryGetValue(name, out tempResult))
        {
            result = tempResult;
            return true;
        }
        else
            return _innerProcessor.TryGetName(dn, name, out result);
    }

    private void InitializeSidPropertyNames()
    {
        // Keeps a map that has already been built.
        if (_sidPropNames != null)
            return;

        _sidPropNames = ReadSidNameValues();
    }

    private static Dictionary<string, string> ReadSidNameValues()
    {
        Dictionary<string, string> sidPropNames;

        // The map text comes from the embedded sidPropNames resource and is read line by line.
        using (StringReader reader = new StringReader(UntranslatableRes.sidPropNames))
        {
            sidPropNames = ReadSidNameValues(reader);
        }

        return sidPropNames;
    }

    private static Dictionary<string, string> ReadSidNameValues(TextReader reader)
    {
        string line;
        string key;
        Dictionary<string, string> result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        while ((line = reader.ReadLine()) != null)
        {
            // Each line is handled in its own try, so a bad line is traced and the remaining lines
            // still load.
            try
            {
                if (String.IsNullOrEmpty(line))
                    continue;

                // Whitespace-only lines become empty after trimming and are skipped.
                line = line.Trim();
                if (String.IsNullOrEmpty(line)) continue;
                if (line.TrimStart()[0] == commentChar) continue;
                if (line.IndexOf(separator)==-1)
                {
                    // A line with no separator becomes a key mapped to an empty string.
                    result[line]=String.Empty;
                }
                else 
                {
                    // Only the first separator splits the line, and both sides are trimmed, so "a
                    // = b=c" gives key "a" and value "b=c".
                    key = line.Substring(0, line.IndexOf(separator));
                    string value = line.Substring(line.IndexOf(separator) + 1);

                    key = key.Trim();
                    value = value.Trim();

                    // A repeated key overwrites the earlier value instead of throwing.
                    result[key] = value;
                }
            }
            catch (Exception e)
            {
                Trace.TraceWarning(ResourceStrings.GetString(-1403142922),
                    line, e.ToString());
            }
        }
        return result;
    }
}

/// <summary>
/// Provides data type conversion 
/// </summary>
sealed class ObjectArrayToStringList : LdapValueReader
{
    /// <summary>
    /// Converts an array of untyped values to a <see cref="List{String}"/>
    /// </summary>
    /// <returns>List of converted data(by type conversion) as string</returns>
    public override List<string> ReadValues(object[] items, string sDName)
    {
        List<string> lstObj = null;
        try
        {
            lstObj = new List<string>();
            // An empty array yields an empty list. A null array or a null element throws inside
            // the try, where it is traced with the definition name and rethrown.
            if (items.Length > 0)
            {
                string item = string.Empty;
                for (int i = 0; i < items.Length; i++)
                {
                    item = items[i].ToString();
                    lstObj.Add(item);
                }
            }
            return lstObj;
        }
        catch (Exception e)
        {
            Trace.TraceError("[UntypedDataProcessor::GetValues] def name {0} Error occurred: {1}",
                sDName, e.ToString());

            throw;
        }
    }

    /// <summary>
    /// Returns <see cref="Ellavan.ADA.Common.ActiveDirectoryServices.LDAPOperations.ArrayTypes.String"/> type
    /// </summary>
    public override Ellavan.ADA.Common.ActiveDirectoryServices.LDAPOperations.ArrayTypes GetArrayType()
    {
        return Ellavan.ADA.Common.ActiveDirectoryServices.LDAPOperations.ArrayTypes.String;
    }
}

/// <summary>
/// Each loader reads only keys, through GetKeysOnly(false), from a file or a string, optionally
/// filtered by tag, and wraps them in one container type.
/// </summary>
internal sealed class EllavanListFactory
{
    /// <summary>
    /// Generates a list of keys based on the file name. 
    /// </summary>
    /// <param name="filePath">Path to the file with omit definitions.</param>
    /// <returns>Returns a populated <see cref="DotSeparatedItemParser"/>.</returns>
    public static DotSeparatedItemParser LoadKeys(string filePath)
    {
        var configurationReader = EllaVanListsUtils.CreateDataReader(filePath);
        return new DotSeparatedItemParser(configurationReader.GetKeysOnly(false));
    }

    /// <summary>
    /// Generates a <see cref="DotSeparatedItemParser"/> based on the string
    /// </summary>
    /// <param name="omitProperty">Omit definition as a string</param>
    /// <returns>Returns a populated <see cref="DotSeparatedItemParser"/>.</returns>
    public static DotSeparatedItemParser LoadKeysFromString(string omitProperty)
    {
        // Parses omitProperty in memory instead of reading a file.
        var configurationReader = new StringDataReader(omitProperty);
        return new DotSeparatedItemParser(configurationReader.GetKeysOnly(false));
    }

    /// <summary>
    /// Generates a list of keys based on the file name. Only keys with specified tag are returned.
    /// </summary>
    /// <param name="filePath">Path to the file with omit definitions.</param>
    /// <param name="tag">Tag to filter stored omit values.</param>
    /// <returns>Returns a populated <see cref="DotSeparatedItemParser"/>.</returns>
    public static DotSeparatedItemParser LoadKeys(string filePath, string tag)
    {
        var configurationReader = EllaVanListsUtils.CreateDataReader(filePath, tag);
        return new DotSeparatedItemParser(configurationReader.GetKeysOnly(false));
    }

    public static OmitObjectContainer LoadOmitObjects(string filePath)
    {
        var configurationReader = EllaVanListsUtils.CreateDataReader(filePath);
        return new OmitObjectContainer(configurationReader.GetKeysOnly(false));
    }

    public static OmitObjectContainer LoadOmitObjects(string filePath, string tag)
    {
        var configurationReader = EllaVanListsUtils.CreateDataReader(filePath, tag);
        return new OmitObjectContainer(configurationReader.GetKeysOnly(false));
    }

    /// <summary>
    /// Reads the same file twice, once as omit objects and once as dot-separated keys, and combines
    /// both views in one container.
    /// </summary>
    public static CompositeOmitContainer LoadCompositeOmit(string filePath, string tag)
    {
        var omitProperty = LoadOmitObjects(filePath, tag);
        var propertyPairsList = LoadKeys(filePath, tag);
        return new CompositeOmitContainer(omitProperty, propertyPairsList, false);
    }

    public static CompositeOmitContainer LoadCompositeOmit(string filePath)
    {
        var omitProperty = LoadOmitObjects(filePath);
        var propertyPairsList = LoadKeys(filePath);
        return new CompositeOmitContainer(omitProperty, propertyPairsList, false);
    }

    public static ErrorReportContainer LoadValueList(string filePath)
    {
        var configurationReader = EllaVanListsUtils.CreateDataReader(filePath);
        return new ErrorReportContainer(configurationReader.GetKeysOnly(false));
    }

    public static ErrorReportContainer LoadValueList(string filePath, string tag)
    {
        var configurationReader = EllaVanListsUtils.CreateDataReader(filePath, tag);
        return new ErrorReportContainer(configurationReader.GetKeysOnly(false));
    }

    public static OmitPathContainer LoadOmitPaths(string filePath)
    {
        var configurationReader = EllaVanListsUtils.CreateDataReader(filePath);
        // Unlike the other loaders, this one passes true to its container.
        return new OmitPathContainer(configurationReader.GetKeysOnly(false), true);
    }

    public static OmitPathContainer LoadOmitPaths(string filePath, string tag)
    {
        var configurationReader = EllaVanListsUtils.CreateDataReader(filePath, tag);
        return new OmitPathContainer(configurationReader.GetKeysOnly(false), true);
    }
}
