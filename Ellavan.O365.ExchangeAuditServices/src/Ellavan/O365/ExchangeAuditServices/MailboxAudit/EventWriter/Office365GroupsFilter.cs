/*
 * Matches mailbox audit events against a set of group addresses. An event matches when its mailbox
 * owner UPN is in the set. Null and empty addresses are dropped when the set is built, and
 * duplicates collapse into one entry because the set ignores case.
 */
using Ellavan.ADA.ExchangeServer.MailboxAuditLog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.O365.ExchangeAuditServices.MailboxAudit.EventWriter
{
    public class Office365GroupsFilter : IMailboxAuditEventFilter
    {
        /// <summary>
        /// OrdinalIgnoreCase makes both stored addresses and lookups case-insensitive, so
        /// differently cased forms of the same address count as one entry.
        /// </summary>
        private readonly HashSet<string> groupAddresses = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public Office365GroupsFilter(IEnumerable<string> primarySmtpAddresses)
        {
            AddAddresses(primarySmtpAddresses);
        }

        private void AddAddresses(IEnumerable<string> addresses)
        {
            string address = default;
            foreach (string item in addresses)
            {
                address = item;

                if (string.IsNullOrEmpty(address))
                {
                    continue;
                }
                groupAddresses.Add(address);
            }
        }

        public bool Filter(MailboxAuditLogEvent evt)
        {
            Office365GroupsFilter office365GroupsFilter = this;
            // The owner UPN is looked up among addresses that the constructor received as primary
            // SMTP addresses; a match returns true.
            bool result = office365GroupsFilter.groupAddresses.Contains(evt.Mailbox.OwnerUpn);
            return result;
        }
    }
}
