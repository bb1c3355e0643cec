/*
 * Base for name lists that map a parsed item to a stored string. The constructor passes each key
 * to the subclass Parse and files entries whose object type or property holds wildcards in one
 * dictionary, and the rest in another. ItemName looks a parsed query up in the exact dictionary,
 * with "*" fallbacks, before trying the wildcard entries.
 */
using System.Collections.Generic;
using Ellavan.ADA.AuditDataModel;
using Ellavan.Common;
using Ellavan.Common.ActiveDirectory;

namespace Ellavan.ADA.Common.EllavanLists
{
    public abstract class BaseNameContainer : IPropertyContainer
    {
        protected abstract ContainerItem Parse(string data);
        private readonly Dictionary<ContainerItem, string> _itemsDictionary = new Dictionary<ContainerItem, string>();
        private readonly Dictionary<ContainerItem, string> _itemsWithWildcardsDictionary = new Dictionary<ContainerItem, string>();

        protected BaseNameContainer(IDictionary<string, string> items)
        {
            // Load calls the abstract Parse while the base constructor runs, before any derived
            // constructor body, so Parse must not depend on state that body sets.
            Load(items);
        }

        private void Load(IDictionary<string, string> items)
        {
            foreach (var item in items)
            {
                var parsedItem = Parse(item.Key);

                if (parsedItem == null) continue;

                // Add throws on a second equal wildcard key and aborts construction, whereas the
                // exact branch keeps the first value and ignores later duplicates.
                if (EllaVanListsUtils.StringContainsWildcards(parsedItem.ObjectType) || EllaVanListsUtils.StringContainsWildcards(parsedItem.PropertyName))
                    _itemsWithWildcardsDictionary.Add(parsedItem, item.Value);
                else
                {
                    if (!_itemsDictionary.ContainsKey(parsedItem))
                        _itemsDictionary.Add(parsedItem, item.Value);
                }
            }
        }

        private string FindByValue(ContainerItem item)
        {
            string value;
            // For type "user" and property "mail" the keys tried are user|mail, *|*, *|mail, then
            // user|*; with no property only the item and "*" are tried. Matching ignores case, and
            // value stays null if none hit.
            var result = _itemsDictionary.TryGetValue(item, out value);

            if (!result)
            {
                var any = "*";

                var key = new ContainerItem();
                if (!string.IsNullOrEmpty(item.PropertyName))
                {
                    key.PropertyName = any;
                    key.ObjectType = any;
                    result = _itemsDictionary.TryGetValue(key, out value);

                    if (!result)
                    {
                        key.PropertyName = item.PropertyName;
                        key.ObjectType = any;
                        result = _itemsDictionary.TryGetValue(key, out value);
                    }
                    if (!result)
                    {
                        key.PropertyName = any;
                        key.ObjectType = item.ObjectType;
                        result = _itemsDictionary.TryGetValue(key, out value);
                    }
                }
                else
                {
                    key.ObjectType = any;
                    result = _itemsDictionary.TryGetValue(key, out value);

                }
            }
            return value;
        }

        private string FindByWildCardsValue(ContainerItem item)
        {
            var itemValue = item.ToString();
            // Compares the query's ToString form, such as "user|mail", with each wildcard key's
            // form and returns the first hit in enumeration order.
            foreach (var element in _itemsWithWildcardsDictionary)
            {
                if (AD_Utils.IsInWildcards(itemValue, element.Key.ToString()))
                    return element.Value;
            }
            return null;

        }

        public string ItemName(string data)
        {
            var item = Parse(data);
            // Unparsable input gives an empty string, while a parsed item with no match gives
            // null.
            if (item == null)
                return string.Empty;

            var value = FindByValue(item);

            if (value == null)
            {
                value = FindByWildCardsValue(item);
            }
            return value;
        }
    }
}
