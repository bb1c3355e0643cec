/*
 * On create actions, removes mail, user principal name and mail nickname change details whose
 * values begin with a fixed system token prefix, then adjusts the logon section once if anything
 * was removed.
 */
using Ellavan.Common.Services;
using Ellavan.O365.AzureAdAuditDataModel;
using System;
using System.Linq;

namespace Ellavan.O365.AzureAd.Lists
{
    partial class ExchangeSystemChangesFilter
    {
        private static string ExchangeSystemTokkenPrefix = "/f=36";
        private static readonly string[] ExchangeAttributes = { AttributeNames.Mail, AttributeNames.UserPrincipalName, AttributeNames.MailNickname };

        public static void FilterAttributesSetBySystem(AzureAdChange change)
        {
            if (change.Action != ActionType.Create)
                return; // possible only on create action
            bool any_removes = false;
            // Walking backwards keeps RemoveAt from shifting the items not yet checked.
            for (int i = change.ChangeDetails.Count - 1; i >= 0; i--)
            {
                // A detail is removed when its internal name matches an entry in
                // ExchangeAttributes and any of its current values starts with
                // ExchangeSystemTokkenPrefix, with both comparisons ignoring case.
                var currentDetail = change.ChangeDetails[i];
                // check current changedetail target only, without checking next
                if (ExchangeAttributes.FirstOrDefault(a => a.EqualsOrdinalIgnoreCase(currentDetail.PropertyNameInternal)) != null &&
                        currentDetail.CurrentValues.Any(v => v.Value != null && v.Value.StartsWith(ExchangeSystemTokkenPrefix, StringComparison.OrdinalIgnoreCase)))
                {
                    change.ChangeDetails.RemoveAt(i);
                    any_removes = true;
                }
            }
            // RemoveFirstItemFromLogonSection runs at most once per change, however many details
            // were dropped.
            if (any_removes)
                RemoveFirstItemFromLogonSection(change);
        }
    }
}
