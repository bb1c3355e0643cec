/*
 * Pairs a source id with one taxonomy id and its count, fixed at construction.
 */
namespace Ellavan.Common.DcLib.Ixdevo
{
    public class SourceStat
    {
        private readonly int srcId;
        private readonly TaxonomyCount tc;
        public SourceStat(int srcId, TaxonomyCount tc)
        {
            this.srcId = srcId;
            this.tc = tc;
        }
        /// <summary>
        /// Takes the taxonomy id and count first and the source id last, the reverse of the other
        /// constructor's order.
        /// </summary>
        public SourceStat(int taxId, int count, int srcId) : this(srcId, new TaxonomyCount(taxId, count))
        {
        }
        public int Id => srcId;
        public TaxonomyCount TaxCount => tc;
    }
}
