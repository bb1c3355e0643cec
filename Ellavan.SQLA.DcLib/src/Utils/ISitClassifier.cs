/*
 * Declares queries for classification results: the full taxonomy set, plus per-table statistics
 * and taxonomy lists.
 */
using System;
using System.Collections.Generic;

using Ellavan.Common.DcLib;
using Ellavan.Common.DcLib.Ixdevo;

namespace Ellavan.SQLA.DcLib.Utils
{
    public interface ISitClassifier
    {
        ICollection<Ellavan.Common.DcLib.Taxonomy> GetTaxonomies();

        /// <summary>
        /// Each per-table query has two overloads: one takes a name array, the other separate
        /// database, schema and table parts.
        /// </summary>
        ICollection<TaxonomyCount> GetTableTaxStats(string[] names);
        
        ICollection<TaxonomyCount> GetTableTaxStats(string db, string schema, string tbl);

        /// <summary>
        /// Each entry pairs a collection of taxonomies with a DateTime.
        /// </summary>
        IList<KeyValuePair<ICollection<Taxonomy>, DateTime>> GetTaxList(string[] names);
        
        IList<KeyValuePair<ICollection<Taxonomy>, DateTime>> GetTaxList(string db, string schema, string tbl);
    }
}
