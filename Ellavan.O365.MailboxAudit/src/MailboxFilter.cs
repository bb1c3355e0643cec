/*
 * Decides which mailboxes to skip using two omit lists loaded from XML files when the filter is
 * constructed.
 */
using System;
using System.Collections.Generic;
using Ellavan.ADA.ExchangeServer;
using Ellavan.Auditing.Services;
using Ellavan.Auditing.Services.Lists;

namespace Ellavan.O365.MailboxAudit
{
    internal class MailboxFilter : IFilter<PSMailbox>, IDisposable
    {
        private readonly IOmitContainer omitMailboxesContainer;
        private readonly IOmitContainer omitFolderSecurityMailboxesContainer;

        public MailboxFilter()
        {
            // Both paths are resolved through ListsUtils relative to the executing module; a load
            // failure escapes the constructor.
            var omitMailboxesListPath =
                ListsUtils.GetFilePathByExecModule("O365.MailboxAudit\\Environment\\MailboxOmit.xml");
            omitMailboxesContainer = OmitContainersLoader.LoadOmitContainer(omitMailboxesListPath);
            omitMailboxesListPath =
                ListsUtils.GetFilePathByExecModule("O365.MailboxAudit\\Environment\\FolderSecurityIgnore.xml");
            omitFolderSecurityMailboxesContainer =
                OmitContainersLoader.LoadOmitContainer(omitMailboxesListPath);
        }

        public void Dispose()
        {
            // intentionally left blank
        }

        public IEnumerable<PSMailbox> Filter(IEnumerable<PSMailbox> input)
        {
            // Filter(PSMailbox) returning true means the mailbox is dropped, so the returned list
            // holds only the kept mailboxes, built eagerly in input order.
            var mailbox = default(PSMailbox);
            var mailboxes = new List<PSMailbox>();
            foreach (var inputMailbox in input)
            {
                mailbox = inputMailbox;
                if (Filter(mailbox))
                    continue;

                mailboxes.Add(mailbox);
            }

            return mailboxes;
        }

        public bool Filter(PSMailbox mailbox)
        {
            // The owner UPN is used when it is non-empty, otherwise the primary SMTP address; with
            // an empty OwnerUPN and PrimarySmtpAddress "a@b", "a@b" is checked. The
            // folder-security list is matched by that name, the mailbox omit list by mailbox type.
            var name = !string.IsNullOrEmpty(mailbox.OwnerUPN) ? mailbox.OwnerUPN : mailbox.PrimarySmtpAddress;

            return omitFolderSecurityMailboxesContainer.Contains(name) ||
                   omitMailboxesContainer.Contains(mailbox.Type);
        }
    }
}
