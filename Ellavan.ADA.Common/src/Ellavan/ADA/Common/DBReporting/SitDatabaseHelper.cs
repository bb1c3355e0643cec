/*
 * Builds and parses item names that end in a type suffix made of resource text around a type name,
 * where a null or empty type means DomainItemType. TryAppendItemType and GetOriginalItemName build
 * on the suffix checks, so a name gains the domain suffix at most once and can be stripped back to
 * its bare form.
 */
using mk = Ellavan.ADA.Common.EllavanLists;
using pb = Ellavan.ADA.Common.Resources.UntranslatableRes;
namespace Ellavan.ADA.Common.DBReporting
{
  public static class SitDatabaseHelper
  {

    public static readonly string DomainItemType = ResourceStrings.GetString(-1403034724);

    /// <summary>
    /// Null and empty both map to DomainItemType, so callers can pass either to mean the domain
    /// type.
    /// </summary>
    private static string NormalizeItemType(string itemType)
    {
      if (string.IsNullOrEmpty(itemType))
      {
        return DomainItemType;
      }
      return itemType;
    }

    public static string GetFullItemName(string itemName, string itemType = null)
    {
      itemType = NormalizeItemType(itemType);
      return itemName + ResourceStrings.GetString(-1402998954) + itemType + ResourceStrings.GetString(-1403019095);
    }

    /// <summary>
    /// A null name throws here, because EndsWith is called on it.
    /// </summary>
    public static bool ContainsDefaultItemType(string name)
    {
      bool endsWithDefault = name.EndsWith(ResourceStrings.GetString(-1403019119) + DomainItemType + ResourceStrings.GetString(-1403019095));
      return endsWithDefault;
    }

    public static bool TryAppendItemType(string name, out string result)
    {
      if (ContainsDefaultItemType(name))
      {
        result = name;
        // Returning false with the name unchanged keeps a second call from adding the suffix
        // twice.
        return false;
      }
      string itemName = name;
      result = GetFullItemName(itemName, null);
      bool appended = true;
      return appended;
    }

    public static string GetOriginalItemName(string fullItemName, string itemType)
    {
      itemType = ResourceStrings.GetString(-1403019119) + NormalizeItemType(itemType) + ResourceStrings.GetString(-1403019095);
      if (!fullItemName.EndsWith(itemType))
      {
        return fullItemName;
      }
      // TrimEnd with an empty array removes any white space left just before the removed suffix.
      return fullItemName.Substring(0, fullItemName.Length - itemType.Length).TrimEnd(System.Array.Empty<char>());
    }
  }
}
