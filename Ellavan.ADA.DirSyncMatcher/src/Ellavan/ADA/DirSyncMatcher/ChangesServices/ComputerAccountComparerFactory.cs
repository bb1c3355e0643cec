/*
 * Builds the account comparer from the forest's Exchange server names for a domain, taken through
 * the Exchange2010Filter. If the lookup throws, the error is traced and the comparer gets an empty
 * list, so it matches only names that end with "$".
 */
using System;
using System.Collections.Generic;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Configurations;
using System.Diagnostics;

namespace Ellavan.ADA.DirSyncMatcher.ChangesServices
{
    public class ComputerAccountComparerFactory
    {
        public static IChangeAccountsComparer CreateExchangeAccountComparer(string domainName)
        {
            List<string> exchange2010Accounts = new List<string>();

            try
            {
                // A successful lookup replaces the empty list set up above, and the server names
                // are traced for diagnostics.
                exchange2010Accounts = Singleton<ExchangeConfiguration>.Instance.GetForestExchangeServersNames(domainName, new Exchange2010Filter());
                Trace.TraceInformation("Search Exchange accounts by the following servers: {0}", string.Join(", ", exchange2010Accounts.ToArray()));
            }
            catch (Exception ex)
            {
                // The exception is not rethrown, so callers always get a comparer even when the
                // lookup fails.
                Trace.TraceError("Failed to get Exchange 2010 computer information: {0}", ex.ToString());
            }

            return new ComputerAccountComparer(exchange2010Accounts);
        }
    }
}
