/*
 * Holds summary e-mail options: whether to attach details as CSV, whether to compress attachments,
 * and the recipient list. Each Recipient pairs an address with an enabled flag.
 */
using System.Collections.Generic;

namespace Ellavan.O365.Teams.Common.Configuration.Model
{
    public class SummaryNotification
    {
        private bool _attachDetailsAsCSV;
        private bool _compressAttachments;
        /// <summary>
        /// Initialized to an empty list so a notification without recipients exposes an empty
        /// collection instead of null.
        /// </summary>
        private ICollection<Recipient> _emailRecipients = new List<Recipient>();

        public bool AttachDetailsAsCSV
        {
            get { return _attachDetailsAsCSV; }
            internal set { _attachDetailsAsCSV = value; }
        }

        public bool CompressAttachments
        {
            get { return _compressAttachments; }
            internal set { _compressAttachments = value; }
        }

        public ICollection<Recipient> EmailRecipients
        {
            get { return _emailRecipients; }
            internal set { _emailRecipients = value; }
        }

        /// <summary>
        /// Nested type that EmailReader builds from one e-mail node.
        /// </summary>
        public class Recipient
        {
            private string _address;
            private bool _isEnabled;

            public string Address
            {
                get { return _address; }
                internal set { _address = value; }
            }

            public bool IsEnabled
            {
                get { return _isEnabled; }
                internal set { _isEnabled = value; }
            }
        }
    }
}
