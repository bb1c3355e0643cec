/*
 * Event filter that passes only events whose ObjectModified is a canonical name in DomainName,
 * compared case-insensitively; any other path form is rejected. DomainName can be changed after
 * construction and affects later calls.
 */
using System;
using Ellavan.ADA.ActiveDirectory.Services;

namespace Ellavan.ADA.Common.Exchange2010
{
    public class CmdletDomainFilter : ICmdletFilter
    {
        string domainName;

        public CmdletDomainFilter(string domainName)
        {
            DomainName = domainName;
        }

        public string DomainName
        {
            get { return domainName; }
            set { domainName = value; }
        }

        public bool Predicate(AALResult._Event aalEvent)
        {
            string domain = string.Empty;
            return ADsPathDetector.IsCanonicalName(aalEvent.ObjectModified, out domain) && String.Compare(this.DomainName, domain, System.StringComparison.OrdinalIgnoreCase) == 0;
        }
    }
}
