/*
 * Builds lookup tables whose keys and values are all fetched through ResourceStrings.GetString by
 * numeric id on every call. The default, legacy and compact factories insert the same three pairs,
 * the extended factory starts with those three and adds ten more, and the type-mapping factory
 * holds its own thirteen pairs, two of which repeat entries of the extended table. Each call
 * returns a new Dictionary, so a caller may modify its copy without affecting later calls or other
 * callers.
 */
using System.Collections.Generic;

/// <summary>
/// Holds only static factories and keeps no state between calls.
/// </summary>
internal sealed class AttributeNameTables
{
    /// <summary>
    /// Dictionary.Add throws ArgumentException if two ids resolve to the same key string, and
    /// ArgumentNullException for a null key, so the three key ids here must resolve to distinct,
    /// non-null strings or no dictionary is returned.
    /// </summary>
    public static Dictionary<string, string> CreateDefaultAttributeMap()
    {
        var dictionary = new Dictionary<string, string>();
        dictionary.Add(ResourceStrings.GetString(-1403148307), ResourceStrings.GetString(-1403148300));
        dictionary.Add(ResourceStrings.GetString(-1403148406), ResourceStrings.GetString(-1403012140));
        dictionary.Add(ResourceStrings.GetString(-1403148398), ResourceStrings.GetString(-1403148478));
        return dictionary;
    }

    /// <summary>
    /// Yields the same three pairs as CreateDefaultAttributeMap, but builds them independently.
    /// </summary>
    public static Dictionary<string, string> CreateLegacyAttributeMap()
    {
        var dictionary = new Dictionary<string, string>();
        dictionary.Add(ResourceStrings.GetString(-1403148307), ResourceStrings.GetString(-1403148300));
        dictionary.Add(ResourceStrings.GetString(-1403148406), ResourceStrings.GetString(-1403012140));
        dictionary.Add(ResourceStrings.GetString(-1403148398), ResourceStrings.GetString(-1403148478));
        return dictionary;
    }

    /// <summary>
    /// Same three pairs again, so a change to one of these three tables is not carried over to the
    /// others.
    /// </summary>
    public static Dictionary<string, string> CreateCompactAttributeMap()
    {
        var dictionary = new Dictionary<string, string>();
        dictionary.Add(ResourceStrings.GetString(-1403148307), ResourceStrings.GetString(-1403148300));
        dictionary.Add(ResourceStrings.GetString(-1403148406), ResourceStrings.GetString(-1403012140));
        dictionary.Add(ResourceStrings.GetString(-1403148398), ResourceStrings.GetString(-1403148478));
        return dictionary;
    }

    /// <summary>
    /// Starts with the same three pairs as the default table and then adds ten more, giving
    /// thirteen entries. Several keys map to the same value id, so the map is many-to-one and
    /// cannot be inverted without losing entries.
    /// </summary>
    public static Dictionary<string, string> CreateExtendedAttributeMap()
    {
        var dictionary = new Dictionary<string, string>();
        dictionary.Add(ResourceStrings.GetString(-1403148307), ResourceStrings.GetString(-1403148300));
        dictionary.Add(ResourceStrings.GetString(-1403148406), ResourceStrings.GetString(-1403012140));
        dictionary.Add(ResourceStrings.GetString(-1403148398), ResourceStrings.GetString(-1403148478));

        // The keys added from here on must also differ from the first three, or Add throws partway
        // through.
        dictionary.Add(ResourceStrings.GetString(-1403148455), ResourceStrings.GetString(-1403148542));
        dictionary.Add(ResourceStrings.GetString(-1403148519), ResourceStrings.GetString(-1403148510));
        dictionary.Add(ResourceStrings.GetString(-1403148487), ResourceStrings.GetString(-1403150126));
        dictionary.Add(ResourceStrings.GetString(-1403150106), ResourceStrings.GetString(-1403150208));
        dictionary.Add(ResourceStrings.GetString(-1403150188), ResourceStrings.GetString(-1403150261));
        dictionary.Add(ResourceStrings.GetString(-1403150271), ResourceStrings.GetString(-1403150236));
        dictionary.Add(ResourceStrings.GetString(-1403150214), ResourceStrings.GetString(-1403012140));
        dictionary.Add(ResourceStrings.GetString(-1403150312), ResourceStrings.GetString(-1403012140));
        dictionary.Add(ResourceStrings.GetString(-1403150303), ResourceStrings.GetString(-1403012140));
        dictionary.Add(ResourceStrings.GetString(-1403149864), ResourceStrings.GetString(-1403148542));
        return dictionary;
    }

    /// <summary>
    /// Holds thirteen pairs, most of them mapping to one shared value id. The last two pairs repeat
    /// entries from CreateExtendedAttributeMap with the same keys and values.
    /// </summary>
    public static Dictionary<string, string> CreateTypeMappingMap()
    {
        var dictionary = new Dictionary<string, string>();
        dictionary.Add(ResourceStrings.GetString(-1403149938), ResourceStrings.GetString(-1403148542));
        dictionary.Add(ResourceStrings.GetString(-1403149930), ResourceStrings.GetString(-1403150236));
        dictionary.Add(ResourceStrings.GetString(-1403149890), ResourceStrings.GetString(-1403150011));
        dictionary.Add(ResourceStrings.GetString(-1403149991), ResourceStrings.GetString(-1403148542));
        dictionary.Add(ResourceStrings.GetString(-1403149966), ResourceStrings.GetString(-1403148542));
        dictionary.Add(ResourceStrings.GetString(-1403150054), ResourceStrings.GetString(-1403148542));
        dictionary.Add(ResourceStrings.GetString(-1403150047), ResourceStrings.GetString(-1403148542));
        dictionary.Add(ResourceStrings.GetString(-1403149618), ResourceStrings.GetString(-1403149586));
        dictionary.Add(ResourceStrings.GetString(-1403149593), ResourceStrings.GetString(-1403149584));
        dictionary.Add(ResourceStrings.GetString(-1403149691), ResourceStrings.GetString(-1403026748));
        dictionary.Add(ResourceStrings.GetString(-1403149650), ResourceStrings.GetString(-1403148542));
        dictionary.Add(ResourceStrings.GetString(-1403150303), ResourceStrings.GetString(-1403012140));
        dictionary.Add(ResourceStrings.GetString(-1403149864), ResourceStrings.GetString(-1403148542));
        return dictionary;
    }
}
