using System;
using System.Xml.Serialization;

namespace Ellavan.O365.ExchangeOnline
{
    /// <summary>
    /// Scheduled task collection settings.
    /// </summary>
    [XmlRoot("ExchangeOnlineDataCollectionSettings")] 
    public class DataCollectionSettings
    {
        /// <summary>
        /// Gets or sets event identity.
        /// </summary>
        /// <value>
        /// The event identity.
        /// </value>
        public string EventIdentity
        {
            // Together with EventDate this marks the last processed event; a reader stops when it
            // meets an event with this identity and run date.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets event date.
        /// </summary>
        /// <value>
        /// The event date.
        /// </value>
        public DateTime EventDate
        {
            // Compared for exact equality with the event run date, so any change in precision or
            // time kind stops the match and reprocessing follows.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the time written.
        /// </summary>
        /// <value>
        /// The time written.
        /// </value>
        public DateTime PsTimeWritten
        {
            // Holds the newest TimeWritten among the repository files when the state was saved.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets event identity.
        /// </summary>
        /// <value>
        /// The event identity.
        /// </value>
        public string MaapiEventIdentity
        {
            // The Maapi values are only read and written by the XML serializer here; no shown code
            // sets them.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets event date.
        /// </summary>
        /// <value>
        /// The event date.
        /// </value>
        public DateTime MaapiEventDate
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the time written.
        /// </summary>
        /// <value>
        /// The time written.
        /// </value>
        public DateTime MaapiTimeWritten
        {
            get;
            set;
        }
    }
}
