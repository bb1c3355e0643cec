/*
 * Base for omit lists that answer whether an item is listed. The constructor trims each string and
 * passes it to the subclass Parse, keeping wildcard items in a linked list and the rest in a set
 * that ignores case. Contains first tries the set with "*" fallbacks, then scans the wildcard
 * items.
 */
using System.Collections.Generic;
using System.Linq;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common;

namespace Ellavan.ADA.Common.EllavanLists
{
    public abstract class BaseOmitContainer : IOmitContainer
    {
        protected abstract ContainerItem Parse(string data);
        private readonly HashSet<ContainerItem> _items = new HashSet<ContainerItem>();
        private readonly LinkedList<ContainerItem> _itemsWithWildcards = new LinkedList<ContainerItem>();

        protected BaseOmitContainer(IEnumerable<string> items)
        {
            // Parse runs during base construction, before derived constructor bodies, so it must
            // not rely on state those bodies set; a null string in items throws on Trim.
            Load(items);
        }

        /// <summary>
        /// Virtual so a subclass can change the split; by default an item counts as wildcard when
        /// either its object type or its property holds wildcards.
        /// </summary>
        protected virtual bool ContainsWildcardData(ContainerItem item)
        {
            if (!EllaVanListsUtils.StringContainsWildcards(item.ObjectType) && !EllaVanListsUtils.StringContainsWildcards(item.PropertyName))
                return false;

            return true;
        }

        private void Load(IEnumerable<string> items)
        {
            foreach (var item in items)
            {
                var parsedItem = Parse(item.Trim());

                if(parsedItem == null) continue;
                
                // AddFirst makes the last loaded wildcard item the first one checked, and the set
                // silently drops duplicate exact items.
                if(ContainsWildcardData(parsedItem))
                    _itemsWithWildcards.AddFirst(parsedItem);
                else
                    _items.Add(parsedItem);
            }
        }

        /// <summary>
        /// Protected so subclasses can check exact and "*" entries without the wildcard scan. For
        /// type "user" and property "mail" it tests user|mail, *|*, *|mail and user|*; with no
        /// property it tests the item, then "*".
        /// </summary>
        protected bool DataContains(ContainerItem item)
        {
            bool result = false;
            result = _items.Contains(item);
            if (!result)
            {
                var any = "*";
                var key = new ContainerItem();
                if (!string.IsNullOrEmpty(item.PropertyName))
                {
                    key.ObjectType = any;
                    key.PropertyName = any;
                    result = _items.Contains(key);

                    if (!result)
                    {
                        key.PropertyName = item.PropertyName;
                        key.ObjectType = any;
                        result = _items.Contains(key);
                    }
                    if (!result)
                    {
                        key.PropertyName = any;
                        key.ObjectType = item.ObjectType;
                        result = _items.Contains(key);
                    }
                }
                else
                {
                    key.ObjectType = any;
                    result = _items.Contains(key);
                }
            }


            return result;
        }

        private bool DataContainsInWildcards(ContainerItem item)
        {
            var itemValue = item.ToString();
            foreach (var element in _itemsWithWildcards)
            {
                if (AD_Utils.IsInWildcards(itemValue, element.ToString()))
                    return true;
            }
            return false;

        }

        public virtual bool Contains(string data)
        {
            var item = Parse(data);
            // A row that Parse rejects counts as not contained.
            return item != null && (DataContains(item) || DataContainsInWildcards(item));
        }

        public virtual bool Contains(string objectType, string objectProperty)
        {
            // Skips Parse; null arguments become empty strings through the ContainerItem setters.
            var item = new ContainerItem() { ObjectType = objectType, PropertyName = objectProperty };
            return (DataContains(item) || DataContainsInWildcards(item));
        }
    }
}
