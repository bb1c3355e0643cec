/*
 * Turns Teams audit events into AzureAdChange records: the event's operation name is compared
 * without regard to case and picks a builder, and every builder starts from a common change that
 * carries the team name, the initiator and the timestamps. Member events are grouped into one
 * array-typed detail per role name through a getter that each change owns, with user names placed
 * in the current values, the previous values, or both. Unknown operations, events without members
 * and exceptions all end with no change and a false result.
 */
using System;
using System.Collections.Generic;
using Ellavan.O365.AzureAd;
using Ellavan.O365.AzureAd.EventChangeMatching;
using Ellavan.O365.AzureAd.ManagementApi;
using Ellavan.O365.AzureAdAuditDataModel;
using System.Diagnostics;
using Ellavan.Common.Services;

namespace Ellavan.O365.AzureActivityDataProvider.Teams
{
	public class MaapiTeamsBasedChangeCreator : IEventBasedChangeCreator<MaapiTeamsEvent>
    {
        /// <summary>
        /// Returns true only when a builder produced a non-null change, and the out value is null
        /// otherwise.
        /// </summary>
        public bool TryCreateEventBasedChange(MaapiTeamsEvent evt, out AzureAdChange change)
        {
            change = null;
            try
            {
                if (string.Equals(evt.Operation, "TeamSettingCreated", StringComparison.OrdinalIgnoreCase))
                {
                    change = CreateTeamCreated(evt);
                }
                else if (string.Equals(evt.Operation, "MemberRoleChanged", StringComparison.OrdinalIgnoreCase))
                {
                    change = CreateMemberRoleChanged(evt);
                }
                else if (string.Equals(evt.Operation, "TeamSettingChanged", StringComparison.OrdinalIgnoreCase))
                {
                    change = CreateTeamSettingChanged(evt);
                }
                else if (string.Equals(evt.Operation, "MemberAdded", StringComparison.OrdinalIgnoreCase))
                {
                    change = CreateDetailBasedToOwnerChange(evt, ActionType.Modified);
                }
                else if (string.Equals(evt.Operation, "MemberRemoved", StringComparison.OrdinalIgnoreCase))
                {
                    change = CreateDetailBasedToMemberChange(evt, ActionType.Modified);
                }
                else if (string.Equals(evt.Operation, "TeamHardDeleted", StringComparison.OrdinalIgnoreCase))
                {
                    change = CreateTeamHardDeleted(evt);
                }
                else
                {
                    // Unknown operations leave the change null, so the caller receives false.
                    TraceHelper.TraceVerbose("Not supported operation:" + evt.Operation);
                }
            }
            catch (System.Exception err)
            {
                // An exception from any builder is traced here instead of propagating. The change
                // stays null because the assignment never completes.
                Trace.TraceError("Can't create change from event, reason : {0})", new object[] {err.ToString()});
            }

            return (change != null);
        }

        private AzureAdChange CreateTeamSettingChanged(MaapiTeamsEvent evt)
        {
            var change =  CreateAzureAdChange(evt, ActionType.Modified);
			// The setting's name from the event becomes a single string-typed detail that holds
			// the new value as current and the old value as previous.
			var detail = CreateAzureAdChangeDetail(evt.Name, DetailValueType.String);
            detail.CurrentValues.Add(new AzureAdValue(evt.NewValue));
            detail.PreviousValues.Add(new AzureAdValue(evt.OldValue));
			change.ChangeDetails.Add(detail);
            return change;
        }

        private AzureAdChange CreateTeamHardDeleted(MaapiTeamsEvent evt)
        {
            var change = CreateAzureAdChange(evt, ActionType.Removed);
            return change;
        }

        private AzureAdChange CreateTeamCreated(MaapiTeamsEvent evt)
        {
            var change = CreateAzureAdChange(evt, ActionType.Added);
            return change;
        }

        private AzureAdChange CreateMemberRoleChanged(MaapiTeamsEvent evt)
        {
            var change = CreateAzureAdChange(evt, ActionType.Modified);
            // The change is built before this check but is thrown away, so a role change without
            // members produces no change at all.
            if (!ListExtensions.HasItems(evt.Members))
            {
                return null;
            }

            // The getter shares one cache per change, so members with the same role name add to
            // one detail.
            var getChangeDetail = GetChangeDetailGetter(change);

            foreach (var member in evt.Members)
            {
                var memberChange = getChangeDetail(member);
                var userName = GetMemberName(member);
                memberChange.CurrentValues.Add(new AzureAdValue(userName));

                // The role on the event's member object is flipped in place, so the next lookup
                // files the user under the opposite role. Guest is not flipped, so a guest's
                // current and previous values land in the same "Guest" detail.
                switch (member.Role)
                {
                    case TeamsMemberRoleType.Owner:
                        member.Role = TeamsMemberRoleType.Member;
                        break;
                    case TeamsMemberRoleType.Member:
                        member.Role = TeamsMemberRoleType.Owner;
                        break;
                }

                // For example, a member reported as Owner is added to the "Owner" detail as
                // current and to the "Member" detail as previous.
                getChangeDetail(member).PreviousValues.Add(new AzureAdValue(userName));
            }

            return change;
        }

		private Func<TeamsMember, AzureAdChangeDetail> GetChangeDetailGetter(AzureAdChange change)
        {
            // This dictionary is captured by the lambda, so each call to this method gives a
            // separate cache keyed by role name.
            var cache = new Dictionary<string, AzureAdChangeDetail>();
            return member =>
            {
                var result = GetCachedChangeDetail(member, cache, out var isNew);
                if (isNew)
                {
                    // A detail is attached to the change only the first time its role appears, so
                    // a role is never listed twice. For example, two owners and one member give
                    // two details.
                    change.ChangeDetails.Add(result);
                }

                return result;
            };
        }

        private AzureAdChange CreateDetailBasedToOwnerChange(MaapiTeamsEvent evt, ActionType action)
        {
            var change = CreateAzureAdChange(evt, action);
            if (!ListExtensions.HasItems(evt.Members))
            {
                return null;
            }

            var getChangeDetail = GetChangeDetailGetter(change);
            foreach (var member in evt.Members)
            {
                var userName = GetMemberName(member);
                // Each member's name is recorded only as a current value under its role, and
                // previous values stay empty.
                getChangeDetail(member).CurrentValues.Add(new AzureAdValue(userName));
            }

            return change;
        }

        private AzureAdChange CreateDetailBasedToMemberChange(MaapiTeamsEvent evt, ActionType action)
        {
            var change = CreateAzureAdChange(evt, action);
            if (!ListExtensions.HasItems(evt.Members))
            {
                return null;
            }
            var getChangeDetail = GetChangeDetailGetter(change);
            foreach (var member in evt.Members)
            {
                var userName = GetMemberName(member);
                // Each member's name is recorded only as a previous value under its role, as a
                // removal from that role.
                getChangeDetail(member).PreviousValues.Add(new AzureAdValue(userName));
            }

            return change;
        }

        private AzureAdChange CreateAzureAdChange(MaapiTeamsEvent evt, ActionType action)
        {
            string displayName;
            // Name and ObjectPath both use the team name, then the TeamGuid, then an empty string.
            displayName = GetTeamName(evt);
            var change = new AzureAdChange
            {
                Name = displayName,
                ObjectPath = displayName,
                Action = action,
                Subject =
                {
                    Initiator = GetInitiatorName(evt),
                    ModificationTime = evt.TimeGenerated,
                    OriginatingServer = evt.Workload
                },
                Origination = Origination.AzureAd,
                TimeWrittenInfo =
                {
                    TimeWritten = evt.TimeWritten
                },
                TeamGuid = evt.TeamGuid,
                ObjectType = "Team"
            };
            return change;
        }

        private string GetTeamName(MaapiTeamsEvent evt) => !string.IsNullOrEmpty(evt.TeamName) ?
                                                                evt.TeamName :
                                                                (!string.IsNullOrEmpty(evt.TeamGuid) ? evt.TeamGuid : string.Empty);

        /// <summary>
        /// Member names use the UserPrincipalName, then the DisplayName, then an empty string.
        /// </summary>
        private static string GetMemberName(TeamsMember member) => string.IsNullOrEmpty(member.UserPrincipalName) ?
                                                                    (!string.IsNullOrEmpty(member.DisplayName) ? member.DisplayName : string.Empty) :
                                                                    member.UserPrincipalName;

        private static string GetRoleName(TeamsMember member)
        {
            switch (member.Role)
            {
                case TeamsMemberRoleType.Member: return "Member";
                case TeamsMemberRoleType.Guest: return "Guest";
                // Any role other than Member or Guest is reported as "Owner", and this name also
                // serves as the cache key and the detail's property name.
                default: return "Owner";
            }
        }

        /// <summary>
        /// The initiator is the UserId, or else the UserKey, or else an empty string.
        /// </summary>
        private static string GetInitiatorName(MaapiTeamsEvent evt) => (!string.IsNullOrEmpty(evt.UserId)) ? evt.UserId :
                                                                       (!string.IsNullOrEmpty(evt.UserKey)) ? evt.UserKey :
                                                                       (!string.IsNullOrEmpty(evt.UserId)) ? evt.UserId :
                                                                       string.Empty;

		private static AzureAdChangeDetail GetCachedChangeDetail(TeamsMember member, Dictionary<string, AzureAdChangeDetail> cache, out bool isNew)
        {
            var roleName = GetRoleName(member);
            // isNew is true when no detail exists yet for this role name. The new detail is then
            // stored, so later lookups for the same role return the same instance.
            isNew = !cache.TryGetValue(roleName, out var detail);
            if (isNew)
            {
                detail = CreateAzureAdChangeDetail(roleName, DetailValueType.Array);
                cache[roleName] = detail;
            }
            return detail;
        }

		/// <summary>
		/// When altName is null or empty, the internal property name is the same as the display
		/// name.
		/// </summary>
		private static AzureAdChangeDetail CreateAzureAdChangeDetail(string name, DetailValueType valueType, string altName = null) => new AzureAdChangeDetail
		{
			PropertyType = valueType,
			PropertyName = name,
			PropertyNameInternal = string.IsNullOrEmpty(altName) ? name : altName
		};
	}
}
