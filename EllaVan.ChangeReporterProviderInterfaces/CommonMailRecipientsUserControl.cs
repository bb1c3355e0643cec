// Part of EllaVan.ChangeReporterProviderInterfaces, missing from the tree and written from its caller (156
// subscription wizard, StepTwo): the recipients list of MailRecipientsUserControl over a list of its own
// (MailAddresses) rather than a provider's configuration.
using System.Collections.Generic;

namespace EllaVan.ChangeReporterProviderInterfaces
{
    public class CommonMailRecipientsUserControl : MailRecipientsUserControl
    {
        private readonly MailRecipientsProvider recipients = new MailRecipientsProvider();

        /// <param name="name">The name the control is known by.</param>
        public CommonMailRecipientsUserControl(string name)
        {
            Name = name;
            InitializeMailRecipientsProvider(recipients);
        }

        public List<MailAddress> MailAddresses
        {
            get { return recipients.MailAddresses; }
        }
    }
}
