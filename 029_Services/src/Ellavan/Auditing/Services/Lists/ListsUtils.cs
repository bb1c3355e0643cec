namespace Ellavan.Auditing.Services.Lists
{
    /// <summary>
    /// Missing from the tree; written from its callers here and from 011's EllaVanListsUtils
    /// (ParseOmitListRow, IsValidPrefix), which does the same for the ADA parts.
    /// </summary>
    public static class ListsUtils
    {
        public const char Wildcard = '*';

        public const char ObjectPropertyDelimiter = '.';

        /// <summary>
        /// True when the text holds a '*' and something else, e.g. "user*". A lone "*" is not a
        /// pattern: such entries stay exact keys, found by the "*" fallbacks of the containers.
        /// </summary>
        public static bool HasWildcards(string data)
        {
            if (string.IsNullOrEmpty(data) || data.IndexOf(Wildcard) < 0)
                return false;

            foreach (char ch in data)
            {
                if (ch != Wildcard)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// The same rule as HasWildcards, under the name the omit containers use.
        /// </summary>
        public static bool IsWildCardsSymbol(string data) => HasWildcards(data);

        /// <summary>
        /// Unless parseProp is set, "type.property" is split at the first dot (later parts are
        /// dropped); otherwise the whole trimmed row is the type.
        /// </summary>
        public static ContainerItem CreateContainerItem(string data, bool parseProp)
        {
            var item = new ContainerItem();
            string buffer = data.Trim();

            if (!parseProp && buffer.IndexOf(ObjectPropertyDelimiter) >= 0)
            {
                string[] values = buffer.Split(ObjectPropertyDelimiter);
                item.ObjectType = values[0].Trim();
                item.PropertyName = values[1].Trim();
            }
            else
            {
                item.ObjectType = buffer;
            }

            return item;
        }
    }
}
