/*
 * Drops sign-in events whose user principal name matches the configured user, ignoring case, and
 * passes every other event through lazily.
 */
using Ellavan.Auditing.Services;
using Ellavan.O365.AzureAd.GraphApiLogons;
using System;
using System.Collections.Generic;

namespace Ellavan.O365.AzureAd.GraphAPILogons
{
    internal class DcaEventFilter : IFilter<GraphApiLogonEvent>, IDisposable
    {
        private readonly string _user;
        public DcaEventFilter(string dcaUser)
        {
            _user = dcaUser;
        }

        public void Dispose()
        {
        }

        public IEnumerable<GraphApiLogonEvent> Filter(IEnumerable<GraphApiLogonEvent> entries)
        {
            foreach (var entry in entries)
            {
                if (!Filter(entry))
                {
                    yield return entry;
                }
            }
        }

        /// <summary>
        /// Returns true for events to exclude. If the stored user and an event's name are both
        /// null, string.Equals treats them as equal and the event is dropped.
        /// </summary>
        public bool Filter(GraphApiLogonEvent entry)
        {
            return string.Equals(entry.UserPrincipalName, this._user, StringComparison.OrdinalIgnoreCase);
        }
    }
}
