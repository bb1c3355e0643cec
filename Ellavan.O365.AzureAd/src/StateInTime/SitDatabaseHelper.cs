/*
 * Appends and strips a " \type\" suffix on item names, with the type defaulting to the domain item
 * type when null or empty. For example, with type "Users", "a" becomes "a \Users\", and
 * GetOriginalItemName turns "a \Users\" back into "a".
 */
using Ellavan.Utils;

namespace Ellavan.O365.AzureAd.StateInTime
{
    public static class SitDatabaseHelper
    {
        public static readonly string DomainItemType = Ln.Wrap("AzureAdDomains");

        private static string GetValidItemType(string itemType)
            => string.IsNullOrEmpty(itemType) ? DomainItemType : itemType;

        public static string GetFullItemName(string itemName, string itemType = null)
        {
            itemType = GetValidItemType(itemType);
            return itemName + " \\" + itemType + "\\";
        }

        public static bool ContainsDefaultItemType(string name)
            => name.EndsWith(" \\" + DomainItemType + "\\");

        public static bool TryAppendItemType(string name, out string result)
        {
            // Returns false with the name unchanged when the default suffix is already present, so
            // calling it again never doubles the suffix.
            if (ContainsDefaultItemType(name))
            {
                result = name;
                return false;
            }
            result = GetFullItemName(name);
            return true;
        }

        public static string GetOriginalItemName(string fullItemName, string itemType = null)
        {
            itemType = " \\" + GetValidItemType(itemType) + "\\";
            // A name without the expected suffix is returned as is. A name with it is cut before
            // the suffix and trailing whitespace is trimmed, so "a  \Users\" yields "a".
            if (!fullItemName.EndsWith(itemType))
                return fullItemName;
            return fullItemName.Substring(0, fullItemName.Length - itemType.Length).TrimEnd();
        }
    }
}
