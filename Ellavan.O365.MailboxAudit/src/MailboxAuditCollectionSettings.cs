/*
 * XML-serialized resume state for mailbox audit collection. It holds one identity, date and
 * time-written triple for the main event stream and a second, Maapi-prefixed triple for MAAPI
 * events.
 */
using System;
using System.Xml.Serialization;

namespace Ellavan.O365.MailboxAudit
{
    /// <summary>
    /// The same name is passed by the settings manager as the file name for these settings.
    /// </summary>
    [XmlRoot("MailboxAuditDataCollectionSettings")]
    public class MailboxAuditCollectionSettings
    {
        private string eventIdentity;
        private DateTime eventDate;
        /// <summary>
        /// Compared with MaapiTimeWritten to choose which triple a MAAPI run resumes from; the
        /// later value wins, and a tie goes to this one.
        /// </summary>
        private DateTime timeWritten;
        private string maapiEventIdentity;
        private DateTime maapiEventDate;
        private DateTime maapiTimeWritten;

        public string EventIdentity
        {
            get => eventIdentity;
            set => eventIdentity = value;
        }

        public DateTime EventDate
        {
            get => eventDate;
            set => eventDate = value;
        }

        public DateTime TimeWritten
        {
            get => timeWritten;
            set => timeWritten = value;
        }

        public string MaapiEventIdentity
        {
            get => maapiEventIdentity;
            set => maapiEventIdentity = value;
        }

        public DateTime MaapiEventDate
        {
            get => maapiEventDate;
            set => maapiEventDate = value;
        }

        public DateTime MaapiTimeWritten
        {
            get => maapiTimeWritten;
            set => maapiTimeWritten = value;
        }
    }
}
