/*
 * Classifies and inspects Azure AD audit changes for team activity. Predicates test a change's
 * action and whether its details touch member, guest, owner or caller-named properties. Lookups
 * return the first detail whose name matches and whose previous and current value lists both have
 * items. AddDetail appends a new detail to a change, and Dump renders a change as a single line of
 * text. Property names are compared case-insensitively, and the only shared state is the static
 * name sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Common.Services;
using Ellavan.O365.AzureAd;
using Ellavan.O365.AzureAdAuditDataModel;

namespace Ellavan.O365.AzureActivityDataProvider.Teams
{
    public static class AzureAdChangeOperationHelper
    {
        public const string SharePointOnline = "Office 365 SharePoint Online";
        public const string ExchangeOnline = "Office 365 Exchange Online";
        /// <summary>
        /// ApplicationOrigin and Application hold the same text, so comparisons against either give
        /// the same result.
        /// </summary>
        public const string ApplicationOrigin = "Application";
        public const string MicrosoftTeamsService = "Microsoft Teams Services";
        public const string MicrosoftTeamsSync = "Microsoft Teams Sync";
        public const string Application = "Application";
        public const string MemberPropertyName = "Member";
        public const string GuestPropertyName = "Guest";
        public const string OwnerPropertyName = "Owner";
        public const string GraphTeamNamePropertyName = "DisplayName";
        public const string GraphTeamDescriptionPropertyName = "Description";
        public const string GraphTeamPublicAccessPropertyName = "IsPublic";
        public const string GraphTeamEmailChangedPropertyName = "MailNickname";
        public const string MaapiTeamNamePropertyName = "Team name";
        public const string MaapiTeamDescriptionPropertyName = "Team description";
        public const string MaapiTeamAccessPropertyName = "Team access type";
        // Lost from the tree: the initiator Microsoft Graph gives changes made by the system, the
        // detail that carries the team GUID of a matched change, and the detail that names the
        // object as the change's actor.
        public const string SYSTEM_GUID = "00000000-0000-0000-0000-000000000000";
        public const string IGNORE_AZUREAD_TEAMGUID_PROPERTYNAME = "TeamGuid";
        public const string EllavanActor = "EllavanActor";

        /// <summary>
        /// Names use the Graph naming scheme; the set compares case-insensitively, so "displayname"
        /// also matches.
        /// </summary>
        public static HashSet<string> GraphTeamPropertyNames2Match = new HashSet<string>(new[]
        {
            GraphTeamNamePropertyName,
            GraphTeamDescriptionPropertyName,
            GraphTeamPublicAccessPropertyName,
            GraphTeamEmailChangedPropertyName
        }, StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Names here contain spaces, such as "Team name", and are also compared
        /// case-insensitively.
        /// </summary>
        public static HashSet<string> MaapiTeamPropertyNames2Match = new HashSet<string>(new[]
        {
            MaapiTeamNamePropertyName,
            MaapiTeamDescriptionPropertyName,
            MaapiTeamAccessPropertyName
        }, StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Both CheckMemberChange overloads use these names when the caller passes none.
        /// </summary>
        private static HashSet<string> memberPropertyNames = new HashSet<string>(new[]
        {
            MemberPropertyName,
            GuestPropertyName,
            OwnerPropertyName
        }, StringComparer.OrdinalIgnoreCase);

        public static bool CheckAddMemberChange(AzureAdChange change, params string[] propertyNames)
        {
            return CheckMemberChange(change, true, propertyNames);
        }

        public static bool CheckRemoveMemberChange(AzureAdChange change, params string[] propertyNames)
        {
            return CheckMemberChange(change, false, propertyNames);
        }

        /// <summary>
        /// Only Modified changes count. For an add it asks whether a matching detail has current
        /// values; for a removal it asks whether the detail has previous values. The first such
        /// detail ends the search. Example: a detail named "owner" whose CurrentValues holds one
        /// entry returns true for added, and false for removed if its PreviousValues has no items.
        /// </summary>
        public static bool CheckMemberChange(AzureAdChange change, bool added, params string[] propertyNames)
        {
            if (change.Action == ActionType.Modified)
            {
                // Caller-supplied names replace the defaults rather than extending them.
                HashSet<string> names = propertyNames.Length == 0 ? memberPropertyNames : new HashSet<string>(propertyNames, StringComparer.OrdinalIgnoreCase);
                foreach (AzureAdChangeDetail detail in change.ChangeDetails)
                {
                    if (!names.Contains(detail.PropertyName))
                    {
                        continue;
                    }

                    if (ListExtensions.HasItems(added ? detail.CurrentValues : detail.PreviousValues))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Unlike the overload above, this ignores the action type and the values. It returns true
        /// as soon as any detail's name is in the set. A call such as CheckMemberChange(change,
        /// "Owner") binds here, because a string cannot fill the bool parameter.
        /// </summary>
        public static bool CheckMemberChange(AzureAdChange change, params string[] propertyNames)
        {
            HashSet<string> names = propertyNames.Length == 0 ? memberPropertyNames : new HashSet<string>(propertyNames, StringComparer.OrdinalIgnoreCase);
            foreach (AzureAdChangeDetail detail in change.ChangeDetails)
            {
                if (names.Contains(detail.PropertyName))
                {
                    return true;
                }
            }

            return false;
        }

        public static bool CheckAddedObjectChange(AzureAdChange change)
        {
            return change.Action == ActionType.Add;
        }

        public static bool CheckRemovedObjectChange(AzureAdChange change)
        {
            return change.Action == ActionType.Remove;
        }

        /// <summary>
        /// Returns the first detail of a Modified change that passes CheckPropertyChange. Any other
        /// action, or no match, gives false with a null detail.
        /// </summary>
        public static bool TryGetPropertyChange(AzureAdChange change, string propertyName, out AzureAdChangeDetail foundDetail)
        {
            if (change.Action == ActionType.Modified)
            {
                foreach (AzureAdChangeDetail detail in change.ChangeDetails)
                {
                    if (CheckPropertyChange(detail, propertyName))
                    {
                        foundDetail = detail;
                        return true;
                    }
                }
            }

            foundDetail = null;
            return false;
        }

        /// <summary>
        /// Uses the same search as TryGetPropertyChange, but signals no match by returning null.
        /// </summary>
        public static AzureAdChangeDetail GetPropertyChange(AzureAdChange change, string propertyName)
        {
            if (change.Action == ActionType.Modified)
            {
                foreach (AzureAdChangeDetail detail in change.ChangeDetails)
                {
                    if (CheckPropertyChange(detail, propertyName))
                    {
                        return detail;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// A detail counts only if its name matches case-insensitively and both its previous and
        /// current value lists have items, so a detail with values on one side only is not
        /// reported.
        /// </summary>
        public static bool CheckPropertyChange(AzureAdChangeDetail detail, string propertyName)
        {
            return propertyName.EqualsOrdinalIgnoreCase(detail.PropertyName)
                   && ListExtensions.HasItems(detail.PreviousValues)
                   && ListExtensions.HasItems(detail.CurrentValues);
        }

        /// <summary>
        /// Appends a detail carrying one current value to the change's existing details, adding
        /// nothing to PreviousValues.
        /// </summary>
        public static void AddDetail(AzureAdChange change, string propertyName, string propertyValue)
        {
            propertyName = propertyName.ToTitleCase();
            AzureAdChangeDetail detail = new AzureAdChangeDetail
            {
                PropertyName = propertyName,
                PropertyNameInternal = propertyName,
                PropertyType = (DetailValueType)((int)Enum.GetValues(typeof(DetailValueType)).Cast<DetailValueType>()
                                  .Last() + 1),
            };
            detail.CurrentValues.Add(new AzureAdValue {Value = propertyValue});
            change.ChangeDetails.Add(detail);
        }

        /// <summary>
        /// Requires non-null Subject and ChangeDetails, because the helpers read their members
        /// directly; details are joined with "; ".
        /// </summary>
        public static string Dump(this AzureAdChange change) => string.Format(
            "ActionType: {0}, Name: {1}, ObjectGuid: {2}, TeamGuid: {3}, ChangeDetails: {4}, Subject: {5}",
            change.Action,
            change.Name,
            change.ObjectGuid,
            change.TeamGuid,
            string.Join("; ", change.ChangeDetails.Select(detail => detail.ToDumpString())),
            change.Subject.ToDumpString());

        private static string ToDumpString(this AzureAdChangeDetail detail)
        {
            // Previous values are comma-separated, while current values use "; ".
            return string.Concat(
                detail.PropertyName,
                "; Prev: ",
                string.Join(",", detail.PreviousValues.Select(value => value.ToDumpString())),
                "; Curr: ",
                string.Join("; ", detail.CurrentValues.Select(value => value.ToDumpString())));
        }

        private static string ToDumpString(this Subject subject)
        {
            return string.Format("Initiator: {0}, ModificationTime: {1}", subject.Initiator, subject.ModificationTime);
        }

        private static string ToDumpString(this AzureAdValue value)
        {
            // A null value prints as empty text.
            return value.Value ?? string.Empty;
        }
    }
}
