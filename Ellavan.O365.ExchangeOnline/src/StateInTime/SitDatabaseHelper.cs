/*
 * Formats item names as "name <type>", using type AD when none is given, and strips that suffix
 * again.
 */
namespace Ellavan.O365.ExchangeOnline.StateInTime
{
    public static class SitDatabaseHelper
    {
        public static readonly string DomainItemType = "AD";

        private static string GetItemType(string itemType)
        {
            if (string.IsNullOrEmpty(itemType))
                return DomainItemType;

            return itemType;
        }

        public static string GetFullItemName(string itemName, string itemType = null)
        {
            itemType = GetItemType(itemType);

            return $"{itemName} <{itemType}>";
        }

        public static bool ContainsDefaultItemType(string name)
        {
            return name.EndsWith($"<{DomainItemType}>");
        }

        /// <summary>
        /// Appends " &lt;AD&gt;" only when the name does not already end with "&lt;AD&gt;", and
        /// returns true when it appended. Example: "Sales" becomes "Sales &lt;AD&gt;".
        /// </summary>
        public static bool TryAppendItemType(string name, out string result)
        {
            if (!ContainsDefaultItemType(name))
            {
                result = GetFullItemName(name);
                return true;
            }

            result = name;
            return false;
        }

        /// <summary>
        /// Removes the suffix for itemType, or AD when it is empty, together with the spaces before
        /// it; a name without that suffix comes back unchanged. Example: "Sales &lt;AD&gt;" becomes
        /// "Sales".
        /// </summary>
        public static string GetOriginalItemName(string fullItemName, string itemType)
        {
            itemType = $"<{GetItemType(itemType)}>";

            if (!fullItemName.EndsWith(itemType))
                return fullItemName;

            return fullItemName.Substring(0, fullItemName.Length - itemType.Length).TrimEnd();
        }
    }
}
