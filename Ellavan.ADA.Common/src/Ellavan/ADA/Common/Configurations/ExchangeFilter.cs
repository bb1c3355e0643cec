/*
 * Version predicates over ServerCatalog records, each implementing IExchangeFilter. Most compare
 * Version against ExchangeConfiguration's version constants by exact match or prefix.
 * Exchange2003FilterWithOmitList combines the 2003 check with an omit-list filter and a domain
 * filter for one domain. Exchange2016CumilativeUpdateFilter also looks at OriginalVersion.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices;
using Ellavan.Common.ActiveDirectory.AdConnectionFactory;

namespace Ellavan.ADA.Common.Configurations
{
    /// <summary>
    ///     Filter for selecting only E2003 server catalog records
    /// </summary>
    public class Exchange2003Filter : IExchangeFilter
    {
        public bool Filter(ServerCatalog obj)
        {
            // Exact match, unlike the 2007 and 2010 filters, which test a prefix.
            return (obj.Version == ExchangeConfiguration.Exchange2003Version);
        }
    }

    /// <summary>
    ///     Filter for selecting only E2003 server catalog records and fetching omit list
    /// </summary>
    public class Exchange2003FilterWithOmitList : IExchangeFilter
    {
        /// <summary>
        /// Null until InitializeFilters runs; the constructor calls it, and calling it again
        /// replaces the whole composite for another domain name.
        /// </summary>
        protected CompositeFilter<ServerCatalog, AndOperation> filter;

        public Exchange2003FilterWithOmitList(string domainName)
        {
            InitializeFilters(domainName);
        }


        public void InitializeFilters(string domainName)
        {
            // The delegate gives the composite a new AndOperation to join the three filters'
            // results.
            filter = new CompositeFilter<ServerCatalog, AndOperation>(delegate { return (new AndOperation()); });
            filter.Add(new Exchange2003Filter());
            filter.Add(new OmitExchangeServerListRecordFilter2003(domainName));
            filter.Add(new ExchangeDomainFilter(domainName));
        }

        public bool Filter(ServerCatalog obj)
        {
            return filter.Filter(obj);
        }
    }

    /// <summary>
    ///     Filter for selecting only E2007 server catalog records
    /// </summary>
    public class Exchange2007Filter : IExchangeFilter
    {
        public bool Filter(ServerCatalog obj)
        {
            return (obj.Version.StartsWith(ExchangeConfiguration.Exchange2007Version));
        }
    }

    /// <summary>
    ///     Filter for selecting only E2007 and higher server catalog records
    /// </summary>
    public class Exchange2010Filter : IExchangeFilter
    {
        public bool Filter(ServerCatalog obj)
        {
            // A 2010-prefixed version passes unless it equals Exchange2010RC2Version exactly;
            // 2007-prefixed versions also pass, and everything else fails.
            if (obj.Version.StartsWith(ExchangeConfiguration.Exchange2010Version)) // I.e. E2010.
            {
                if (obj.Version != ExchangeConfiguration.Exchange2010RC2Version)
                {
                    return true;
                }
            }
            
            if (obj.Version.StartsWith(ExchangeConfiguration.Exchange2007Version))
            {
                return true;
            }
            
            return false;            
        }
    }

        /// <summary>
    ///     Filter for selecting only E2007 and higher server catalog records
    /// </summary>
    public class Exchange2010RTMOrHigherFilter : IExchangeFilter
    {
        public bool Filter(ServerCatalog obj)
        {
            // Unlike Exchange2010Filter, this accepts Exchange2010RC2Version as well as every
            // other 2010- or 2007-prefixed version.
            if (obj.Version.StartsWith(ExchangeConfiguration.Exchange2010Version)) // I.e. E2010.
            {
                return true;
            }

            if (obj.Version.StartsWith(ExchangeConfiguration.Exchange2007Version))
            {
                return true;
            }
            return false;
        }
        
    }

    public class Exchange2016CumilativeUpdateFilter : IExchangeFilter
    {
        public bool Filter(ServerCatalog obj)
        {
            try
            {
                // For records from ExchangeConfiguration.BuildServerEntryFromLDAP, OriginalVersion
                // holds the raw legacyExchangeDN text.
                string originalVersion = obj.OriginalVersion;

                int braceOpenPosition = originalVersion.IndexOf('(');

                // Both conditions are needed: a '(' in OriginalVersion and a Version beginning
                // with Exchange2016Version; otherwise the result is false.
                if(braceOpenPosition > -1 && obj.Version.StartsWith(ExchangeConfiguration.Exchange2016Version))
                {
                    //minor version substring, i.e {Version 15.0 (Build 1156.6)} => {(Build 1156.6)}
                    string minorVersion = originalVersion.Remove(0, braceOpenPosition);

                    // True when the text from the first '(' onward holds any of the two-digit
                    // substrings 04 through 09 anywhere, so "(X 0512)" matches on "05".
                    return  minorVersion.Contains("09") ||
                            minorVersion.Contains("08") ||
                            minorVersion.Contains("07") ||
                            minorVersion.Contains("06") ||
                            minorVersion.Contains("05") ||
                            minorVersion.Contains("04");
                }
            }
            catch(Exception e)
            {
                // Any exception, such as from a null OriginalVersion or Version, is logged and the
                // record is rejected.
                Trace.TraceError(String.Format("Exchange2016CumilativeUpdateFilter. Caused by: {0}", e));
            }
            
            return false;
        }  
    }
}
