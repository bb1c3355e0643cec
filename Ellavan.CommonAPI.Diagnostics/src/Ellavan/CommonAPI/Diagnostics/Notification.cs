namespace Ellavan.CommonAPI.Diagnostics
{
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// Serializable notification item.
    /// </summary>
    [XmlRoot("DDCNotifications", Namespace = null, IsNullable = false)]
    public class Notification
    {
        private string _message;
        private DateTime _timestamp;

        /// <summary>
        /// Initializes a new instance of the <see cref="Notification"/> class.
        /// </summary>
        public Notification()
        {
            this.Message = string.Empty;
            // default(DateTime) is 0001-01-01; entries read without a timestamp compare as very
            // old, so they never suppress.
            this.Timestamp = default;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Notification"/> class.
        /// </summary>
        /// <param name="text">Text message.</param>
        /// <param name="timestamp">Notification timestamp.</param>
        public Notification(string text, DateTime timestamp)
        {
            this.Message = text;
            this.Timestamp = timestamp;
        }

        /// <summary>
        /// Gets or sets text message.
        /// </summary>
        [XmlElement(ElementName = "Message")]
        public string Message
        {
            get
            {
                return this._message;
            }

            set
            {
                this._message = value;
            }
        }

        /// <summary>
        /// Gets or sets timestamp value.
        /// </summary>
        [XmlElement(ElementName = "Timestamp")]
        public DateTime Timestamp
        {
            get
            {
                return this._timestamp;
            }

            set
            {
                this._timestamp = value;
            }
        }
    }
}
