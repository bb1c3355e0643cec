namespace Ellavan.SQLA.EventsLibrary.Common
{
    using System;

    /// <summary>
    /// Contains search result properties values.
    /// </summary>
    public class SqlEvent
    {
        /// <summary>
        /// Gets or sets the event id.
        /// </summary>
        public int EventId { get; set; }

        /// <summary>
        /// Gets or sets the login name.
        /// </summary>
        public string LoginName { get; set; }

        /// <summary>
        /// Gets or sets the NT login name.
        /// </summary>
        public string NtLoginName { get; set; }

        /// <summary>
        /// Gets or sets the start time.
        /// </summary>
        public DateTime StartTime { get; set; }

        /// <summary>
        /// Gets or sets the start time in UTC.
        /// </summary>
        public DateTime StartTimeUtc { get; set; }

        /// <summary>
        /// Gets or sets the event sequence.
        /// </summary>
        public long EventSequence { get; set; }

        /// <summary>
        /// Gets or sets the text data.
        /// </summary>
        public string TextData { get; set; }

        /// <summary>
        /// Gets or sets the server name.
        /// </summary>
        public string ServerName { get; set; }

        /// <summary>
        /// Gets or sets the host name.
        /// </summary>
        public string HostName { get; set; }

        /// <summary>
        /// Gets or sets the error.
        /// </summary>
        public int Error { get; set; }

        /// <summary>
        /// Gets or sets the state.
        /// </summary>
        public int State { get; set; }

        /// <summary>
        /// Gets or sets the application name.
        /// </summary>
        public string ApplicationName { get; set; }

        /// <summary>
        /// Gets or sets the database id.
        /// </summary>
        public int DatabaseID { get; set; }

        /// <summary>
        /// Gets or sets the database name.
        /// </summary>
        public string DatabaseName { get; set; }

        /// <summary>
        /// Gets or sets the object name.
        /// </summary>
        public string ObjectName { get; set; }

        /// <summary>
        /// Gets or sets the parent name.
        /// </summary>
        public string ParentName { get; set; }

        /// <summary>
        /// Gets or sets the permissions.
        /// </summary>
        public long Permissions { get; set; }

        /// <summary>
        /// Gets or sets the operation tag.
        /// </summary>
        public string OperationTag { get; set; }
    }
}
