/*
 * Holds per-taxonomy counts for a container as a read-only copy; the generic subclass adds a
 * details value of type T.
 */
using System.Collections.Generic;

namespace Ellavan.Common.DcLib.Ixdevo
{
    public class ContainerStat
    {
        public ContainerStat(ICollection<TaxonomyCount> tc)
        {
            // Copies tc and wraps it, so later caller changes do not show and TaxCount cannot be
            // modified.
            taxCounts = new List<TaxonomyCount>(tc).AsReadOnly();
        }

        public ICollection<TaxonomyCount> TaxCount { get { return taxCounts; } }

        private readonly ICollection<TaxonomyCount> taxCounts;
    }

    public class ContainerStat<T> : ContainerStat
    {
        public ContainerStat(T details, ICollection<TaxonomyCount> tc)
            : base(tc)
        {
            this.details = details;
        }

        public T Details { get { return details; } }

        private readonly T details;
    }

}
