/*
 * Turns the Exchange version configured for a domain and server into an ExchYear value. A lookup
 * failure is logged through Trace and replaced by a resource-provided default string. The string
 * is then matched case-insensitively against three resource-provided names.
 */
using System;
using System.Diagnostics;

using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Configurations;

internal sealed class ExchangeVersionResolver
{
    internal static ECRParseProperties.ExchYear ResolveExchangeYear(string domainName, string serverName)
    {
        string version;

        try
        {
            version = Singleton<ExchangeConfiguration>.Instance.GetDefaultDomainExchangeVersion(domainName, serverName);
        }
        catch (Exception ex)
        {
            // Falling back keeps the method from throwing when the configuration lookup fails.
            version = ResourceStrings.GetString(-1403022241);
            Trace.TraceError(ResourceStrings.GetString(-1403067786) + ex.ToString());
        }

        ECRParseProperties.ExchYear year;

        if (version.Equals(ResourceStrings.GetString(-1403055025), StringComparison.OrdinalIgnoreCase))
        {
            year = ECRParseProperties.ExchYear.Exch_2003;
        }
        else if (version.Equals(ResourceStrings.GetString(-1403055015), StringComparison.OrdinalIgnoreCase))
        {
            year = ECRParseProperties.ExchYear.Exch_2007;
        }
        else if (version.Equals(ResourceStrings.GetString(-1403055038), StringComparison.OrdinalIgnoreCase))
        {
            year = ECRParseProperties.ExchYear.Exch_2010;
        }
        else
        {
            year = ECRParseProperties.ExchYear.Exch_2003;
        }

        return year;
    }
}
