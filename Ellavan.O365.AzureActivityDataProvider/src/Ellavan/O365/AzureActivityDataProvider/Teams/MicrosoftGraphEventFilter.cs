/*
 * Decides which Azure AD audit events about Teams are kept. The sequence overload streams its
 * input and yields only the events for which the single-event overload returns false, so a result
 * of true means the event is dropped. Team updates are kept only when an application did not make
 * them and at least one changed property is in the Graph team match list. A kept team update has
 * its property list trimmed to those matches. The operation set is either supplied by the caller
 * or a case-insensitive default of nine team, channel and member operations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Auditing.Services;
using Ellavan.Common.Services;
using Ellavan.O365.AzureAd.ManagementApi;

namespace Ellavan.O365.AzureActivityDataProvider.Teams
{
    public class MicrosoftGraphEventFilter : IFilter<MaapiAzureAdEvent>
    {
        /// <summary>
        /// The comparer ignores case, so Contains matches operation names in any casing.
        /// </summary>
        private static readonly ICollection<string> DefaultEventOperations = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
                                                                    {
                                                                        AzureAdAuditedEvents.CreatedTeam,
                                                                        AzureAdAuditedEvents.UpdatedTeam,
                                                                        AzureAdAuditedEvents.DeletedTeam,
                                                                        AzureAdAuditedEvents.AddedChannelToTeam,
                                                                        AzureAdAuditedEvents.UpdatedChannelOfTeam,
                                                                        AzureAdAuditedEvents.DeletedChannelFromTeam,
                                                                        AzureAdAuditedEvents.AddedMemberToTeam,
                                                                        AzureAdAuditedEvents.UpdatedMemberOfTeam,
                                                                        AzureAdAuditedEvents.DeletedMemberFromTeam
                                                                    };

        private readonly ICollection<string> _eventOperations;

        /// <summary>
        /// The caller's collection is used as given, so its own comparer decides matching. Team
        /// updates still go through the branch below even when the collection leaves them out.
        /// </summary>
        public MicrosoftGraphEventFilter(ICollection<string> eventOperations)
        {
            _eventOperations = eventOperations;
        }

        public MicrosoftGraphEventFilter()
        {
            _eventOperations = DefaultEventOperations;
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Runs lazily as an iterator, so events are trimmed only when the result is enumerated.
        /// The input items themselves are modified.
        /// </summary>
        public IEnumerable<MaapiAzureAdEvent> Filter(IEnumerable<MaapiAzureAdEvent> items)
        {
            foreach (var item in items)
            {
                if (Filter(item))
                {
                    continue;
                }

                yield return item;
            }
        }

        public bool Filter(MaapiAzureAdEvent item)
        {
            // Compared against a nullable result, so a missing actor or name gives null, which is
            // not true, and the event is not dropped at this step.
            const bool successfullyReceived = true;

            // Any listed operation other than a team update is kept untouched.
            if (_eventOperations.Contains(item.Operation) && item.Operation != AzureAdAuditedEvents.UpdatedTeam)
            {
                return false;
            }

            // Reached for team updates and for operations not in the configured set.
            if (item.Operation == AzureAdAuditedEvents.UpdatedTeam)
            {
                // check if actor is an application
                if (item.Actor?.Name?.EqualsOrdinalIgnoreCase(AzureAdAuditData.AppValueOfActor) == successfullyReceived)
                {
                    return true;
                }

                // check if there are properties to match
                var modifiedProperties = item.Properties.Where(property => AzureAdChangeOperationHelper.GraphTeamPropertyNames2Match.Contains(property.Name)).ToList();
                if (modifiedProperties.Any())
                {
                    item.Properties.Clear();
                    item.Properties.AddRange(modifiedProperties);
                    return false;
                }
            }

            // Also reached by team updates with no matching property.
            return true;
        }
    }
}
