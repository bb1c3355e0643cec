/*
 * Takes sign-in events a batch at a time and exposes a count of the events written.
 */
using Ellavan.Common.AzureApi.GraphApi.GraphReports;
using System.Collections.Generic;

namespace Ellavan.O365.AzureAd.GraphApiLogons
{
    public interface ILogonsEventProcessor
    {
        int TotalEventWritten { get; }
        void HandleBatch(IEnumerable<LogonEventRestricted> loginBatch);
    }
}
