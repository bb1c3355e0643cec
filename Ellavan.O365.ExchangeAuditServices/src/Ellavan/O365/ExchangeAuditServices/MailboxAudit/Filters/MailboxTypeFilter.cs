/*
 * Keeps only the mailboxes whose Type is in a configured set of type names. The per-item Filter
 * returns true for a mailbox that should be dropped. The collection overload keeps the items for
 * which it returns false and materializes them into a list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Auditing.Services;
using Ellavan.ADA.ExchangeServer;

namespace Ellavan.O365.ExchangeAuditServices.MailboxAudit.Filters
{
    public class MailboxTypeFilter : IFilter<PSMailbox>
    {
        private readonly HashSet<string> _mailboxTypes;

        public MailboxTypeFilter(ICollection<string> mailboxTypes)
        {
            // An empty collection falls back to a set that holds only UserMailbox.
            if (mailboxTypes.Any())
            {
                _mailboxTypes = new HashSet<string>(mailboxTypes, StringComparer.OrdinalIgnoreCase);
            }
            else
            {
                _mailboxTypes = new HashSet<string>();
                _mailboxTypes.Add("UserMailbox");
            }
        }

        public void Dispose()
        {
        }

        public IEnumerable<PSMailbox> Filter(IEnumerable<PSMailbox> items)
        {
            return items.Where(x => !Filter(x)).ToList();
        }

        public bool Filter(PSMailbox item)
        {
            return !_mailboxTypes.Contains(item.Type);
        }
    }
}
