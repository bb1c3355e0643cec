// Part of EllaVan.ChangeReporterProviderInterfaces, missing from the tree and written from the
// providers' pages that host it (090 ProviderWizardPage, ESCRUserControl): the list of a provider's
// report recipients, edited in place in the provider's MailRecipientsProvider; every change is
// announced through MailRecipientsChangedEvent so the page can save it.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace EllaVan.ChangeReporterProviderInterfaces
{
    public class MailRecipientsUserControl : UserControl
    {
        public delegate void MailRecipientsChanged();

        public event MailRecipientsChanged MailRecipientsChangedEvent;

        private readonly Label caption = new Label { Text = "Send reports to:", Location = new Point(3, 3), AutoSize = true };
        private readonly ListBox recipients = new ListBox { Location = new Point(3, 24), Size = new Size(300, 160) };
        private readonly TextBox address = new TextBox { Location = new Point(3, 190), Size = new Size(300, 20) };
        private readonly Button addButton = new Button { Text = "Add", Location = new Point(310, 188) };
        private readonly Button removeButton = new Button { Text = "Remove", Location = new Point(310, 24) };
        private MailRecipientsProvider provider;

        public MailRecipientsUserControl()
        {
            Controls.AddRange(new Control[] { caption, recipients, address, addButton, removeButton });
            addButton.Click += delegate { AddRecipient(address.Text); };
            removeButton.Click += delegate { RemoveRecipient(recipients.SelectedItem as string); };
        }

        public void InitializeMailRecipientsProvider(MailRecipientsProvider mailRecipientsProvider)
        {
            provider = mailRecipientsProvider;
            recipients.Items.Clear();
            foreach (MailAddress mail in provider.MailAddresses)
                recipients.Items.Add(mail.Mail);
        }

        /// <summary>With the hint the list's caption shows (089, 139).</summary>
        public void InitializeMailRecipientsProvider(MailRecipientsProvider mailRecipientsProvider, string hint)
        {
            caption.Text = hint;
            InitializeMailRecipientsProvider(mailRecipientsProvider);
        }

        public void AddRecipient(string mail)
        {
            mail = (mail ?? string.Empty).Trim();
            if (provider == null || mail.Length == 0 || provider.MailAddresses.Exists(m => m.Mail == mail))
                return;
            provider.MailAddresses.Add(new MailAddress { Mail = mail });
            recipients.Items.Add(mail);
            address.Text = string.Empty;
            OnChanged();
        }

        public void RemoveRecipient(string mail)
        {
            if (provider == null || mail == null || provider.MailAddresses.RemoveAll(m => m.Mail == mail) == 0)
                return;
            recipients.Items.Remove(mail);
            OnChanged();
        }

        private void OnChanged()
        {
            if (MailRecipientsChangedEvent != null)
                MailRecipientsChangedEvent();
        }
    }
}
