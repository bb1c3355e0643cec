/*
 * Pairs an Exchange audit log storage with a matcher, so that each Azure AD change passed in is
 * enriched with the matching Exchange events. The storage is created once per handler from the
 * server id and the session subdirectory, and every MatchToEvents call queries that same storage.
 * Dispose releases the storage. The matcher holds no resources to release.
 */
using System;
using System.Collections.Generic;
using Ellavan.O365.AzureAd.ManagementApi.Exchange;
using Ellavan.O365.AzureAd.Workflow;
using Ellavan.O365.AzureAdAuditDataModel;

namespace Ellavan.O365.AzureAd.EventChangeMatching.ExchangeEventMatching
{
    /// <summary>
    /// Handles Ellavan change with MAAPI Exchange events.
    /// </summary>
    internal class ExchangeAuditLogHandler : IMaapiAuditLogEventHandler, IDisposable
    {
        private ExchangeAuditLogDatabaseStorage exchangeAuditLogStorage;
        private DiffQueryToExchangeAuditLogMatcher matcher;

        public ExchangeAuditLogHandler(Guid eventHubOwnerServerId, string pSessionSubdirPath, TimeSpan negativeSearchWindowTimeOffset, TimeSpan positiveSearchWindowTimeOffset)
        {
            this.exchangeAuditLogStorage = ExchangeAuditLogStorageFactory.CreateStorage(eventHubOwnerServerId, pSessionSubdirPath);
            this.matcher = new DiffQueryToExchangeAuditLogMatcher(negativeSearchWindowTimeOffset, positiveSearchWindowTimeOffset);
        }

        /// <summary>
        /// Yields either the unchanged change alone or the changes that the view builds from the
        /// matched events.
        /// </summary>
        public IEnumerable<AzureAdChange> MatchToEvents(AzureAdChange change)
        {
            return this.matcher.Match(change, this.exchangeAuditLogStorage);
        }

        public void Dispose()
        {
            this.exchangeAuditLogStorage?.Dispose();
        }
    }
}
