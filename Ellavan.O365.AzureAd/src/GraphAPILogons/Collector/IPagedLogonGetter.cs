using Ellavan.Common.AzureApi.GraphApi.GraphReports;
using System;
using System.Collections.Generic;

namespace Ellavan.O365.AzureAd.GraphApiLogons.Collector
{
    /// <summary>
    /// Used by LogonDataCollector to abstract itself from the SigIns feed
    /// </summary>
    public interface IPagedLogonGetter
    {
        /// <summary>
        /// Returns a whole page for the from/to window. The force flag comes from the strategy's
        /// GetNextPageParams.
        /// </summary>
        bool GetWholePage(DateTime from, DateTime to, bool force, out IEnumerable<LogonEventRestricted> data);

    }

    /// <summary>
    /// You know what strategies are.
    /// </summary>
    public interface IPagedLogonGetterStrategy
    {
        /// <summary>
        /// Told when the result is otbined - shifts its internal state
        /// </summary>
        /// <param name="result">True for OK stuation</param>
        /// <param name="collectedCount">Events Collected</param>
        void RegisterResults(bool result, int collectedCount);
        /// <summary>
        /// Gets the next page arguments - from and to
        /// </summary>
        /// <param name="dtFrom"></param>
        /// <param name="to"></param>
        /// <param name="force"></param>
        /// <returns>If true getter will shut up completely, by returning Null collector will refresh itself</returns>
        bool GetNextPageParams(out DateTime dtFrom, out DateTime to, out bool force);
    }
}
