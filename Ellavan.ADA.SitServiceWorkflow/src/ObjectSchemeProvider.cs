/*
 * Supplies the SchemeLoader base with one object scheme: its file name, scheme name, properties,
 * indexes and default values, each through an override. GetObjectScheme combines the static
 * property-name table and index list into an ObjectScheme, and GetDefaultValues hands back the
 * alias table. All text comes from StringDecoder, and the three tables are static, so every
 * instance shares them.
 */
using System.Collections.Generic;
using System.Linq;
using Ellavan.ADA.SitServiceWorkflow;

internal sealed class ObjectSchemeProvider : SchemeLoader
{
  /// <summary>
  /// Six indexes, all non-unique. The third spans three properties and the others one each.
  /// </summary>
  static readonly List<ObjectIndex> indexes = new List<ObjectIndex>
    {
      new ObjectIndex
        {
          Properties = new List<string>
            {
              StringDecoder.GetString(67864771),
            },
          Unique     = false,
        },
      new ObjectIndex
        {
          Properties = new List<string>
            {
              StringDecoder.GetString(67864786),
            },
          Unique = false,
        },
      new ObjectIndex
        {
          Properties = new List<string>
            {
              StringDecoder.GetString(67864738),
              StringDecoder.GetString(67864753),
              StringDecoder.GetString(67864762),
            },
          Unique = false,
        },
      new ObjectIndex
        {
          Properties = new List<string> {StringDecoder.GetString(67864718),},
          Unique     = false,
        },
      new ObjectIndex
        {
          Properties = new List<string>
            {
              StringDecoder.GetString(67864723),
            },
          Unique = false,
        },
      new ObjectIndex
        {
          Properties = new List<string> {StringDecoder.GetString(67864941)},
          Unique     = false,
        },
    };

  /// <summary>
  /// Served as the scheme's default values. Its keys include every property of the first and third
  /// indexes.
  /// </summary>
  static readonly Dictionary<string, string> aliasMap = new Dictionary<string, string>
    {
      [StringDecoder.GetString(67864911)] = StringDecoder.GetString(67864918),
      [StringDecoder.GetString(67864771)] = StringDecoder.GetString(67864850),
      [StringDecoder.GetString(67864738)] = StringDecoder.GetString(67865037),
      [StringDecoder.GetString(67864753)] = StringDecoder.GetString(67865037),
      [StringDecoder.GetString(67864762)] = StringDecoder.GetString(67865037),
      [StringDecoder.GetString(67865001)] = StringDecoder.GetString(67864971),
    };

  /// <summary>
  /// Each pair becomes one InObject property, with the key as its name and the value as the third
  /// ObjectProperty argument. The keys cover the second, fourth, fifth and sixth indexes.
  /// </summary>
  static readonly Dictionary<string, string> propertyNames = new Dictionary<string, string>
    {
      [StringDecoder.GetString(67864786)] = StringDecoder.GetString(67868281),
      [StringDecoder.GetString(67864718)] = StringDecoder.GetString(67868281),
      [StringDecoder.GetString(67864723)] = StringDecoder.GetString(67868281),
      [StringDecoder.GetString(67868209)] = StringDecoder.GetString(67868173),
      [StringDecoder.GetString(67864941)] = StringDecoder.GetString(67868173),
    };

  public ObjectSchemeProvider(string destinationFolder) : base(destinationFolder)
  {
  }

  protected override string GetSchemeFileName()
  {
    return StringDecoder.GetString(67868387);
  }

  protected override string GetSchemeName()
  {
    return StringDecoder.GetString(67868359);
  }

  protected override ObjectScheme GetObjectScheme()
  {
    // Properties follow the dictionary's enumeration order. The indexes are appended from the
    // shared list, so the scheme holds the same ObjectIndex instances.
    var inObjectsProperties = GetPropertyNames()
      .Select(property => new ObjectProperty(property.Key, SchemeType.InObject, property.Value))
      .ToList();

    var objectScheme = new ObjectScheme();
    objectScheme.Properties.AddRange(inObjectsProperties);
    objectScheme.Indexes.AddRange(GetObjectIndexes());

    return objectScheme;
  }

  protected override Dictionary<string, string> GetDefaultValues()
  {
    return GetAliasMap();
  }

  /// <summary>
  /// These getters return the static collections themselves, not copies, so a caller's change
  /// affects every later scheme.
  /// </summary>
  public static List<ObjectIndex> GetObjectIndexes()
  {
    return indexes;
  }

  public static Dictionary<string, string> GetAliasMap()
  {
    return aliasMap;
  }

  public static Dictionary<string, string> GetPropertyNames()
  {
    return propertyNames;
  }
}
