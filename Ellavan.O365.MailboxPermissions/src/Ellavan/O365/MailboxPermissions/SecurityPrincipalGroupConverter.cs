/*
 * Picks out the recipients whose type details mark them as group mailboxes and turns each into an
 * Active Directory Group. All other recipients are skipped without error. The result list keeps
 * the order of the input.
 */
using System;
using System.Collections.Generic;
using Ellavan.ADA.ActiveDirectory.Services;
using Ellavan.ADA.ExchangeServer;

namespace Ellavan.O365.MailboxPermissions
{
    public class SecurityPrincipalGroupConverter
    {
        public static ICollection<Group> Convert(IEnumerable<PSRecipient> recipients)
        {
            var groups = new List<Group>();

            foreach (var recipient in recipients)
            {
                if (TryConvert(recipient, out var group))
                {
                    groups.Add(group);
                }
            }

            return groups;
        }

        private static bool TryConvert(PSRecipient recipient, out Group group)
        {
            group = null;

            // Recipients with no type details cannot be classified, so they are dropped.
            if (string.IsNullOrEmpty(recipient.RecipientTypeDetails))
            {
                return false;
            }

            // This is a case-insensitive substring test. Any RecipientTypeDetails value that
            // contains the group mailbox constant passes, even with other text around it.
            if (recipient.RecipientTypeDetails.IndexOf(PSExchangeConsts.GROUP_MAILBOX, StringComparison.OrdinalIgnoreCase) < 0)
            {
                return false;
            }

            // The Guid comes from ExternalDirectoryObjectId. ObjectType is always set to the
            // constant, whatever the full type details text was.
            group = new Group
            {
                Guid = recipient.ExternalDirectoryObjectId,
                ObjectType = PSExchangeConsts.GROUP_MAILBOX,
                Name = recipient.Name,
                DistinguishedName = recipient.DistinguishedName
            };

            return true;
        }
    }
}
