/*
 * Picks the account domain for a tenant name by its ending, after trailing slashes and spaces are
 * trimmed. For example, "tenant.us/" ends in ".us" and gives the USA domain, while an unmatched
 * ending gives the default domain.
 */
using System;

namespace Ellavan.O365.Spa.AzureApi.MicrosoftDomains
{
    public static class DomainNameCalculator
    {
        public static string GetDomain(string tenantName)
        {
            string t = tenantName.TrimEnd('/', ' ');
            if (t.EndsWith("." + DomainZone.USA))
                return DomainName.UsaAccountDomain ?? string.Empty;
            if (t.EndsWith("." + DomainZone.Germany))
                return DomainName.GermanyAccountDomain ?? string.Empty;
            if (t.EndsWith("." + DomainZone.China))
                return DomainName.ChinaAccountDomain ?? string.Empty;
            return DomainName.DefaultAccountDomain ?? string.Empty;
        }
    }
}
