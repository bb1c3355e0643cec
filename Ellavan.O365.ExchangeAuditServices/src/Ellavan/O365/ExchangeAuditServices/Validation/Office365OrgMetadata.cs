/*
 * Carries an organization's cloud domain name as a single settable property with no behavior of
 * its own.
 */
using System.Management.Automation;
using Ellavan.Common.Powershell;

namespace Ellavan.O365.ExchangeAuditServices.Validation
{
    public class Office365OrgMetadata
    {
        private string _cloudDomainName;

        public string CloudDomainName
        {
            get { return _cloudDomainName; }
            set { _cloudDomainName = value; }
        }
    }
}
