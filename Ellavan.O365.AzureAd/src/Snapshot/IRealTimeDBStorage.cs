/*
 * Extends the writable store with a SearchRequest query that returns many contexts, and a
 * retention call that takes an end time.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.O365.AzureAd.Snapshot
{
    public interface IRealTimeDBStorage : IObjectPropertiesStorage
    {
        IEnumerable<IObjectPropertiesContext> GetObjectProperties(SearchRequest request);

        void DoRetention(DateTime endDateTime);
    }
}
