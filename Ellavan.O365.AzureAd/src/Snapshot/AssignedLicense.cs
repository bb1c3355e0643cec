/*
 * Holds one license assignment: a SKU id plus disabled and enabled service-plan ids, exposed as
 * mutable collections.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.O365.AzureAd.Snapshot
{
    public class AssignedLicense
    {
        private Guid _skuId;
        /// <summary>
        /// The default constructor keeps HashSets, so duplicate ids are ignored. The two-argument
        /// constructor replaces the disabled set with a List, which keeps duplicates and order.
        /// </summary>
        private readonly ICollection<Guid> m_disabledPlans = new HashSet<Guid>();
        private readonly ICollection<Guid> m_enabledPlans = new HashSet<Guid>();

        public AssignedLicense()
        {
        }

        public AssignedLicense(Guid skuId, IEnumerable<Guid> disabledPlans)
        {
            SkuId = skuId;
            // The sequence is copied into a new list; a null argument yields an empty list rather
            // than null.
            m_disabledPlans = disabledPlans != null ? new List<Guid>(disabledPlans) : new List<Guid>();
        }

        public ICollection<Guid> DisabledPlans
        {
            get { return m_disabledPlans; }
        }

        public ICollection<Guid> EnabledPlans
        {
            get { return m_enabledPlans; }
        }

        /// <summary>
        /// Subscribed SKU ID. Read - Only. Not nullable.
        /// </summary>
        public Guid SkuId
        {
            get { return _skuId; }
            set { _skuId = value; }
        }
    }
}
