/*
 * Groups one outgoing message, with its subject, body, recipient strings and attachment strings,
 * together with the subscriptions it delivers. The three collections are created with the object
 * and have no setters. Callers therefore fill them in place and never replace them, so they are
 * never null.
 */
using System.Collections.Generic;
using sessioninterfaces.Collection;

namespace EllaVan.SQLReportViewer.Subscription
{
    public class SubscriptionDelivery
    {
        private string _subject;
        private string _body;
        private List<string> _recipients = new List<string>();
        private List<string> _attachments = new List<string>();
        private Collection<Subscription> _subscriptions = new Collection<Subscription>();

        public string Subject
        {
            get { return _subject; }
            set { _subject = value; }
        }

        public string Body
        {
            get { return _body; }
            set { _body = value; }
        }

        public List<string> Recipients
        {
            get { return _recipients; }
        }

        public List<string> Attachments
        {
            get { return _attachments; }
        }

        public Collection<Subscription> Subscriptions
        {
            get { return _subscriptions; }
        }
    }
}
