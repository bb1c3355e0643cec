/*
 * Counts mailboxes marked as licensed. An object is counted only when its licensed-mailbox
 * attribute parses to exactly 1 and the injected filter also accepts it.
 */
using Ellavan.ADA.Common.EllavanLists;
using Ellavan.Common.ActiveDirectory;

namespace Ellavan.ADA.Common.Licensing.ObjectCounters
{
    public class LicensedMailboxCounter : IAdObjectCounter
    {
        private readonly string m_domainName;
        private readonly ICountObjectFilter m_countObjectFilter;
        private IOmitContainer m_omitContainer;
        public LicensedMailboxCounter(string domainName, ICountObjectFilter countObjectFilter)
        {
            m_domainName = domainName;
            m_countObjectFilter = countObjectFilter;
            ObjectsCount = new ObjectsCount(ObjectType.LicensedMailbox);
        }

        public ObjectsCount ObjectsCount { get; private set; }

        public void Process(ADObject adObject)
        {
            if (adObject == null || adObject.m_arrProps == null)
                return;
            if (!adObject.m_arrProps.ContainsKey(ADAttributes.Name_isLicensedMailbox))
                return;
            // long.Parse throws on an empty or non-numeric value rather than skipping the object;
            // values such as 0 or 2 leave the count unchanged.
            if (long.Parse(((ADProp)adObject.m_arrProps[ADAttributes.Name_isLicensedMailbox]).m_value) != 1)
                return;
            if (!m_countObjectFilter.Filter(adObject))
                return;

            ObjectsCount.Count++;
        }
    }
}
