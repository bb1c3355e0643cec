/*
 * Passes every mailbox through unfiltered: the sequence overload returns its input unchanged, and
 * the single-item overload returns false, so ExchangeWorker skips no mailbox. Dispose does
 * nothing.
 */
using Ellavan.ADA.ExchangeServer;
using Ellavan.Auditing.Services;
using System;
using System.Collections.Generic;

namespace Ellavan.O365.ExchangeAuditServices.MailboxAudit.Filters
{
    public class DefaultMailboxFilter : IFilter<ADA.ExchangeServer.PSMailbox>, IDisposable
    {
        public void Dispose()
        {
        }

        public IEnumerable<ADA.ExchangeServer.PSMailbox> Filter(IEnumerable<ADA.ExchangeServer.PSMailbox> items)
        {
            return items;
        }

        public bool Filter(PSMailbox item)
        {
            return false;
        }
    }
}
