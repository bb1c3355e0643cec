/*
 * Adapts a stream of audit log events into a stream of Azure AD changes. Null events and events
 * the change creator rejects are skipped, while the time written of every non-null event read is
 * kept as a watermark. When the source runs out, an optional callback can move the watermark
 * forward to a later query time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Ellavan.O365.AzureAd.EventChangeMatching;
using Ellavan.O365.AzureAd.ManagementApi;
using Ellavan.O365.AzureAdAuditDataModel;

namespace Ellavan.O365.AzureActivityDataProvider.Teams
{
    public class TeamsAzureAdChangeProvider<T> : IEnumerator<AzureAdChange> where T : AuditLogEvent
    {
        private readonly IEventBasedChangeCreator<T> _changeCreator;
        private Func<DateTime> _lastWrittenEventProvider;
        private IEnumerator<T> _teamsEnumerator;
        private AzureAdChange _curent;
        private DateTime _lastEventTimeWritten;

        public TeamsAzureAdChangeProvider(IEnumerator<T> teamsEnumerator, IEventBasedChangeCreator<T> changeCreator, Func<DateTime> lastWrittenEventProvider)
        {
            _changeCreator = changeCreator;
            _teamsEnumerator = teamsEnumerator;
            _lastWrittenEventProvider = lastWrittenEventProvider;
        }

        /// <summary>
        /// Nulls the source after disposing it, so a second Dispose does nothing, but MoveNext or
        /// Reset afterwards throws NullReferenceException.
        /// </summary>
        public void Dispose()
        {
            if (_teamsEnumerator != null)
            {
                _teamsEnumerator.Dispose();
            }

            _teamsEnumerator = null;
        }

        public bool MoveNext()
        {
            // Cleared first, so Current is null after MoveNext returns false.
            SetCurrent(null);

            while (_teamsEnumerator.MoveNext())
            {
                if (_teamsEnumerator.Current == null)
                {
                    continue;
                }

                // Set before the creator runs, so rejected events still advance the watermark. For
                // example, if a 10:00 event yields a change and a 10:05 event is rejected, the
                // watermark is 10:05 after the final MoveNext.
                SetLastEventTimeWritten(_teamsEnumerator.Current.TimeWritten);

                if (_changeCreator.TryCreateEventBasedChange(_teamsEnumerator.Current, out var change))
                {
                    SetCurrent(change);
                    return true;
                }
            }

            // Only moves the watermark forward. Continuing the example, a callback returning 10:30
            // sets it to 10:30, while 10:01 leaves it at 10:05.
            if (_lastWrittenEventProvider != null)
            {
                var teamsQueryTime = _lastWrittenEventProvider();
                if (teamsQueryTime > LastEventTimeWritten)
                {
                    Trace.TraceInformation($"TeamsManagementApi.MsTeams: Last event index is empty. Set the last event time written to {LastEventTimeWritten} instead of {teamsQueryTime}");
                    SetLastEventTimeWritten(teamsQueryTime);
                }
            }

            return false;
        }

        /// <summary>
        /// Resets only the source; Current and the watermark keep their values.
        /// </summary>
        public void Reset()
        {
            _teamsEnumerator.Reset();
        }

        public AzureAdChange Current => _curent;

        private void SetCurrent(AzureAdChange change)
        {
            _curent = change;
        }

        public DateTime LastEventTimeWritten => _lastEventTimeWritten;

        private void SetLastEventTimeWritten(DateTime dateTime)
        {
            _lastEventTimeWritten = dateTime;
        }

        object System.Collections.IEnumerator.Current => Current;
    }
}
