/*
 * Collects, in memory and in arrival order, the primary SMTP addresses of the mailboxes appended
 * to it, and exposes them through Addresses. Commit does nothing. Dispose clears the list and
 * drops it.
 */
using System.Collections.Generic;
using Ellavan.Common.Services.IO;
using Ellavan.ADA.ExchangeServer;

namespace Ellavan.O365.ExchangeAuditServices
{
    public class Office365GroupsMemoryWriter : ITransactionalWriter<PSMailbox>
    {
        private IList<string> _addresses;
        public void Append(PSMailbox item)
        {
            // The list is created lazily, so Addresses stays null until the first append.
            if (_addresses == null)
            {
                _addresses = new List<string>();
            }
            _addresses.Add(item.PrimarySmtpAddress);
        }

        public void Append(IEnumerable<PSMailbox> items)
        {
            if (_addresses == null)
            {
                _addresses = new List<string>();
            }
            foreach (var psMailbox in items)
            {
                _addresses.Add(psMailbox.PrimarySmtpAddress);
            }
        }

        public void Commit()
        {
        }

        public IEnumerable<string> Addresses
        {
            get { return _addresses; }
        }

        /// <summary>
        /// After disposal Addresses returns null again, and a later append starts a new list.
        /// </summary>
        public void Dispose()
        {
            if (_addresses != null)
            {
                _addresses.Clear();
            }
            _addresses = null;
        }
    }
}
