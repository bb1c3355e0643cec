namespace Ellavan.CommonAPI.Diagnostics
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    /// <summary>
    /// List of notification items.
    /// </summary>
    [XmlRoot("DDCNotifications", Namespace = null, IsNullable = false)]
    public class NotificationsList
    {
        private List<Notification> _notifications;

        /// <summary>
        /// Initializes a new instance of the <see cref="NotificationsList"/> class.
        /// </summary>
        public NotificationsList()
        {
            // Starts non-null so callers can Add without a check; deserialization may still assign
            // null.
            this.Notifications = new List<Notification>();
        }

        /// <summary>
        /// Gets or sets notification items.
        /// </summary>
        [XmlElement(ElementName = "Notifications")]
        public List<Notification> Notifications
        {
            get
            {
                return this._notifications;
            }

            set
            {
                this._notifications = value;
            }
        }
    }
}
