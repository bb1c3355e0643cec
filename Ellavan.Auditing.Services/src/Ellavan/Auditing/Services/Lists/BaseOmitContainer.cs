/*
 * Decides whether an object type and property pair is on an omit list. Subclasses parse each raw
 * entry into a ContainerItem. Entries with no wildcard symbol in either field go into a hash set
 * for exact lookup, and the rest go into a list matched by wildcard pattern. A query tries the
 * exact set, with its wildcard stubs, first and then the pattern list.
 */
using System;
using System.Collections.Generic;
using Ellavan.Common.Services.Text;

namespace Ellavan.Auditing.Services.Lists
{
    public abstract class BaseOmitContainer : IOmitContainer
    {
        private HashSet<ContainerItem> strict = new HashSet<ContainerItem>();
        private LinkedList<ContainerItem> fuzzy = new LinkedList<ContainerItem>();

        protected BaseOmitContainer(IEnumerable<string> items)
        {
            LoadData(items);
        }

        private void LoadData(IEnumerable<string> items)
        {
            foreach (var item in items)
            {
                var containerItem = Parse(item.Trim());
                // Entries that Parse rejects by returning null are skipped.
                if (containerItem == null) continue;
                if (!ListsUtils.IsWildCardsSymbol(containerItem.ObjectType) && !ListsUtils.IsWildCardsSymbol(containerItem.PropertyName))
                {
                    this.strict.Add(containerItem);
                }
                else
                {
                    // AddFirst makes later entries get checked first; since any match returns
                    // true, this order changes only how soon a match is found.
                    this.fuzzy.AddFirst(containerItem);
                }
            }
        }

        /// <summary>
        /// Tries the exact item first, then stubs built from it, all relying on ContainerItem
        /// equality and hashing. With a property, the order is (*, *), (*, property) and (type, *);
        /// for example, Order.Total tries Order.Total, *.*, *.Total and Order.*. With no property,
        /// only a stub whose type is * and whose property is left at its default is tried.
        /// </summary>
        private bool ContainsStrict(ContainerItem citem)
        {
            bool contains = false;
            contains = strict.Contains(citem);

            if ((!contains))
            {
                string WildCardsSymbol = "*";
                ContainerItem contStub = new ContainerItem();

                if (!String.IsNullOrEmpty(citem.PropertyName))
                {
                    contStub.ObjectType = WildCardsSymbol;
                    contStub.PropertyName = WildCardsSymbol;
                    contains = strict.Contains(contStub);

                    if ((!contains))
                    {
                        contStub.PropertyName = citem.PropertyName;
                        contStub.ObjectType = WildCardsSymbol;
                        contains = strict.Contains(contStub);
                    }
                    if ((!contains))
                    {
                        contStub.PropertyName = WildCardsSymbol;
                        contStub.ObjectType = citem.ObjectType;
                        contains = strict.Contains(contStub);
                    }
                }
                else
                {
                    contStub.ObjectType = WildCardsSymbol;
                    contains = strict.Contains(contStub);
                }                
            }

            return contains;
        }

        private bool ContainsFuzzy(ContainerItem citem)
        {
            // Each wildcard entry is turned into its string form and matched by RegExHelper
            // against the queried item's string form.
            string citemStr = citem.ToString();
            foreach (var omitItem in fuzzy)
            {
                string omitItemStr = omitItem.ToString();
                if (RegExHelper.IsInWildcards(citemStr, omitItemStr))
                {
                    return true;
                }
            }
            return false;
        }

        public virtual bool Contains(string data)
        {
            ContainerItem citem = Parse(data);
            // A null parse result counts as not contained. This overload depends on the subclass's
            // Parse, while the two-argument overload builds the item directly from its arguments.
            return citem != null && (ContainsStrict(citem) || ContainsFuzzy(citem));            
        }

        public virtual bool Contains(string objectType, string objectProperty)
        {
            ContainerItem citem = new ContainerItem { ObjectType = objectType, PropertyName = objectProperty };
            return ContainsStrict(citem) || ContainsFuzzy(citem);            
        }

        protected abstract ContainerItem Parse(string data);
    }
}
