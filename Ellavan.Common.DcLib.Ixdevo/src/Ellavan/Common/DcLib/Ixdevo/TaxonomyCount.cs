/*
 * Immutable pair of a taxonomy id and its count, set once through the constructor and read through
 * two properties.
 */
using System.Data.SQLite;

namespace Ellavan.Common.DcLib.Ixdevo
{
    public class TaxonomyCount
    {
        private readonly int taxId;
        private readonly int count;

        public TaxonomyCount(int taxId, int count)
        {
            this.taxId = taxId;
            this.count = count;
        }
        public int TaxonomyId => taxId;
        public int Count => count;
    }
}
