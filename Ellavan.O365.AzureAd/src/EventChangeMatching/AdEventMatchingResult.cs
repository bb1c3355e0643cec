/*
 * Holds the outcome of matching Azure AD changes against processed audit events. The constructor
 * copies both input sequences into collections owned by the result. An optional change can be kept
 * separately as the one left unmatched.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Ellavan.O365.AzureAd.ManagementApi.Storage;
using Ellavan.O365.AzureAdAuditDataModel;

namespace Ellavan.O365.AzureAd.EventChangeMatching
{
    internal class AdEventMatchingResult
    {
        private readonly Collection<AzureAdChange> _changes = new Collection<AzureAdChange>();
        private readonly Collection<ProcessingAdAuditEvent> _matchedEvents = new Collection<ProcessingAdAuditEvent>();
        /// <summary>
        /// Null unless the constructor was given adChange, which defaults to null.
        /// </summary>
        private readonly AzureAdChange notMatchedChange;

        /// <summary>
        /// Both sequences are enumerated right away, so later changes to the caller's sources do
        /// not show here. Passing null for either sequence throws when the foreach begins.
        /// </summary>
        public AdEventMatchingResult(IEnumerable<AzureAdChange> changes, IEnumerable<ProcessingAdAuditEvent> adEvents, AzureAdChange adChange = null)
        {
            foreach (var change in changes)
            {
                Changes.Add(change);
            }

            foreach (var adEvent in adEvents)
            {
                MatchedEvents.Add(adEvent);
            }

            notMatchedChange = adChange;
        }

        public Collection<AzureAdChange> Changes
        {
            get { return _changes; }
        }

        public Collection<ProcessingAdAuditEvent> MatchedEvents
        {
            get { return _matchedEvents; }
        }

        public AzureAdChange NotMatchedChange
        {
            get { return notMatchedChange; }
        }
    }

}
