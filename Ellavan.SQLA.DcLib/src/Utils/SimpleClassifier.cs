/*
 * Gives ISitClassifier implementations a default table taxonomy statistic built on GetTaxList.
 * Subclasses supply the taxonomy data, and the three-string overloads pack database, schema and
 * table into the names array used by the array-based methods.
 */
using System;
using System.Collections.Generic;
using Ellavan.Common.DcLib;
using Ellavan.Common.DcLib.Utils;
using Ellavan.Common.DcLib.Ixdevo;

namespace Ellavan.SQLA.DcLib.Utils
{
    public abstract class SimpleClassifier : ISitClassifier
    {
        public abstract ICollection<Taxonomy> GetTaxonomies();
        public abstract IList<KeyValuePair<ICollection<Taxonomy>, DateTime>> GetTaxList(string[] names);

        /// <summary>
        /// Counts how often each BitId appears across every taxonomy collection for the names,
        /// ignoring the dates; for example, collections {bit 3, bit 5} and {bit 3} give counts (3,
        /// 2) and (5, 1).
        /// </summary>
        public virtual ICollection<TaxonomyCount> GetTableTaxStats(string[] names)
        {
            var result = new List<TaxonomyCount>();
            var dict = new Dictionary<int, int>();
            foreach (var taxKvp in GetTaxList(names)) {
                foreach (var tax in taxKvp.Key)
                {
                    int val;
                    if (!dict.TryGetValue(tax.BitId, out val))
                    {
                        dict[tax.BitId] = 1;
                    }
                    else
                    {
                        dict[tax.BitId] = val + 1;
                    }
                }
            }

            // Results follow the dictionary's enumeration order, not any sorted order.
            foreach (KeyValuePair<int, int> e in dict)
            {
                result.Add(new TaxonomyCount(e.Key, e.Value));
            }

            return result;
        }

        public virtual ICollection<TaxonomyCount> GetTableTaxStats(string db, string schema, string tbl)
        {
            // Names are passed in the order database, schema, table.
            return GetTableTaxStats(new[] { db, schema, tbl });
        }

        public virtual IList<KeyValuePair<ICollection<Taxonomy>, DateTime>> GetTaxList(string db, string schema, string tbl)
        {
            return GetTaxList(new []{db, schema, tbl});
        }

    }
}
